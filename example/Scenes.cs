// The game's scenes as the engine's scene files would hold them: each object with its components
// and fields, the parts' numbers taken from the game's data file. The start and the tests register them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CnControls;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code: Register loads the data once and gives SceneManager a builder per
/// scene name, and each builder makes that scene's objects, wiring components to one another and to
/// the shared Data.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// One entry of the resources array in data.json. JsonUtility fills the fields by name, and
    /// Arena turns each entry into a resource prefab.
    /// </summary>
    public class ResourceKind { public string name; public int difficulty; public int maxCorruption; public float radius; }
    /// <summary>
    /// Reads only the resources array from the same text, so the resource kinds come from a parse
    /// separate from Data's.
    /// </summary>
    public class SceneData { public List<ResourceKind> resources; }

    /// <summary>
    /// Null until Register runs. Every builder hands this same instance to its components, so they
    /// all read and change one DataScript.
    /// </summary>
    public static DataScript Data { get; private set; }
    static List<ResourceKind> resourceKinds;

    public static void Register()
    {
        string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json"));
        Data = JsonUtility.FromJson<DataScript>(json);
        resourceKinds = JsonUtility.FromJson<SceneData>(json).resources;
        // The builders are passed, not called, so they read Data and resourceKinds, set above,
        // whenever they run.
        SceneManager.Register("BodyConfigScene", BodyConfigScene);
        SceneManager.Register("Intro", () => Label("IntroText", null, "Intro"));
        SceneManager.Register("Disconnect", () => Label("DisconnectText", null, "Disconnected from the server"));
        SceneManager.Register("LoadingScene", LoadingScene);
        SceneManager.Register("Game", () => Arena(false));
        SceneManager.Register("Multiplayer", () => Arena(true));
        SceneManager.Register("Collector", Collector);
    }

    /// <summary>
    /// worldPositionStays false keeps the new object's zero local position, so it sits at its
    /// parent's origin. A null parent makes it a root object.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, string tag = "Untagged")
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// AddComponent comes first and set fills the fields afterwards. The component is returned so
    /// callers can store it in another component's field.
    /// </summary>
    static T Add<T>(GameObject go, Action<T> set = null) where T : Component, new()
    {
        T c = go.AddComponent<T>();
        set?.Invoke(c);
        return c;
    }

    /// <summary>
    /// Children of a hidden holder are inactive in the hierarchy, so templates kept under Prefabs
    /// get no Start or Update and serve only as originals for Instantiate.
    /// </summary>
    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static Text Label(string name, Transform parent, string text) => Add<Text>(Obj(name, parent), t => t.text = text);

    /// <summary>
    /// The caption lives on a child named name plus Label. Screen.Show prints it as the button's
    /// text and skips it as a text of its own.
    /// </summary>
    static Button Btn(string name, Transform parent, string label)
    {
        Button b = Add<Button>(Obj(name, parent));
        Label(name + "Label", b.transform, label);
        return b;
    }

    static Slider Bar(string name, Transform parent, float value) => Add<Slider>(Obj(name, parent), s => s.value = value);

    // A unit: the body's look on the object; child 0 for the caller, 1 the special, 2 the jaw.
    // UnitChanger adds the weapons. A physical unit has a body, colliders and sounds.
    static GameObject Unit(string name, Transform parent, string tag, GameObject weapon, bool physical)
    {
        GameObject unit = Obj(name, parent, tag);
        Add<SpriteRenderer>(unit);
        Add<UnitChanger>(unit, c => { c._data = Data; c._weaponPrefab = weapon; });
        // Created in this order so that Range, Special and Jaw are children 0, 1 and 2; Arena's
        // GetChild(0) calls depend on it.
        Obj("Range", unit.transform);
        Add<SpriteRenderer>(Obj("Special", unit.transform));
        GameObject jaw = Obj("Jaw", unit.transform, "Weapon");
        // The jaw sits 0.9 ahead of the unit, the same offset as the joint's connectedAnchor
        // below, so the anchor on the unit starts where the jaw is.
        jaw.transform.localPosition = new Vector3(0.9f, 0);
        Add<SpriteRenderer>(jaw);
        Add<ParticleSystem>(jaw);
        Add<AudioSource>(jaw);
        // Stays null for a gallery unit, which gets no physics of its own and a joint whose
        // connected body is null.
        Rigidbody2D body = null;
        if (physical)
        {
            body = Add<Rigidbody2D>(unit, r => { r.drag = 2; r.angularDrag = 5; });
            Add<CircleCollider2D>(unit);
            Add<AudioSource>(unit);
            Add<Rigidbody2D>(jaw, r => r.mass = 0.2f);
            Add<CircleCollider2D>(jaw, c => c.radius = 0.35f);
        }
        Add<SpringJoint2D>(jaw, j => { j.connectedBody = body; j.connectedAnchor = new Vector2(0.9f, 0); });
        // Every unit's jaw starts with damage 5 and _corruptionCollector 10.
        Add<Jaw>(jaw, j => { j._damage = 5; j._corruptionCollector = 10; });
        return unit;
    }

    /// <summary>
    /// One weapon template per scene, handed to UnitChanger. The arena version adds a body, a 0.3
    /// collider and a hinge; the gallery version is only a sprite.
    /// </summary>
    static GameObject WeaponPrefab(Transform prefabs, bool physical)
    {
        GameObject weapon = Obj("Weapon", prefabs, "Weapon");
        Add<SpriteRenderer>(weapon);
        if (physical)
        {
            Add<AudioSource>(weapon);
            Add<Rigidbody2D>(weapon, r => r.mass = 0.2f);
            Add<CircleCollider2D>(weapon, c => c.radius = 0.3f);
            Add<HingeJoint2D>(weapon);
        }
        Add<Weapon>(weapon, w => w._damage = 10);
        return weapon;
    }

    static void BodyConfigScene()
    {
        Transform prefabs = Hidden(Obj("Prefabs")).transform;
        GameObject weapon = WeaponPrefab(prefabs, false);
        // First, so that its Start names the main panel before the panels start.
        GalleryController gallery = Add<GalleryController>(Obj("Gallery"));
        Transform canvas = Obj("Canvas").transform;
        gallery._levelText = Label("LevelText", canvas, "");
        gallery.nickname = Add<InputField>(Obj("Nickname", canvas), f => f.onEndEdit = gallery.ChangeNickname);
        // Two UnitViews are built: a hidden template under Prefabs and a live one in PlayerSlot,
        // whose UnitChanger the gallery drives.
        gallery._playerViewPrefab = Unit("UnitView", prefabs, "Untagged", weapon, false);
        gallery._playerSlot = Obj("PlayerSlot", canvas).transform;
        gallery._playerChanger = Unit("UnitView", gallery._playerSlot, "Untagged", weapon, false).GetComponent<UnitChanger>();
        Btn("PlayButton", canvas, "Play");
        Btn("MultiplayerButton", canvas, "Multiplayer");
        Btn("CreditsButton", canvas, "Credits");
        gallery.noAdsButton = Btn("NoAdsButton", canvas, "No ads").gameObject;

        // The statistics panel sits at y -200 while the part panels are placed at -1500.
        gallery._statistics = Add<PanelScript>(Obj("StatisticsPanel", canvas));
        gallery._statistics.transform.localPosition = new Vector3(0, -200);
        Transform statsObject = Obj("Stats", gallery._statistics.transform).transform;
        // HpBar and EnergyBar get a RectTransform so their size can be read; Screen.Show prints it
        // as a bar.
        gallery._hpBar = Add<RectTransform>(Obj("HpBar", gallery._statistics.transform)).gameObject;
        gallery._energyBar = Add<RectTransform>(Obj("EnergyBar", gallery._statistics.transform)).gameObject;
        foreach (string kind in new[] { "Bodies", "Weapons", "Jaws", "Specials" }) Btn(kind + "Button", gallery._statistics.transform, kind);
        Add<BodyStatisticsPanel>(statsObject.gameObject, s =>
        {
            s.enabledColor = new Color(0.3f, 0.9f, 0.3f);
            s.disabledColor = new Color(0.3f, 0.3f, 0.3f);
            s.statsCount = Label("StatPoints", statsObject, "");
            (s.healthBar, s.healthButton) = StatBar("Health", statsObject);
            (s.damageBar, s.damageButton) = StatBar("Damage", statsObject);
            (s.movementBar, s.movementButton) = StatBar("Movement", statsObject);
            s.GalleryCtrl = gallery;
        });

        // One panel per part kind, with as many entries as Data has parts of that kind. An empty
        // list gives a panel with only a back button and an empty grid.
        GalleryPanel("Body", Data.Bodies.Count, canvas, weapon);
        GalleryPanel("Weapon", Data.Weapons.Count, canvas, weapon);
        GalleryPanel("Jaw", Data.Jaws.Count, canvas, weapon);
        GalleryPanel("Special", Data.Specials.Count, canvas, weapon);

        // UnlockWindow, RatePanel, OptionsPanel and CreditsPanel start hidden and are stored on
        // the gallery.
        gallery.UnlockPanel = Add<WindowMessage>(Hidden(Obj("UnlockWindow", canvas)));
        Label("UnlockTitle", gallery.UnlockPanel.transform, "New part unlocked!");
        gallery.UnlockPanel._content = Obj("Content", gallery.UnlockPanel.transform).transform;
        gallery.RatePanel = Hidden(Obj("RatePanel", canvas));
        Label("RateText", gallery.RatePanel.transform, "Enjoying the game? Rate it!");
        gallery.OptionsPanel = Hidden(Obj("OptionsPanel", canvas));
        Label("OptionsText", gallery.OptionsPanel.transform, "Options");
        gallery.CreditsPanel = Hidden(Obj("CreditsPanel", canvas));
        Label("CreditsText", gallery.CreditsPanel.transform, "Credits");
        gallery.SourceData = Data;
    }

    /// <summary>
    /// Five segment images, numbered 0 to 4, go under the bar. The Upgrade button is made under
    /// parent, so it is the bar's sibling, not its child.
    /// </summary>
    static (GameObject, Button) StatBar(string stat, Transform parent)
    {
        GameObject bar = Obj(stat + "Bar", parent);
        for (int i = 0; i <= 4; i++) Add<Image>(Obj(stat + "Segment" + i, bar.transform));
        return (bar, Btn(stat + "Button", parent, "Upgrade"));
    }

    // A gallery panel: child 0 the back button, child 1 the grid of entries, each entry a button,
    // the item (named after its part) and its info text.
    static void GalleryPanel(string kind, int count, Transform canvas, GameObject weapon)
    {
        PanelScript panel = Add<PanelScript>(Obj(kind + "Panel", canvas));
        panel.transform.localPosition = new Vector3(0, -1500);
        Btn(kind + "Back", panel.transform, "Back");
        Transform grid = Obj(kind + "Grid", panel.transform).transform;
        for (int i = 0; i < count; i++)
        {
            // Entries are spaced 200 apart along x: entry 0 at 0, entry 2 at 400.
            Transform entry = Obj(kind + "Entry" + i, grid).transform;
            entry.localPosition = new Vector3(200 * i, 0);
            Button button = Btn(kind + "Button" + i, entry, "");
            // A body entry is a full gallery unit with its own UnitChanger. The other kinds get a
            // plain object that receives a SpriteRenderer just below.
            GameObject item = kind == "Body" ? Unit(kind + i, entry, "Untagged", weapon, false) : Obj(kind + i, entry);
            if (kind != "Body") Add<SpriteRenderer>(item);
            Text info = Label(kind + "Info" + i, entry, "");
            Add<GalleryItemController>(item, g =>
            {
                g._Body = kind == "Body";
                // Body is neither Jaw nor Special, so a body entry gets Wep.weapon as its type;
                // _Body is what marks it.
                g._Type = kind == "Jaw" ? Wep.jaw : kind == "Special" ? Wep.special : Wep.weapon;
                // includeInactive true finds the caption child even if it is inactive. The entry's
                // Btn was given an empty caption.
                g._ButtonText = button.GetComponentInChildren<Text>(true);
                g._infoText = info;
                g._DataSource = Data;
            });
        }
    }

    static void LoadingScene()
    {
        Slider bar = Bar("LoadingBar", null, 0);
        Add<Loader>(Obj("Loader"), l => l.loadingBar = bar);
    }

    static void Collector()
    {
        Transform canvas = Obj("Canvas").transform;
        GameObject collector = Obj("Collector");
        Add<AudioSource>(collector);
        Add<GalleryCollector>(collector, c =>
        {
            c.levelBar = Bar("LevelBar", canvas, 0);
            c.levelText = Label("LevelText", canvas, "");
            c.corruptionText = Label("CorruptionText", canvas, "");
            c.close = Btn("CloseButton", canvas, "Close");
            c.close.gameObject.SetActive(false);
            c.getLevels = Btn("GetLevelsButton", canvas, "Get 10 levels");
            c.SourceData = Data;
            c.levelBase = 10;
            c.levelAdder = 5;
            c.levelMultipler = 1.1f;
        });
    }

    // Game and Multiplayer: the player with its spawner, the camera, the controls and the prefabs.
    static void Arena(bool multiplayer)
    {
        Transform prefabs = Hidden(Obj("Prefabs")).transform;
        // One effect template shared by enemies, resources, the player and the pickup.
        GameObject effect = Obj("Effect", prefabs);
        Add<ParticleSystem>(effect);
        Add<EffectDestroyer>(effect);
        GameObject weapon = WeaponPrefab(prefabs, true);
        // The hp-bar template starts full at 1 with an empty name label child. Enemies and the
        // player each get this same template.
        GameObject hpBar = Bar("HpBar", prefabs, 1).gameObject;
        Label("HpBarName", hpBar.transform, "");
        Add<BarAbove>(hpBar);

        GameObject enemy = Unit("Enemy", prefabs, "Enemy", weapon, true);
        Add<EnemyController>(enemy, e => { e._hpBarPrefab = hpBar; e._effectPrefab = effect; e._dataScript = Data; });
        Add<EnemyMovement>(enemy, m => { m._movementSpeed = 8; m._movementAngle = 30; });
        // Child 0 of a unit is Range; only enemies give it a trigger collider, of radius 6.
        GameObject range = enemy.transform.GetChild(0).gameObject;
        Add<CircleCollider2D>(range, c => { c.radius = 6; c.isTrigger = true; });
        Add<EnemyRangeController>(range);

        // Replaces Data.Resources on every Arena build with new templates, in data.json order;
        // ObjectsAroundPlayer picks among them by index.
        Data.Resources = resourceKinds.Select(kind =>
        {
            GameObject res = Obj(kind.name, prefabs, "Resource");
            // Three stage sprites are named after the kind with 1, 2 and 3 appended, and the
            // resource starts showing the first.
            Sprite[] stages = Enumerable.Range(1, 3).Select(i => new Sprite { name = kind.name + i }).ToArray();
            Add<SpriteRenderer>(res, r => r.sprite = stages[0]);
            Add<Rigidbody2D>(res, r => { r.mass = 20; r.drag = 5; r.angularDrag = 5; });
            // The collider radius comes from the kind, while mass 20 and drags 5 are the same for
            // every kind.
            Add<CircleCollider2D>(res, c => c.radius = kind.radius);
            Add<ResourceController>(res, r =>
            {
                r._difficulty = kind.difficulty;
                r._maxCorruption = kind.maxCorruption;
                (r._firstStage, r._secondStage, r._thirdStage) = (stages[0], stages[1], stages[2]);
                r._effectPrefab = effect;
            });
            return res;
        }).ToList();

        Transform canvas = Obj("Canvas").transform;
        SensitiveJoystick stick = Add<SensitiveJoystick>(Obj("Joystick", canvas));
        Slider mainHp = Bar("MainHpBar", canvas, 1);
        Text corruption = Label("CorruptionText", canvas, "0");
        Obj("EnemyCanvas", canvas, "EnemyCanvas");
        GameObject warning = Hidden(Label("WarningText", canvas, "").gameObject);
        Add<MobileUI>(Obj("MobileUI", canvas), m =>
        {
            m._firstButton = Btn("FirstButton", canvas, "").gameObject;
            m._secondButton = Btn("SecondButton", canvas, "").gameObject;
        });
        GameObject gameOver = Hidden(Obj("GameOverPanel", canvas));
        Label("GameOverText", gameOver.transform, "Game over");
        Btn("CollectButton", gameOver.transform, "Collect corruption");
        Add<Loader>(Obj("SceneLoader"));

        // The player is a root object, not under Prefabs, so it is active and its scripts run.
        GameObject player = Unit("Player", null, "Player", weapon, true);
        Add<PlayerController>(player, p =>
        {
            p._hpBarPrefab = hpBar;
            p._mainHpBar = p._hpBar = mainHp.gameObject;
            p._corruptionText = corruption;
            p._gameOverPanel = gameOver;
            p._effectPrefab = effect;
            p._dataScript = Data;
        });
        Add<PlayerMovement>(player, m => { m._movementSpeed = 10; m._movementAngle = 30; m._joystick = stick; });
        Add<GameWarnings>(player, w => w.mainText = warning);
        // The player's child 0, Range in Unit, is renamed and becomes the spawner; as a child it
        // moves with the player.
        GameObject spawner = player.transform.GetChild(0).gameObject;
        spawner.name = "Spawner";
        // Multiplayer spawns through MultiObjectController with a position label; single player
        // uses ObjectsAroundPlayer.
        if (multiplayer)
            Add<MultiObjectController>(spawner, s => { s.enemyPrefab = enemy; s.sourceData = Data; s.posText = Label("PosText", canvas, ""); });
        else
            Add<ObjectsAroundPlayer>(spawner, s => { s.enemyPrefab = enemy; s.sourceData = Data; });

        GameObject background = Obj("Background"), secondBackground = Obj("SecondBackground");
        Add<SpriteRenderer>(background, r => r.color = Data.areas[0].color);
        Add<SpriteRenderer>(secondBackground);
        GameObject camera = Obj("Main Camera", null, "MainCamera");
        Add<Camera>(camera, c => c.orthographicSize = 8);
        Add<CameraController>(camera, c => { c._data = Data; c._background = background; c._secondBackground = secondBackground; });

        // From here on the code is single player only: the multiplayer arena has no pickup or
        // poison cloud.
        if (multiplayer) return;
        GameObject pickUp = Obj("PickUp");
        pickUp.transform.position = new Vector3(4, 3);
        Add<SpriteRenderer>(pickUp);
        Add<Rigidbody2D>(pickUp, r => r.drag = 1);
        Add<CircleCollider2D>(pickUp, c => { c.radius = 0.4f; c.isTrigger = true; });
        Add<PickUp>(pickUp, p => { p._movementSpeed = 1; p._corruption = 15; p._effectPrefab = effect; });
        GameObject cloud = Obj("PoisonCloud");
        cloud.transform.position = new Vector3(-6, -4);
        Add<ParticleSystem>(cloud);
        Add<CircleCollider2D>(cloud, c => { c.radius = 2; c.isTrigger = true; });
        Add<Posion>(cloud, p => { p._liveTime = 60; p._posionLength = 3; });
    }
}
