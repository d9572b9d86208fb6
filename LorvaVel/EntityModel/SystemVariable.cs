/*
 * Reads a system variable through the entity's Context, using the subclass's Definition, and keeps
 * only the first value returned. The typed subclasses hide GetValue with a converting version.
 * When the value is missing or of another type, they return "" or 0 instead of throwing.
 */
using System;

namespace LorvaVel.EntityModel
{
    public abstract class SystemVariable : Entity
    {
        protected abstract SysVarDefinition Definition { get; }

        protected object GetValue()
        {
            object value = null;
            // Context must be set before this call, or the lookup throws a NullReferenceException;
            // an empty result array yields null.
            var vals = Context.GetSystemVariableValues(Definition);
            if (vals.Length > 0)
                value = vals[0];
            return value;
        }
    }

    public abstract class StringSystemVariable : SystemVariable
    {
        public new string GetValue()
        {
            var val = base.GetValue();
            string res = "";
            if (val is String)
                res = (string)val;
            return res;
        }
    }

    public abstract class IntSystemVariable : SystemVariable
    {
        public new Int64 GetValue()
        {
            var val = base.GetValue();
            Int64 res = 0;
            // Math.Round on decimal rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. A
            // result outside the Int64 range throws OverflowException on the cast.
            if (val is decimal)
                res = (Int64)Math.Round((decimal)val);
            return res;
        }
    }

    public abstract class DecimalSystemVariable : SystemVariable
    {
        public new decimal GetValue()
        {
            var val = base.GetValue();
            decimal res = 0;
            // Only a boxed decimal is accepted; an integer or string value returns 0 instead.
            if (val is decimal)
                res = (decimal)val;
            return res;
        }
    }
}
