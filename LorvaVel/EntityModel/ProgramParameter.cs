namespace LorvaVel.EntityModel
{
    /// <summary>
    /// One argument of a program call. Value holds the argument before the call and, for an
    /// output parameter, the result after it.
    /// </summary>
    public class ProgramParameter
    {
        public ProgramParameter(object value, bool isIn, bool isOut, ProgramParamInfo info)
        {
            this.Value = value;
            this.IsIn = isIn;
            this.IsOut = isOut;
            this.Info = info;
        }

        public object Value { get; set; }
        public bool IsIn { get; private set; }
        public bool IsOut { get; private set; }
        public ProgramParamInfo Info { get; private set; }
    }

    /// <summary>
    /// Declared shape of a program parameter. It turns the parameter into the primitive values the
    /// call passes and takes the returned primitive values back into the parameter.
    /// </summary>
    public abstract class ProgramParamInfo
    {
        internal abstract ProgramParameter[] GetPrimitiveValues(ProgramParameter parameter);
        internal abstract void SetPrimitiveValues(ProgramParameter parameter, ProgramParameter[] values);
    }

    /// <summary>
    /// A packed number of Length digits with Decimals decimal places, passed as the Int64 or
    /// Decimal value it holds.
    /// </summary>
    public class ProgramNumericParamInfo : ProgramParamInfo
    {
        public ProgramNumericParamInfo(int length, int decimals)
        {
            this.Length = length;
            this.Decimals = decimals;
        }

        public int Length { get; private set; }
        public int Decimals { get; private set; }

        internal override ProgramParameter[] GetPrimitiveValues(ProgramParameter parameter)
        {
            return new ProgramParameter[] { new ProgramParameter(parameter.Value, parameter.IsIn, parameter.IsOut, this) };
        }

        internal override void SetPrimitiveValues(ProgramParameter parameter, ProgramParameter[] values)
        {
            parameter.Value = values[0].Value;
        }
    }

    /// <summary>
    /// Text of Length characters; null is passed as empty text, and a returned text is cut to
    /// Length.
    /// </summary>
    public class ProgramStringParamInfo : ProgramParamInfo
    {
        public ProgramStringParamInfo(int length)
        {
            this.Length = length;
        }

        public int Length { get; private set; }

        internal override ProgramParameter[] GetPrimitiveValues(ProgramParameter parameter)
        {
            return new ProgramParameter[] { new ProgramParameter(parameter.Value ?? "", parameter.IsIn, parameter.IsOut, this) };
        }

        internal override void SetPrimitiveValues(ProgramParameter parameter, ProgramParameter[] values)
        {
            string text = (string)values[0].Value ?? "";
            parameter.Value = text.Length > Length ? text.Substring(0, Length) : text;
        }
    }
}
