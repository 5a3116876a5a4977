// Stand-in for the mobile ads service: an interstitial that loads at once and counts its showings.
// No ad is fetched or drawn.
using System;

namespace Ads
{
    public class InterstitialAd
    {
        bool loaded;
        public int timesShown;
        public event Action OnAdClosed;

        public void LoadAd() => loaded = true;
        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            timesShown++;
            OnAdClosed?.Invoke();
        }
    }
}
