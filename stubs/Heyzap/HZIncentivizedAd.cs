// Stand-in for the Heyzap SDK's rewarded (incentivized) video ad: available once the service is
// started; Show plays the ad and reports its result, then its hiding, to the display listener.
using UnityEngine;

namespace Heyzap
{
	public static class HZIncentivizedAd
	{
		public delegate void AdDisplayListener(string adState, string adTag);

		const string AdTag = "default";

		/// <summary>Test setting: when true, a shown ad is reported as skipped (not watched to the end).</summary>
		public static bool ReportIncomplete;

		static AdDisplayListener listener;

		public static void SetDisplayListener(AdDisplayListener displayListener)
		{
			listener = displayListener;
		}

		public static bool IsAvailable()
		{
			return HeyzapAds.IsStarted;
		}

		public static void Show()
		{
			if (!IsAvailable())
			{
				Debug.LogWarning("Heyzap: no incentivized ad available to show");
				return;
			}
			Debug.Log("Heyzap: playing incentivized ad" + (ReportIncomplete ? " (skipped)" : ""));
			Tell(ReportIncomplete ? "incentivized_result_incomplete" : "incentivized_result_complete");
			Tell("hide");
		}

		static void Tell(string adState)
		{
			if (listener != null)
			{
				listener(adState, AdTag);
			}
		}
	}
}
