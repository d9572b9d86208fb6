/*
 * Says whether a system variable's evaluation routine is a function or a program.
 */
namespace LorvaVel
{
  public enum SystemVariableEvaluationRoutineType
  {
    Function = 0,
    Program = 1
  }
}
