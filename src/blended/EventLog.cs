/// <summary>
/// Info takes a format string and arguments, then returns without using them.
/// </summary>
public static class EventLog
{
 public static void Info(string format, params object[] args)
 {
 }
}
