// Stand-in for the publisher's PromoSDK component: opening the promo browser only logs the placement.
using UnityEngine;

public class PromoSDK : MonoBehaviour
{
    public void OpenBrowser(string placement)
    {
        Debug.Log("PromoSDK: open browser at placement " + placement);
    }
}
