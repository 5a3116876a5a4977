using Ads;
using UnityEngine;

/// <summary>
/// The ads and the music volume. The interstitial loads when the class is first used, in whichever
/// scene that is, and loads again each time one is closed.
/// </summary>
public static class AdsManager
{
    public static InterstitialAd interstitial = CreateInterstitial();

    private static InterstitialAd CreateInterstitial()
    {
        InterstitialAd ad = new InterstitialAd();
        ad.OnAdClosed += ad.LoadAd;
        ad.LoadAd();
        return ad;
    }

    public static void ChangeMusicVolume(float volume)
    {
        AudioListener.volume = volume;
    }
}
