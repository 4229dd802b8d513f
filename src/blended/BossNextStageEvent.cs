/// <summary>
/// Holds a boss name; Is matches another name ignoring case, and is false when BossName is null or
/// empty.
/// </summary>
public class BossNextStageEvent
{
 public BossNextStageEvent(string bossName)
 {
  this.BossName = bossName;
 }
 public string BossName { get; private set; }
 public bool Is(string someName)
 {
  return !string.IsNullOrEmpty(BossName) && BossName.Equals(someName, System.StringComparison.OrdinalIgnoreCase);
 }
}
