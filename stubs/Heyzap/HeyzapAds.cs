// Stand-in for the Heyzap ads SDK (HeyzapAds): starts the local ad service that HZIncentivizedAd plays from.
using UnityEngine;

namespace Heyzap
{
	public static class HeyzapAds
	{
		internal static bool IsStarted { get; private set; }

		public static void Start(string publisherId, int flags)
		{
			IsStarted = true;
			Debug.Log("Heyzap started: publisher " + publisherId + ", flags " + flags);
		}
	}
}
