/*
 * Starts the Heyzap SDK with the given publisher ID and no option flags.
 */
using Heyzap;

public class HeyzapAdsWrapper
{
	public HeyzapAdsWrapper ()
	{
	}

	public static void Start (string publisher_id){
		HeyzapAds.Start(publisher_id, HeyzapAds.FLAG_NO_OPTIONS);
	}
}
