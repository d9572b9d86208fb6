/*
 * Reports the outcome of looking up one system variable by name. The constructor used decides
 * whether the variable exists and whether it holds a string or a number.
 */
namespace LorvaVel
{
    internal class SystemVariableQueryResult
    {
        public string Name { get; private set; }
        public bool Exists { get; private set; }
        public bool IsNumber { get; private set; }
        public string StringValue { get; private set; }
        public decimal NumberValue { get; private set; }
        /// <summary>
        /// Returns NumberValue boxed as a decimal when IsNumber is set, otherwise StringValue,
        /// which is the empty string for a missing variable.
        /// </summary>
        public object Value 
        { 
            get 
            { 
                if (IsNumber)
                {
                    return NumberValue;
                }
                else
                {
                    return StringValue;
                }
            } 
        }

        /// <summary>
        /// Not-found result: Exists is false, and Value yields an empty string.
        /// </summary>
        internal SystemVariableQueryResult(string name)
        {
            Name = name;
            Exists = false;
            StringValue = "";
            NumberValue = 0;
            IsNumber = false;
        }

        internal SystemVariableQueryResult(string name, string value)
        {
            Name = name;
            IsNumber = false;
            StringValue = value;
            NumberValue = 0;
            Exists = true;
        }

        internal SystemVariableQueryResult(string name, decimal value)
        {
            Name = name;
            IsNumber = true;
            StringValue = "";
            NumberValue = value;
            Exists = true;
        }
    }
}
