// Stand-in for the ad service behind Manager.ads: it keeps the state of the counter that leads to
// the next ad, and shows no ad.
using UnityEngine;

public class AdsManager : MonoBehaviour {
    public bool counting { get; private set; } = true;

    public void CancelCounterAds() {
        counting = false;
    }

    public void RestartCounter() {
        counting = true;
    }
}
