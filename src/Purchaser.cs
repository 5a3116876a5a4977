using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// In-app purchases. A paid purchase is saved under the keys that the collector and the ads read:
/// "addLevel" gets 10 more levels, "noAds" becomes 1.
/// </summary>
public class Purchaser
{
    public static Purchaser Instance = new Purchaser();

    private const string levels10 = "levels10";
    private const string noAds = "noads";

    public void Buy10Levels()
    {
        Store.Purchase(levels10, OnPurchased, OnFailed);
    }

    public void BuyNoAds()
    {
        Store.Purchase(noAds, OnPurchased, OnFailed);
    }

    private void OnPurchased(string product)
    {
        if (product == levels10)
        {
            PlayerPrefs.SetInt("addLevel", PlayerPrefs.GetInt("addLevel") + 10);
        }
        else
        {
            PlayerPrefs.SetInt("noAds", 1);
        }
        PlayerPrefs.Save();
    }

    private void OnFailed(string product, string reason)
    {
        Debug.Log("Purchase of " + product + " failed: " + reason);
    }
}
