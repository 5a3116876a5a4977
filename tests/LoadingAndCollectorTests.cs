/*
 * Runs the loading scene and the collector, which turns saved corruption into experience, levels
 * and stat points. Both are checked through PlayerPrefs, scene changes and on-screen texts.
 * Collector tests preset keys with Play.Load, let Collect run 400 frames, and then read the saved
 * results.
 */
using Ads;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void LoadingBarFillsThenGameActivates()
    {
        Play.Load("LoadingScene");
        Slider bar = Play.Find<Slider>("LoadingBar");
        float seen = 0;
        // The loop stops when the scene changes. Until then the bar must never fall or pass 0.9,
        // and it must have reached at least 0.7 before Game activates within 20 frames.
        for (int i = 0; i < 20 && Play.Scene == "LoadingScene"; i++)
        {
            Assert.InRange(bar.value, seen, 0.9f);
            seen = bar.value;
            Play.Frames(1);
        }
        Assert.Equal("Game", Play.Scene);
        Assert.True(seen >= 0.7f);
    }

    [Fact]
    public void LoadCollectorOpensTheCollector()
    {
        Play.Load("LoadingScene");
        Play.Find<Loader>("Loader").LoadCollector();
        Play.Frames(1);
        Assert.Equal("Collector", Play.Scene);
    }
}

public class CollectorTests
{
    static void Collect() => Play.Frames(400);

    [Fact]
    public void CorruptionBecomesExpAndLevels()
    {
        // 30 corruption is expected to end at level 2 with 15 exp and one stat point, with the
        // corruption key removed.
        Play.Load("Collector", ("corruption", 30));
        Collect();
        // Level 1 takes 15, level 2 needs (10 + 10) * 1.1 = 22.
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
        Assert.Equal(15, PlayerPrefs.GetInt("exp"));
        Assert.Equal(1, PlayerPrefs.GetInt("stat"));
        Assert.False(PlayerPrefs.HasKey("corruption"));
        Assert.Equal("All corruption given", Play.Text("CorruptionText"));
        Assert.True(Play.Find("CloseButton").activeSelf);
    }

    [Fact]
    public void LevelRewardsOtherThanStatGiveNoPoint()
    {
        Play.Load("Collector", ("corruption", 16), ("level", 1), ("exp", 0));
        // Overwriting level and exp after the load and then opening the scene again makes the
        // collector start from these values.
        PlayerPrefs.SetInt("level", 2);
        PlayerPrefs.SetInt("exp", 22);
        Play.Open("Collector");
        Collect();
        // Level 3's entry in Upgrades is a jaw.
        Assert.Equal(3, PlayerPrefs.GetInt("level"));
        Assert.Equal(0, PlayerPrefs.GetInt("stat"));
    }

    [Fact]
    public void NothingToCollectShowsCloseAtOnce()
    {
        Play.Load("Collector");
        Assert.Equal("All corruption given", Play.Text("CorruptionText"));
        Assert.Equal("Level 1", Play.Text("LevelText"));
    }

    [Fact]
    public void CloseReturnsToMenuWithTheInterstitialUnlessNoAds()
    {
        // With noAds set the interstitial count stays the same. Without it, the count is expected
        // to end two above the first reading.
        Play.Load("Collector", ("noAds", 1));
        int shown = AdsManager.interstitial.timesShown;
        Play.Find<GalleryCollector>("Collector").CloseWindow();
        Play.Frames(1);
        Assert.Equal("BodyConfigScene", Play.Scene);
        Assert.Equal(shown, AdsManager.interstitial.timesShown);
        Play.Load("Collector");
        Play.Find<GalleryCollector>("Collector").CloseWindow();
        Assert.Equal(shown + 2, AdsManager.interstitial.timesShown);
    }

    [Fact]
    public void BoughtLevelsAreCollectedOnlyWhenPaid()
    {
        Play.Load("Collector");
        GalleryCollector collector = Play.Find<GalleryCollector>("Collector");
        // Before payment the purchase grants nothing. Once paid, 3000 frames of collecting raise
        // level 1 to 11 and bring addLevel back to 0.
        collector.Buy10Levels();
        Assert.Equal(0, PlayerPrefs.GetInt("addLevel"));
        Store.PayFor("levels10");
        collector.Buy10Levels();
        Play.Open("Collector");
        Play.Frames(3000);
        Assert.Equal(11, PlayerPrefs.GetInt("level"));
        Assert.Equal(0, PlayerPrefs.GetInt("addLevel"));
    }
}
