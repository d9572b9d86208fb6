/*
 * Immutable description of a system variable or function: its name, numeric flag, length,
 * decimals, dynamic flag, program and function flag, all fixed by the constructor. SystemVariable
 * subclasses return one of these as their Definition, which is passed to
 * Context.GetSystemVariableValues.
 */
namespace LorvaVel.EntityModel
{
    public class SysVarDefinition
    {
        public string Name { get; private set; }
        public bool IsNumeric { get; private set; }
        public int Length { get; private set; }
        public int Decimals { get; private set; }
        public bool IsDynamic { get; private set; }
        public string Program { get; private set; }
        public bool IsFunction { get; private set; }
        public SysVarDefinition(string name, bool isNumeric, int length, int decimals, bool isDynamic, string program, bool isFunction)
        {
            Name = name;
            IsNumeric = isNumeric;
            Length = length;
            Decimals = decimals;
            IsDynamic = isDynamic;
            Program = program;
            IsFunction = isFunction;
        }
    }
}
