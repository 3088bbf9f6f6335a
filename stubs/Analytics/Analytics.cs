// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics.CustomEvent): writes each custom
// event as a log line instead of sending it; never throws.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		InvalidData,
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (string.IsNullOrEmpty(customEventName))
			{
				Debug.LogWarning("Analytics: custom event without a name ignored");
				return AnalyticsResult.InvalidData;
			}
			var line = new StringBuilder("Analytics event ").Append(customEventName);
			if (eventData != null)
			{
				foreach (var pair in eventData)
				{
					line.Append(' ').Append(pair.Key).Append('=').Append(Describe(pair.Value));
				}
			}
			Debug.Log(line.ToString());
			return AnalyticsResult.Ok;
		}

		static string Describe(object value)
		{
			try
			{
				return value == null ? "null" : value.ToString();
			}
			catch (Exception e)
			{
				return "<" + e.GetType().Name + ">";
			}
		}
	}
}
