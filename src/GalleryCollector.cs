/*
 * Turns stored corruption points, plus any bought levels, into experience on an animated level
 * bar, saving level, exp and stat points in PlayerPrefs. Start shows an optional ad and, if there
 * is anything to collect, runs StartCollecting, which shows the saved state and starts SendExp
 * after half a second. SendExp moves a chunk of corruption into exp each frame. When exp passes
 * the level cap it saves progress and calls LevelUp, which stops SendExp and runs ResetBar.
 * ResetBar drains the bar and then restarts SendExp, which reloads its state from PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class GalleryCollector : MonoBehaviour
{
    public Slider levelBar;
    public Text levelText, corruptionText;
    public DataScript SourceData;
    public Button close, getLevels;

    public float levelBase, levelMultipler;
    public int levelAdder;

    private void Start()
    {
        if(PlayerPrefs.GetInt("noAds") == 0 && AdsManager.interstitial.IsLoaded())
        {
            AdsManager.interstitial.Show();
        }

        PlayerController.ChangeTime(true);
        // A stored level of 0 means the key was never set, so play starts at level 1.
        if (PlayerPrefs.GetInt("level") == 0)
        {
            PlayerPrefs.SetInt("level", 1);
        }

        levelText.text = "Level " + PlayerPrefs.GetInt("level").ToString();

        if (PlayerPrefs.HasKey("corruption") || PlayerPrefs.GetInt("addLevel") > 0)
        {
            StartCoroutine("StartCollecting");
        }
        else
        {
            corruptionText.text = "All corruption given";
            close.gameObject.SetActive(true);
        }
    }

    private void LevelUp()
    {
        StopCoroutine("SendExp");
        UnlockPart nextUpgrade;
        if (PlayerPrefs.GetInt("level") < 100)
        {
            // By this point SendExp has already saved the incremented level, so the lookup uses
            // the new level. Levels of 100 and above reuse the last entry.
            nextUpgrade = SourceData.Upgrades[PlayerPrefs.GetInt("level")];
        }
        else
        {
            nextUpgrade = SourceData.Upgrades[99];
        }
        if (nextUpgrade == UnlockPart.stat)
        {
            PlayerPrefs.SetInt("stat", PlayerPrefs.GetInt("stat") +1);
        }
        StartCoroutine("ResetBar");
    }

    public void CloseWindow()
    {
        PlayerPrefs.Save();
        if (PlayerPrefs.GetInt("noAds") == 0 && AdsManager.interstitial.IsLoaded())
        {
            AdsManager.interstitial.Show();
        }
        SceneManager.LoadScene("BodyConfigScene");
    }

    IEnumerator StartCollecting()
    {
        int currentExp = PlayerPrefs.GetInt("exp");
        int currentLevel = PlayerPrefs.GetInt("level", 1);
        // Cap formula is (levelBase + levelAdder*level) * levelMultipler^(level-1); for example
        // base 100, adder 10, multiplier 1.1 at level 2 gives 120*1.1 = 132.
        int levelCap = (int)((levelBase + levelAdder * currentLevel) * Mathf.Pow(levelMultipler, currentLevel - 1));
        int corruption = PlayerPrefs.GetInt("corruption");

        corruptionText.text = corruption.ToString();
        levelBar.value = (float)currentExp / levelCap;
        levelText.text = "Level " + currentLevel.ToString();

        yield return new WaitForSeconds(0.5f);

        StartCoroutine("SendExp");
    }

    IEnumerator SendExp()
    {
        int currentExp = PlayerPrefs.GetInt("exp");
        int currentLevel = PlayerPrefs.GetInt("level", 1);
        int levelCap = (int)((levelBase + levelAdder * currentLevel) * Mathf.Pow(levelMultipler, currentLevel - 1));
        int corruption = PlayerPrefs.GetInt("corruption");

        levelBar.value = (float)currentExp / levelCap;
        levelText.text = "Level " + currentLevel.ToString();
        corruptionText.text = corruption.ToString();

        int toCollect = 1;

        while (corruption > 0 || PlayerPrefs.GetInt("addLevel") > 0)
        {
            // If all corruption is used and there are bought level, add the corruption bonus
            if(corruption == 0)
            {
                // Bought levels are spent only after the saved corruption runs out, and the
                // counter is cleared so they count once.
                corruption = AddCorruptionForLevels(PlayerPrefs.GetInt("addLevel"), currentLevel);
                PlayerPrefs.Save();
                PlayerPrefs.SetInt("addLevel", 0);
            }

            if (corruption > 10)
            {
                // Each frame moves about a tenth of what remains, so 250 moves 25; at 10 or less
                // it moves 1 per frame.
                toCollect = corruption / 10;
            }
            else
            {
                toCollect = 1;
            }
            corruption -= toCollect;
            currentExp += toCollect;
            levelBar.value = (float)currentExp / levelCap;
            corruptionText.text = corruption.ToString();

            if (currentExp > levelCap)
            {
                // Exp beyond the cap goes back into corruption and is saved; with a cap of 132 and
                // exp at 140, 8 points return.
                corruption += (currentExp - levelCap);
                PlayerPrefs.SetInt("exp", 0);
                PlayerPrefs.SetInt("corruption", corruption);
                PlayerPrefs.SetInt("level", currentLevel+1);
                GetComponent<AudioSource>().Play();
                levelBar.value = (float)currentExp / levelCap;
                levelText.text = "Level " + currentLevel.ToString();

                // LevelUp stops this coroutine by name, so the loop ends here. ResetBar restarts
                // it, and the new run reloads exp 0 and the new level.
                LevelUp();
            }
            yield return null;
        }
        // The loop ends only when corruption and bought levels are both used up.
        PlayerPrefs.SetInt("exp", currentExp);
        PlayerPrefs.DeleteKey("corruption");
        corruptionText.text = "All corruption given";
        close.gameObject.SetActive(true);
    }

    IEnumerator ResetBar()
    {
        // The bar loses 0.05 each frame, so a full bar empties in about 20 frames.
        while (levelBar.value > 0)
        {
            levelBar.value -= 0.05f;
            yield return null;
        }
        StartCoroutine("SendExp");
    }

    public void Buy10Levels()
    {
        Purchaser.Instance.Buy10Levels();
    }

    private int AddCorruptionForLevels(int levels, int currentLevel)
    {
        int corruption = 0;
        for (int i = currentLevel; i < (currentLevel + levels); i++)
        {
            // Each term is the cap of level i+1, so from level 3 with 2 bought levels this adds
            // the caps of levels 4 and 5.
            corruption += (int)((levelBase + levelAdder * (i+1)) * Mathf.Pow(levelMultipler, i));
            PlayerPrefs.SetInt("corruption", corruption);
            PlayerPrefs.Save();
        }
        return corruption;
    }
}
