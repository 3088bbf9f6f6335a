using System;

/// <summary>
/// Summary of a save, shown when local and cloud saves conflict and in the cloud save's
/// description.
/// </summary>
public struct GameMeta
{
	public string DeviceName;
	public TimeSpan PlayTime;
	public Number Resource_Standard;
	public Number Resource_Premium;
	public DateTime UpdateTime;
}
