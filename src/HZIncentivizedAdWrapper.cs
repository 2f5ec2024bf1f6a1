/*
 * Static pass-through over Heyzap's incentivized ad API: fetch, show and availability checks go
 * straight to HZIncentivizedAd. SetDisplayListener wraps the caller's delegate in Heyzap's
 * listener type, so callers need no Heyzap types.
 */
using Heyzap;

public class HZIncentivizedAdWrapper 
{
	public HZIncentivizedAdWrapper () 
	{
	}

	public static void Fetch()
	{
		HZIncentivizedAd.Fetch();
	}
	
	public static void Show()
	{
		HZIncentivizedAd.Show();
	}

	public static bool IsAvailable()
	{
		return HZIncentivizedAd.IsAvailable();
	}

	public static void SetDisplayListener(AdDisplayListener listener){
		HZIncentivizedAd.AdDisplayListener zapAdDisplayListener = delegate(string state, string tag)
		{ 
			listener(state, tag);
		};
		HZIncentivizedAd.SetDisplayListener (zapAdDisplayListener);
	}

	public delegate  void AdDisplayListener(string state, string tag);
}
