// Stand-in for the ad network SDK: logs what would be shown.
using UnityEngine;

public static class AdNetwork {
    public static void cacheInterstitial() {
        Debug.Log("Ads: interstitial cached");
    }

    public static void showInterstitial() {
        Debug.Log("Ads: interstitial shown");
    }

    public static void showBanner() {
        Debug.Log("Ads: banner shown");
    }

    public static void hideBanner() {
        Debug.Log("Ads: banner hidden");
    }
}
