/*
 * Shows and spends the upgrade levels of the selected body's health, damage and movement stats.
 * All of it is stored in PlayerPrefs. UpdateBars reads the body index, the free "stat" points and
 * the three per-body levels. It lights five-segment bars and sets each Upgrade button's label and
 * clickability. UpgradeBody moves one free point into a stat, asks GalleryCtrl to redraw its hp
 * and energy bars, and then calls UpdateBars again.
 */
using UnityEngine;
using UnityEngine.UI;

public class BodyStatisticsPanel : MonoBehaviour
{
    public Color enabledColor;
    public Color disabledColor;
    public GameObject healthBar;
    public Button healthButton;
    public GameObject damageBar;
    public Button damageButton;
    public GameObject movementBar;
    public Button movementButton;
    public Text statsCount;
    public GalleryController GalleryCtrl;

    /// <summary>
    /// GalleryCtrl.UpdatePlayerStatistics already calls UpdateBars on this panel, so the bars are
    /// drawn from the saved values before the panel first shows.
    /// </summary>
    void Awake()
    {
        GalleryCtrl.UpdatePlayerStatistics();
        UpdateBars();
    }


    public void UpdateBars()
    {
        //1) check body value
        string bodyName = "body" + PlayerPrefs.GetInt("playerBody");
        // Keys are per body, so body 2 keeps its health level under "body2Health", separate from
        // every other body's.
        string healthName = bodyName + "Health";
        string damageName = bodyName + "Damage";
        string movementName = bodyName + "Movement";
        statsCount.text = "Stat points: " + PlayerPrefs.GetInt("stat").ToString();
        //2) check each stat value
        ShowBarStatus(PlayerPrefs.GetInt(healthName), healthBar);
        ShowBarStatus(PlayerPrefs.GetInt(damageName), damageBar);
        ShowBarStatus(PlayerPrefs.GetInt(movementName), movementBar);
        //3) change or disable button
        var btnColor = healthButton.GetComponentInChildren<Text>().color;
        btnColor.a = 0.7f;
        // Level 4 is the cap, which matches the check in UpgradeBody and the five bar segments (0
        // to 4).
        if (PlayerPrefs.GetInt(healthName) == 4)
        {
            healthButton.GetComponentInChildren<Text>().color = btnColor;
            healthButton.GetComponentInChildren<Text>().text = "Maximum";
            healthButton.interactable = false;
        }
        else
        {
            healthButton.GetComponentInChildren<Text>().text = "Upgrade";
            healthButton.interactable = true;
        }
        if (PlayerPrefs.GetInt(damageName) == 4)
        {
            damageButton.GetComponentInChildren<Text>().color = btnColor;
            damageButton.GetComponentInChildren<Text>().text = "Maximum";
            damageButton.interactable = false;
        }
        else
        {
            damageButton.GetComponentInChildren<Text>().text = "Upgrade";
            damageButton.interactable = true;
        }
        if (PlayerPrefs.GetInt(movementName) == 4)
        {
            movementButton.GetComponentInChildren<Text>().color = btnColor;
            movementButton.GetComponentInChildren<Text>().text = "Maximum";
            movementButton.interactable = false;
        }
        else
        {
            movementButton.GetComponentInChildren<Text>().text = "Upgrade";
            movementButton.interactable = true;
        }

        // 4) if no stat points - change or disable button

        if (PlayerPrefs.GetInt("stat") == 0)
        {
            healthButton.interactable = false;
            healthButton.GetComponentInChildren<Text>().color = btnColor;
            damageButton.interactable = false;
            damageButton.GetComponentInChildren<Text>().color = btnColor;
            movementButton.interactable = false;
            movementButton.GetComponentInChildren<Text>().color = btnColor;
        }
    }

    /// <summary>
    /// Segment i is lit when i &lt;= status, so a level-0 stat still lights one segment. For
    /// example, status 2 lights children 0, 1 and 2 and dims 3 and 4. The bar needs at least five
    /// children.
    /// </summary>
    private void ShowBarStatus(int status, GameObject bar)
    {
        for (int i = 0; i <= 4; i++)
        {
            if (i <= status)
                bar.transform.GetChild(i).GetComponent<Image>().color = enabledColor;
            else
                bar.transform.GetChild(i).GetComponent<Image>().color = disabledColor;

        }
    }

    /// <summary>
    /// part 0 is health and 1 is damage; any other value falls through to movement.
    /// </summary>
    public void UpgradeBody(int part)
    {
        int body = PlayerPrefs.GetInt("playerBody");
        int points = PlayerPrefs.GetInt("stat");
        //1) check stat count
        string partName;
        if (part == 0)
            partName = "body" + body.ToString() + "Health";
        else if (part == 1)
            partName = "body" + body.ToString() + "Damage";
        else
            partName = "body" + body.ToString() + "Movement";

        int stat = PlayerPrefs.GetInt(partName);

        // Nothing is spent unless a point is free and the stat is below the cap. For example, 3
        // points and health 2 become 2 points and health 3.
        if (points >= 1 && stat < 4)
        {
            //2) one stat point less
            PlayerPrefs.SetInt("stat", points - 1);
            //3)plus one more point of stat
            PlayerPrefs.SetInt(partName, stat + 1);
            PlayerPrefs.Save();
            // UpdateBars still runs below even when nothing was spent, so the buttons always end
            // up matching the stored values.
            GalleryCtrl.UpdatePlayerStatistics();
        }
        //4) update stats
        UpdateBars();
    }
}
