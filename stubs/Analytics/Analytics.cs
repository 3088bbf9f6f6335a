// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics.CustomEvent): writes each custom
// event as a log line instead of sending it.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			var line = new StringBuilder("Analytics event ").Append(customEventName);
			foreach (var pair in eventData)
			{
				line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value ?? "null");
			}
			Debug.Log(line.ToString());
		}
	}
}
