/*
 * Plays the Game scene frame by frame and checks movement, energy, camera, spawning, digging,
 * combat, enemy targeting, poison, pickups, area limits, game over and stat scaling. Most tests
 * start from LoadQuietGame, which empties the spawner and stores the player in the shared static
 * field. They then place resources or enemies at chosen distances with PlaceResource and
 * PlaceEnemy and count frames until an effect must have happened, reading the controllers' public
 * fields directly.
 */
using System.Linq;
using CnControls;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Set by every LoadQuietGame call, so a test must call it before using this field.
    /// </summary>
    static PlayerController player;

    // The Game scene with nothing spawned, so that only what a test places acts.
    static void LoadQuietGame(params (string, int)[] prefs)
    {
        Play.Load("Game", prefs);
        var spawner = Play.Find<ObjectsAroundPlayer>("Spawner");
        // Zero counts stop new spawns, and the loop removes what was already spawned. The parent
        // check skips each container's own transform, which GetComponentsInChildren also returns,
        // when that container sits at the scene root.
        spawner.enemyCount = spawner.resourceCount = 0;
        foreach (Transform spawned in spawner.enemies.GetComponentsInChildren<Transform>().Concat(spawner.resources.GetComponentsInChildren<Transform>()))
            if (spawned.parent != null) Object.Destroy(spawned.gameObject);
        player = Play.Find<PlayerController>("Player");
        // Object.Destroy takes effect only after the current frame, so one frame passes before a
        // test places its own objects.
        Play.Frames(1);
    }

    static ResourceController PlaceResource(int kind, Vector2 at, int corruption)
    {
        GameObject res = Object.Instantiate(Scenes.Data.Resources[kind], at, Quaternion.identity);
        var resource = res.GetComponent<ResourceController>();
        resource._fullCorruption = resource._corruption = corruption;
        return resource;
    }

    static EnemyController PlaceEnemy(Vector2 at, AIBehaviour behaviour)
    {
        var spawner = Play.Find<ObjectsAroundPlayer>("Spawner");
        GameObject enemy = Object.Instantiate(spawner.enemyPrefab, at, Quaternion.identity, spawner.enemies.transform);
        // ChangeUnit(0, 0, 0, 0) gives every placed enemy the same parts, so only the behaviour
        // differs between them.
        enemy.GetComponent<UnitChanger>().ChangeUnit(0, 0, 0, 0);
        enemy.GetComponent<EnemyController>()._behaviour = behaviour;
        return enemy.GetComponent<EnemyController>();
    }

    [Fact]
    public void JoystickSteersThePlayerAndReleaseLetsItStop()
    {
        LoadQuietGame();
        var stick = Object.FindObjectOfType<SensitiveJoystick>();
        stick.OnDrag(new PointerEventData { position = new Vector2(0, 50) });
        float most = 0;
        for (int i = 0; i < 100; i++)
        {
            Play.Frames(1);
            most = System.Math.Max(most, player.transform.rotation.eulerAngles.z);
        }
        Assert.True(player.transform.position.y > 3);
        // The turn slows near the heading, so it settles there without swinging past.
        Assert.InRange(player.transform.rotation.eulerAngles.z, 85, 92);
        Assert.True(most < 92);
        stick.OnPointerUp(new PointerEventData());
        Play.Frames(200);
        Assert.True(player.GetComponent<Rigidbody2D>().velocity.magnitude < 0.1f);
    }

    [Fact]
    public void JoystickCurveKeepsTheDragsDirection()
    {
        LoadQuietGame();
        var stick = Object.FindObjectOfType<SensitiveJoystick>();
        // The curve rises from 0 to 1, and the leftward drag must still give a negative horizontal
        // value of -0.25.
        stick.SensitivityCurve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2));
        stick.OnDrag(new PointerEventData { position = new Vector2(-25, 0) });
        Assert.Equal(-0.25f, stick.HorizintalAxis.Value, 3);
    }

    [Fact]
    public void RushDrainsEnergyAndHoldingItStopsRegeneration()
    {
        LoadQuietGame();
        // Energy is expected at 50 after 50 frames of rush, and at exactly 0 after 110 frames with
        // the rush ended. GoOutRush has not been called yet, so energy stays at 0 instead of
        // regenerating; after the call, 10 frames give 2.
        player.GoToRush();
        Play.Frames(50);
        Assert.Equal(50, player._energy, 0);
        Play.Frames(60);
        Assert.False(player._isInRush);
        Assert.Equal(0, player._energy);
        player.GoOutRush();
        Play.Frames(10);
        Assert.Equal(2, player._energy, 3);
    }

    [Fact]
    public void CameraFollowsAndTakesTheAreaColourFarOut()
    {
        LoadQuietGame();
        // After 200 frames at x 45 the camera must be within 1 unit of the player, and the
        // background must take area 1's colour.
        player.transform.position = new Vector3(45, 0);
        Play.Frames(200);
        Transform camera = Object.FindObjectOfType<CameraController>().transform;
        Assert.True(Vector2.Distance(camera.position, player.transform.position) < 1);
        Assert.Equal(1, CameraController._area);
        Assert.Equal(Scenes.Data.areas[1].color, Play.Find<SpriteRenderer>("Background").color);
    }

    [Fact]
    public void ResourcesAndEnemiesAppearAroundThePlayerAsItMoves()
    {
        // Loaded without LoadQuietGame, so the spawner's own counts apply: 12 resources and 4
        // enemies after 20 frames.
        Play.Load("Game");
        Play.Frames(20);
        var spawner = Play.Find<ObjectsAroundPlayer>("Spawner");
        Assert.Equal(12, spawner.resources.transform.childCount);
        Assert.Equal(4, spawner.enemies.transform.childCount);
        // Moving the player 35 up must make the spawner drop resources beyond removeDistance and
        // refill to 12 around its new position.
        Play.Find("Player").transform.position = new Vector3(0, 35);
        Play.Frames(20);
        foreach (var res in spawner.resources.GetComponentsInChildren<ResourceController>())
            Assert.True(Vector2.Distance(res.transform.position, spawner.transform.position) <= spawner.removeDistance);
        Assert.Equal(12, spawner.resources.transform.childCount);
    }

    [Fact]
    public void JawDigsResourceThroughItsStagesForCorruptionAndHp()
    {
        LoadQuietGame();
        player._hp = 50;
        // At 2.04 to the right the resource sits in front of the jaw. After 30 frames 10
        // corruption has been taken and hp has risen from 50 to 80. 100 more frames bring the
        // third stage, and 2 more bring the resource's removal with all 30 collected.
        ResourceController resource = PlaceResource(0, new Vector2(2.04f, 0), 30);
        Play.Frames(30);
        Assert.True(player._isDigging);
        Assert.Equal("10", Play.Text("CorruptionText"));
        Assert.Equal(80, player._hp);
        Assert.Equal(resource._secondStage, resource.GetComponent<SpriteRenderer>().sprite);
        Play.Frames(100);
        Assert.Equal(resource._thirdStage, resource.GetComponent<SpriteRenderer>().sprite);
        Play.Frames(2);
        Assert.True(resource == null);
        Assert.Equal(30, player._corruption);
        Assert.False(player._isDigging);
    }

    [Fact]
    public void JawTooWeakIsWarnedAndHurtsItsOwnUnit()
    {
        LoadQuietGame();
        // Resource kind 2 is too hard for the starting jaw: the warning shows, the player's own hp
        // drops from 100 to 80, and the resource keeps all 100.
        ResourceController resource = PlaceResource(2, new Vector2(2.44f, 0), 100);
        Play.Frames(30);
        Assert.Equal("You need to evolve your jaw first!", Play.Text("WarningText"));
        Assert.Equal(80, player._hp);
        Assert.Equal(100, resource._corruption);
        Assert.False(player._isDigging);
    }

    [Fact]
    public void WeaponHitHurtsAndPushesAnEnemyWhoseBarAppears()
    {
        LoadQuietGame();
        // At 1.39 up the enemy meets the player's weapon. Two frames must take 10 hp off, push it
        // past y 1.5 and show its name on the enemy canvas; the remaining 90 then removes it and
        // its slider.
        EnemyController enemy = PlaceEnemy(new Vector2(0, 1.39f), AIBehaviour.common);
        Play.Frames(2);
        Assert.Equal(90, enemy._hp);
        Assert.True(enemy.transform.position.y > 1.5f);
        Assert.Equal("Enemy", GameObject.FindGameObjectWithTag("EnemyCanvas").GetComponentInChildren<UnityEngine.UI.Text>().text);
        enemy.HitUnit(90);
        Play.Frames(1);
        Assert.True(enemy == null);
        Assert.Null(GameObject.FindGameObjectWithTag("EnemyCanvas").GetComponentInChildren<UnityEngine.UI.Slider>());
        // An enemy's weapon pushes a unit that stands at the scene's root too.
        PlaceEnemy(new Vector2(5, 0), AIBehaviour.common);
        // Unlike PlaceEnemy, this unit is not parented under the spawner's enemies container.
        GameObject rootUnit = Object.Instantiate(Play.Find<ObjectsAroundPlayer>("Spawner").enemyPrefab, new Vector2(5, 1.39f), Quaternion.identity);
        rootUnit.GetComponent<UnitChanger>().ChangeUnit(0, 0, 0, 0);
        Play.Frames(2);
        Assert.True(rootUnit.transform.position.y > 1.5f);
    }

    [Fact]
    public void EnemiesFleeAttackCollectOrWanderByBehaviour()
    {
        LoadQuietGame();
        EnemyController predator = PlaceEnemy(new Vector2(10, 0), AIBehaviour.predator);
        EnemyController collector = PlaceEnemy(new Vector2(-10, 0), AIBehaviour.collector);
        EnemyController wounded = PlaceEnemy(new Vector2(0, 10), AIBehaviour.predator);
        EnemyController wanderer = PlaceEnemy(new Vector2(0, -10), AIBehaviour.common);
        ResourceController resource = PlaceResource(0, new Vector2(-10, -5), 30);
        // All four get the player as target, and the collector and wanderer also get the same
        // resource, so behaviour and hp decide their moves after one frame. The predator heads
        // left at the player and rushes, and the collector heads down to the resource without
        // rushing. The wounded predator rushes but not toward the player, and the wanderer does
        // not head at the player.
        predator._enemy = collector._enemy = wounded._enemy = wanderer._enemy = player.transform;
        collector._resource = wanderer._resource = resource.transform;
        wounded._hp = 10;
        predator._toChange = collector._toChange = wounded._toChange = wanderer._toChange = true;
        Play.Frames(1);
        Assert.Equal(-1, predator.GetComponent<EnemyMovement>()._direction.x, 1);
        Assert.True(predator._isInRush);
        Assert.Equal(-1, collector.GetComponent<EnemyMovement>()._direction.y, 1);
        Assert.False(collector._isInRush);
        Assert.True(wounded._isInRush);
        Assert.NotEqual(new Vector2(0, -1), wounded.GetComponent<EnemyMovement>()._direction);
        Assert.False(wanderer._isInRush);
        Assert.NotEqual(new Vector2(0, 1), wanderer.GetComponent<EnemyMovement>()._direction);
    }

    [Fact]
    public void RangePicksResourcesItCanDigAndPrefersThePlayer()
    {
        LoadQuietGame();
        EnemyController enemy = PlaceEnemy(new Vector2(0, 30), AIBehaviour.semiPredator);
        ResourceController hard = PlaceResource(2, new Vector2(3, 30), 30);
        Play.Frames(1);
        Assert.Null(enemy._resource);
        enemy.GetComponentInChildren<Jaw>()._difficulty = 3;
        // Kind 2 is first not taken as a target. After the jaw's _difficulty is raised to 3, the
        // resource is moved out of range and back so it is detected again, and only then is it
        // chosen.
        hard.transform.position = new Vector3(0, 50);
        Play.Frames(1);
        hard.transform.position = new Vector3(3, 30);
        Play.Frames(1);
        Assert.Equal(hard.transform, enemy._resource);
        // The player, once in range, is taken over the other enemy. When the player leaves again,
        // the target is expected to become null rather than fall back to the other enemy.
        EnemyController other = PlaceEnemy(new Vector2(-4, 30), AIBehaviour.common);
        Play.Frames(1);
        Assert.Equal(other.transform, enemy._enemy);
        player.transform.position = new Vector3(4, 34);
        Play.Frames(1);
        Assert.Equal(player.transform, enemy._enemy);
        player.transform.position = Vector3.zero;
        Play.Frames(1);
        Assert.Null(enemy._enemy);
    }

    [Fact]
    public void PoisonCloudPoisonsOthersButNotItsOwner()
    {
        LoadQuietGame();
        Posion cloud = Play.Find<Posion>("PoisonCloud");
        // With the player as owner, 60 frames inside the cloud leave _poisoned at 0. The player
        // then steps out for a frame so it enters again with no owner set. One frame then sets
        // _poisoned to 3, and 52 more lower it to 2 and take 10 hp.
        cloud._owner = player.transform;
        player.transform.position = cloud.transform.position;
        Play.Frames(60);
        Assert.Equal(0, player._poisoned);
        player.transform.position = Vector3.zero;
        Play.Frames(1);
        cloud._owner = null;
        player.transform.position = cloud.transform.position;
        Play.Frames(1);
        Assert.Equal(3, player._poisoned);
        Play.Frames(52);
        Assert.Equal(2, player._poisoned);
        Assert.Equal(90, player._hp);
        Assert.Equal("Poisoned!", Play.Text("WarningText"));
    }

    [Fact]
    public void PickUpFeedsThePlayerOrVanishesAfterTwentySeconds()
    {
        LoadQuietGame();
        player._hp = 50;
        // Touching with the body alone: the jaw and the weapon point away.
        player.transform.position = Play.Find("PickUp").transform.position + new Vector3(0.85f, 0);
        // Two frames are enough for the pickup to be eaten, giving corruption 15 and raising hp
        // from 50 to 95.
        Play.Frames(2);
        Assert.Null(Play.Find("PickUp"));
        Assert.Equal(15, player._corruption);
        Assert.Equal(95, player._hp);
        LoadQuietGame();
        // Far from the player, the pickup must still be there at 990 frames and gone by 1010.
        player.transform.position = new Vector3(-20, 20);
        Play.Frames(990);
        Assert.NotNull(Play.Find("PickUp"));
        Play.Frames(20);
        Assert.Null(Play.Find("PickUp"));
    }

    [Fact]
    public void FarOutTheWarningsComeAndThenAreaDamage()
    {
        LoadQuietGame();
        // At x 60 only a warning appears. At x 75 a second warning appears, and 52 frames take
        // 100/11 hp, about 9.09.
        player.transform.position = new Vector3(60, 0);
        Play.Frames(52);
        Assert.Equal("You are going too far!", Play.Text("WarningText"));
        Assert.Equal(100, player._hp);
        player.transform.position = new Vector3(75, 0);
        Play.Frames(52);
        Assert.Equal("You need to evolve your body!", Play.Text("WarningText"));
        Assert.Equal(100 - 100 / 11f, player._hp, 3);
    }

    [Fact]
    public void GameOverSavesCorruptionAndLeadsToTheCollector()
    {
        LoadQuietGame();
        player._corruption = 30;
        // A 200 hit kills the full player: the game over panel opens, corruption 30 is saved and
        // Time.timeScale drops to 0.
        player.HitUnit(200);
        Assert.True(player._gameOverPanel.activeSelf);
        Assert.Equal(30, PlayerPrefs.GetInt("corruption"));
        Assert.Equal(0, Time.timeScale);
        Play.Find<Loader>("SceneLoader").LoadCollector();
        Play.Frames(400);
        Assert.Equal("Collector", Play.Scene);
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
    }

    [Fact]
    public void SavedStatLevelsStrengthenThePlayer()
    {
        // Health 2, movement 1 and damage 4 are expected to give 120 hp, 110 energy and 14 damage
        // on the weapon, child 3 of the player.
        LoadQuietGame(("body0Health", 2), ("body0Movement", 1), ("body0Damage", 4));
        Assert.Equal(120, player._fullHp, 3);
        Assert.Equal(110, player._fullEnergy, 3);
        Assert.Equal(14, player.transform.GetChild(3).GetComponent<Weapon>()._damage, 3);
    }

    [Fact]
    public void AddHpScalesSmallHealsAndCapsLargeOnes()
    {
        LoadQuietGame();
        player._fullHp = 500;
        player._hp = 0;
        // Starting from 0 of 500, a heal of 400 adds 300, one of 50 adds 150, and one of 10 stops
        // at the full 500.
        player.AddHp(400);
        Assert.Equal(300, player._hp);
        player.AddHp(50);
        Assert.Equal(450, player._hp);
        player.AddHp(10);
        Assert.Equal(500, player._hp);
    }

    [Fact]
    public void CollectingReturnsTheRemainderOrTheDifficultyGap()
    {
        LoadQuietGame();
        ResourceController resource = PlaceResource(1, new Vector2(0, 20), 12);
        // With second argument 0, nothing is taken and -10 comes back. With 1, the first call
        // takes 10 and leaves 2, and the second returns those 2 and marks the resource for
        // destruction.
        Assert.Equal(-10, resource.CollectCorruption(10, 0));
        Assert.Equal(12, resource._corruption);
        Assert.Equal(10, resource.CollectCorruption(10, 1));
        Assert.Equal(2, resource.CollectCorruption(10, 1));
        Assert.True(resource._toDestroy);
    }
}
