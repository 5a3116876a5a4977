/*
 * Checks the main menu scene through PlayerPrefs, panel states and the scene that follows. It
 * covers first-run defaults, the level and nickname display, the rate panel, Escape handling,
 * starting a game and the no-ads purchase.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    [Fact]
    public void FirstRunSetsDefaultsAndPlaysIntro()
    {
        // With no keys saved, the menu sends the player to Intro and saves level 1 and rateCount
        // 11.
        PlayerPrefs.DeleteAll();
        Play.Open("BodyConfigScene");
        Play.Frames(1);
        Assert.Equal("Intro", Play.Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("level"));
        Assert.Equal(11, PlayerPrefs.GetInt("rateCount"));
    }

    [Fact]
    public void MenuShowsLevelNicknameAndPreviewOfSavedParts()
    {
        Play.Load("BodyConfigScene", ("level", 3), ("playerJaw", 1));
        Assert.Equal("Level 3", Play.Text("LevelText"));
        // The nickname entered is saved under name and shown again on the next load.
        Play.Find<InputField>("Nickname").onEndEdit("Bob");
        Assert.Equal("Bob", PlayerPrefs.GetString("name"));
        Assert.Equal("jaw1", Play.Find("PlayerSlot").transform.GetChild(0).GetChild(2).GetComponent<SpriteRenderer>().sprite.name);
        Play.Open("BodyConfigScene");
        Assert.Equal("Bob", Play.Find<InputField>("Nickname").text);
    }

    [Fact]
    public void RatePanelShowsOncePastLevelTen()
    {
        // Level 11 with rateCount 10 shows the panel, while rateCount 20 leaves it closed on the
        // next load.
        Play.Load("BodyConfigScene", ("level", 11), ("rateCount", 10));
        Assert.True(Play.Find("RatePanel").activeSelf);
        Play.Find<GalleryController>("Gallery").RatePanel.SetActive(false);
        PlayerPrefs.SetInt("rateCount", 20);
        Play.Open("BodyConfigScene");
        Assert.Null(Play.Find("RatePanel"));
    }

    [Fact]
    public void EscapeOpensOptionsThenClosesTheOpenPanels()
    {
        Play.Load("BodyConfigScene");
        GalleryController gallery = Play.Find<GalleryController>("Gallery");
        // With the rate panel open, the first Escape shows options. After credits are opened, a
        // second Escape closes options, credits and the rate panel together.
        gallery.ShowRatePanel();
        Input.Press(KeyCode.Escape);
        Play.Frames(1);
        Assert.True(gallery.OptionsPanel.activeSelf);
        gallery.ActiveCredits();
        Input.Press(KeyCode.Escape);
        Play.Frames(1);
        Assert.False(gallery.OptionsPanel.activeSelf || gallery.CreditsPanel.activeSelf || gallery.RatePanel.activeSelf);
    }

    [Fact]
    public void PlayLoadsTheLoadingScene()
    {
        Play.Load("BodyConfigScene");
        Play.Find<GalleryController>("Gallery").StartGame();
        Play.Frames(1);
        Assert.Equal("LoadingScene", Play.Scene);
    }

    [Fact]
    public void NoAdsIsGrantedOnlyWhenPaid()
    {
        Play.Load("BodyConfigScene");
        GalleryController gallery = Play.Find<GalleryController>("Gallery");
        // This call comes before Store.PayFor, so it must not set noAds.
        gallery.BuyNoAds();
        Assert.Equal(0, PlayerPrefs.GetInt("noAds"));
        Store.PayFor("noads");
        gallery.BuyNoAds();
        Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
    }
}
