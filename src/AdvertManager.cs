/*
 * Runs timed in-game offers backed by rewarded video ads, and relays ad readiness and banner state
 * through static fields that outside code can set. Start registers the Heyzap listener and begins
 * polling for an ad. Each frame, Update refreshes the ready flag, drops expired offers, and may
 * attach a new offer to a random free page. Other code reads offers through GetItem, ends them
 * with RemoveItem and calls ShowRewardedAd. The result comes back through either the
 * InvokeInterstitual hook or Heyzap_Listener, and a reload is then scheduled 90 seconds later.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Heyzap;

public class AdvertManager : MonoBehaviour
{
	/// <summary>
	/// One live offer: the tech item returned by a page's GetOffer, valid until EndTime, which is
	/// measured in Time.time seconds.
	/// </summary>
	public class AdItem
	{
		public UIWorld Page;
		public TechItem Tech;
		public float EndTime;

		public bool Expired { get { return Time.time >= EndTime; } }
	}
	/// <summary>
	/// Scratch list that is filled and cleared within a single Update call, so it holds nothing
	/// between frames.
	/// </summary>
	static readonly List<UIWorld> _pagePool = new List<UIWorld>();

	/// <summary>
	/// Optional hooks. When LoadInterstitual or InvokeInterstitual is set, _LoadAdIn and
	/// ShowRewardedAd use it in place of their own Heyzap calls.
	/// </summary>
	public static System.Action<bool> SetBannerVisibility;
	public static System.Func<bool> LoadInterstitual;
	public static System.Action<System.Action<bool>> InvokeInterstitual;
	
	public UIWorld[] WorldPages;

	System.Action<bool> heyzap_onResult;

	public string AndroidBannerId = string.Empty;
	public string iOSBannerId = string.Empty;
    public List<AdItem> AdItems = new List<AdItem>();
    /// <summary>
    /// Starts far in the past so that the first offer can appear on the first eligible frame.
    /// </summary>
    float nextAdItem = -100f;
    public int MaxAdItemCount = 2;
    public float AdItemDurationS = 1800f;

	public bool BannerVisible { get { return bannerHeight > 0; } }
	public float BannerHeight { get { return bannerHeight; } }
	public bool InterstitualReady { get { return interstitualReady; } }
    static float bannerHeight = 0;
    static bool interstitualReady = false;
	public void Start()
	{
		HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);
		HZIncentivizedAd.SetDisplayListener(Heyzap_Listener);
		LoadAdIn(0);
	}

	public void Update()
	{
		interstitualReady = HZIncentivizedAd.IsAvailable();

        for (int i = 0; i < AdItems.Count; i++)
		{
            if (AdItems[i].Expired)
            {
                // Stepping i back makes sure the element that shifts into slot i is not skipped.
                AdItems.RemoveAt(i--);
            }
		}

        // Offers exist only while an ad can be shown and the coordinator reports HasPassed(100);
        // in any other case every offer is dropped at once.
        if (!InterstitualReady || !Game.Instance.Coordinator.HasPassed(100))
		{
            AdItems.Clear();
			return;
		}

        bool addNext = false;

        int current = 0;
        for (int i = 0; i < AdItems.Count; i++)
        {
            if (!AdItems[i].Expired) current++;
        }
        if (current < MaxAdItemCount && UnityEngine.Time.time > nextAdItem) addNext = true;

        if (addNext)
        {
            // Candidates are WorldPages minus the pages that already carry an offer, so no page
            // ever holds two offers.
            for (int i = 0; i < WorldPages.Length; i++)
            {
                _pagePool.Add(WorldPages[i]);
            }
            for (int i = 0; i < AdItems.Count; i++)
            {
                _pagePool.Remove(AdItems[i].Page);
            }
            if (_pagePool.Count > 0)
            {
                var activePage = _pagePool[UnityEngine.Random.Range(0, _pagePool.Count)];
                var tech = activePage.GetOffer();
                if (tech != null)
				{
					AdItems.Add(new AdItem()
                    {
                        EndTime = UnityEngine.Time.time + AdItemDurationS,
                        Page = activePage,
                        Tech = tech,
                    });
                    // The next offer waits a random time between zero and half of AdItemDurationS.
                    // For example, 1800 s with Random.value 0.4 gives 360 s.
                    nextAdItem = UnityEngine.Time.time + AdItemDurationS * UnityEngine.Random.value / 2;
                }
            }
            _pagePool.Clear();
        }
	}

    public AdItem GetItem(TechItem item)
    {
        for (int i = 0; i < AdItems.Count; i++)
        {
            if (!AdItems[i].Expired && AdItems[i].Tech == item) return AdItems[i];
        }
        return null;
    }

    public AdItem GetItem(UIWorld page)
    {
        for (int i = 0; i < AdItems.Count; i++)
        {
            if (!AdItems[i].Expired && AdItems[i].Page == page) return AdItems[i];
        }
        return null;
    }

    public void RemoveItem(AdItem adItem)
    {
        // Expiring the item now makes GetItem skip it and lets the next Update remove it. No new
        // offer can appear for 10 seconds after that.
        adItem.EndTime = Time.time;
        nextAdItem = Time.time + 10;
    }

	public void LoadAdIn(float delay=0)
	{
		StartCoroutine(_LoadAdIn(delay));
	}

	System.Collections.IEnumerator _LoadAdIn(float delay)
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		if (LoadInterstitual != null)
		{
			// Polls every 20 s until the ready flag is set, for example by Heyzap_Listener, or
			// until the hook reports a successful load.
			while (!InterstitualReady && !LoadInterstitual())
			{
				yield return new WaitForSeconds(20);
			}
			Debug.Log("Ad ready");
			NotifyInterstitualReady(true);
		}
	}

	public void ShowRewardedAd(System.Action<bool> onResult)
	{
		if (InvokeInterstitual != null)
		{
			InvokeInterstitual(onResult);
			LoadAdIn(90);
		}
		else if (HZIncentivizedAd.IsAvailable())
		{
			// Callbacks pile up if several shows happen before a result arrives; all of them then
			// get the same result.
			heyzap_onResult += onResult;
			NotifyInterstitualReady(false);
			Debug.Log("Showing incentivized ad");
			HZIncentivizedAd.Show();
		}
		else
		{
			Debug.Log("No incentivized ad available");
		}
	}

	void Heyzap_Listener(string adState, string tag)
	{
		Debug.Log(adState+": "+tag);
		if (adState.Equals("available"))
		{
			NotifyInterstitualReady(true);
		}
		if (adState.Equals("fetch_failed"))
		{
			NotifyInterstitualReady(false);
		}
		if (adState == "incentivized_result_complete" || adState == "incentivized_result_incomplete")
		{
			// The field is cleared before the call, so a callback that shows another ad registers
			// itself again instead of being wiped out.
			var tmp = heyzap_onResult;
			heyzap_onResult = null;
			if (tmp != null)
			{
				tmp(adState == "incentivized_result_complete");
			}
		}
		if (adState == "hide")
		{
			LoadAdIn(90);
		}
		if (adState.Equals("audio_starting")) {
		}
		if (adState.Equals("audio_finished")) {
		}
		       
	}

	public void SetBannerEnabled(bool enable)
	{
		if (SetBannerVisibility != null)
		{
			SetBannerVisibility(enable);
			return;
		}
	}

	public static void NotifyBannerHeight(float height)
	{
		bannerHeight = height;
	}

	public static void NotifyInterstitualReady(bool ready)
	{
		interstitualReady = ready;
	}
}
