/*
 * Distinguishes numeric from string system variables, numbered 0 and 1.
 */
namespace LorvaVel
{
  public enum SystemVariableDataType
  {
    Numeric = 0,
    String = 1
  }
}
