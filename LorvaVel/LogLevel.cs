/*
 * Log levels run from Emergency at 0 to Debug at 7, with Always at -1 below them all. The two
 * static classes hold full and two-character display names for each level. Both classes also name
 * a DebugPlus level, which has no LogLevel member.
 */
namespace LorvaVel
{
  public enum LogLevel
  {
    Always = -1,
    Emergency = 0,
    Alert = 1,
    Critical = 2,
    Error = 3,
    Warning = 4,
    Notice = 5,
    Information = 6,
    Debug = 7
  }

  internal static class LogLevelName
  {
    public const string Always = "ALWAYS";
    public const string Emergency = "EMERG";
    public const string Alert = "ALERT";
    public const string Critical = "CRIT";
    public const string Error = "ERROR";
    public const string Warning = "WARN";
    public const string Notice = "NOTICE";
    public const string Information = "INFO";
    public const string Debug = "DEBUG";
    public const string DebugPlus = "DEBUG+";
  }

  internal static class LogLevelShortName
  {
    public const string Always = "a+";
    public const string Emergency = "em";
    public const string Alert = "al";
    public const string Critical = "cr";
    public const string Error = "er";
    public const string Warning = "wa";
    public const string Notice = "no";
    public const string Information = "in";
    public const string Debug = "de";
    public const string DebugPlus = "d+";
  }
}
