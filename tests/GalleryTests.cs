/*
 * Drives the body configuration menu through Play and checks what its gallery entries and
 * statistics panel show and save for given PlayerPrefs values. Each test loads BodyConfigScene
 * with preset keys such as level or stat, finds objects by name, and calls the handlers the
 * buttons would call. It then reads button texts, saved keys and sprite names, calling Play.Frames
 * only where a change shows on a later frame.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GalleryTests
{
    static GalleryItemController Item(string name) => Play.Find<GalleryItemController>(name);

    [Fact]
    public void EntriesShowPartsAndTheirState()
    {
        // At level 2 weapon 1 is unlocked but not equipped, while jaw 1 still waits for level 4,
        // so the three button texts differ and the jaw button is disabled.
        Play.Load("BodyConfigScene", ("level", 2));
        Assert.Equal("Damage: + 25%", Play.Text("WeaponInfo1"));
        Assert.Equal("Might: 2", Play.Text("JawInfo1"));
        Assert.Equal("Current", Item("Weapon0")._ButtonText.text);
        Assert.Equal("Get", Item("Weapon1")._ButtonText.text);
        Assert.Equal("level 4", Item("Jaw1")._ButtonText.text);
        Assert.False(Play.Find<Button>("JawButton1").interactable);
    }

    [Fact]
    public void PartReachedByTheLevelIsSavedAndAnnounced()
    {
        Play.Load("BodyConfigScene", ("level", 2));
        Assert.Equal(1, PlayerPrefs.GetInt("playerWeapon1"));
        WindowMessage window = Play.Find<WindowMessage>("UnlockWindow");
        Assert.Equal("WeaponEntry1(Clone)", window._content.GetChild(0).name);
        // Opening the scene again with weapon 1 already saved must not bring the unlock window
        // back.
        Play.Open("BodyConfigScene");
        Assert.Null(Play.Find("UnlockWindow"));
    }

    [Fact]
    public void EquippingChangesPreviewAndButtonsOnlyWhenUnlocked()
    {
        Play.Load("BodyConfigScene", ("level", 4));
        // Jaw 2 is above level 4, so this call must leave the saved jaw at 0.
        Item("Jaw2").ChangeJaw(2);
        Assert.Equal(0, PlayerPrefs.GetInt("playerJaw"));
        Item("Jaw1").ChangeJaw(1);
        Assert.Equal(1, PlayerPrefs.GetInt("playerJaw"));
        Assert.Equal("Current", Item("Jaw1")._ButtonText.text);
        Assert.Equal("Get", Item("Jaw0")._ButtonText.text);
        // The preview is rebuilt a frame later, and child 2 of the preview unit holds the jaw
        // sprite.
        Play.Frames(1);
        Transform preview = Play.Find("PlayerSlot").transform.GetChild(0);
        Assert.Equal("jaw1", preview.GetChild(2).GetComponent<SpriteRenderer>().sprite.name);
    }

    [Fact]
    public void EquippingInAnOpenPanelRefreshesItAndTheBodyPreviews()
    {
        Play.Load("BodyConfigScene", ("level", 9));
        Play.Frames(10);
        PanelScript statistics = Play.Find<GalleryController>("Gallery")._statistics;
        // WeaponPanel is reached through Hidden rather than Play.Find. Sliding it in must hide the
        // statistics panel and, after 120 frames, leave it at local y -200.
        Hidden<PanelScript>("WeaponPanel").MovePanel();
        Play.Frames(120);
        Assert.False(statistics.gameObject.activeSelf);
        Assert.Equal(-200, Play.Find("WeaponPanel").transform.localPosition.y, 1);
        Item("Weapon2").ChangeWeapon(2);
        Assert.Equal("Get", Item("Weapon0")._ButtonText.text);
        Assert.Equal("Current", Item("Weapon2")._ButtonText.text);
        // Opening the body panel must show each body at scale 25 with the newly equipped weapon as
        // its last child.
        Hidden<PanelScript>("BodyPanel").MovePanel();
        Play.Frames(120);
        Transform body1 = Play.Find("Body1").transform;
        Assert.Equal(25, body1.localScale.x);
        Assert.Equal("weapon2", body1.GetChild(body1.childCount - 1).GetComponent<SpriteRenderer>().sprite.name);
    }

    /// <summary>
    /// Single throws unless exactly one object in Host.Objects has this name.
    /// </summary>
    static T Hidden<T>(string name) =>
        Host.Objects.Single(g => g.name == name).GetComponent<T>();
}

public class StatisticsTests
{
    [Fact]
    public void UpgradeSpendsAPointAndResizesTheHpBar()
    {
        // With 2 stat points, upgrading index 0 raises health to 1, leaves 1 point, lights the
        // first health segment and widens HpBar to 220.
        Play.Load("BodyConfigScene", ("stat", 2));
        BodyStatisticsPanel stats = Play.Find<BodyStatisticsPanel>("Stats");
        stats.UpgradeBody(0);
        Assert.Equal(1, PlayerPrefs.GetInt("body0Health"));
        Assert.Equal("Stat points: 1", Play.Text("StatPoints"));
        Assert.Equal(stats.enabledColor, Play.Find<Image>("HealthSegment1").color);
        Assert.Equal(220, Play.Find<RectTransform>("HpBar").sizeDelta.x, 3);
    }

    [Fact]
    public void StatStopsAtFourAndButtonsNeedPoints()
    {
        // Movement already at 4 shows Maximum, so upgrading index 2 spends nothing and the energy
        // bar stays at 280. Index 1 then spends the last point, which leaves the health and damage
        // buttons disabled.
        Play.Load("BodyConfigScene", ("stat", 1), ("body0Movement", 4));
        BodyStatisticsPanel stats = Play.Find<BodyStatisticsPanel>("Stats");
        Assert.Equal("Maximum", stats.movementButton.GetComponentInChildren<Text>().text);
        stats.UpgradeBody(2);
        Assert.Equal(4, PlayerPrefs.GetInt("body0Movement"));
        Assert.Equal(1, PlayerPrefs.GetInt("stat"));
        Assert.Equal(280, Play.Find<RectTransform>("EnergyBar").sizeDelta.x, 3);
        stats.UpgradeBody(1);
        Assert.False(stats.healthButton.interactable || stats.damageButton.interactable);
    }
}
