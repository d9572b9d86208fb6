/*
 * Describes one system variable by its name, data type, length, decimals, and an evaluation
 * routine's name and type, all freely settable.
 */
namespace LorvaVel
{
    internal class SystemVariableInfo
    {
        public string Name { get; set; }
        public SystemVariableDataType DataType { get; set; }
        public int Length { get; set; }
        public int Decimals { get; set; }
        public string EvaluationRoutineName { get; set; }
        public SystemVariableEvaluationRoutineType EvaluationRoutineType { get; set; }
    }
}
