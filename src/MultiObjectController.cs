/*
 * Runs the networked play loop for the local player. Awake builds the shared UDP client, seeds its
 * first record from this transform and connects. Each frame, every remote unit in the client's
 * gameInfo is advanced by a decaying-velocity step and pushed onto its scene object, then the
 * client's messages are pumped. Records gain scene objects through SpawnObject, and Hit uses those
 * links to report damage back through the client. OnDisable sets the static end flag and cancels
 * every token in taskList.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System;
using System.Threading;
using UnityEngine.UI;
using System.Timers;
using System.Net.NetworkInformation;
using UnityEngine.SceneManagement;
using ServerTest;
using ServerTest.Messages;
using System.Linq;

public class MultiObjectController : ObjectsAroundPlayer
{
    /// <summary>
    /// Both are static so that the static UpdateObject and MoveEnemy can reach them; Awake sets
    /// both before any Update runs.
    /// </summary>
    public static MultiObjectController instance;
    public static UdpUser client;
    /// <summary>
    /// Every token in this list is cancelled together in OnDisable.
    /// </summary>
    public List<CancellationTokenSource> taskList;
    public GameUnitInfo myGameInfo;
    public Text posText;

    void Awake()
    {
        // end is static, so an earlier OnDisable would leave it true; it is cleared before the new
        // client is created.
        UdpUser.end = false;
        taskList = new List<CancellationTokenSource>();
        instance = this;
        // The base set-up runs here, in Awake, because this class declares its own empty Start.
        base.Start();

        client = new UdpUser(PlayerPrefs.GetString("name", "Player"));

        // Slot 0 of myInfo takes the current transform before ConnectTo is called.
        client.myInfo[0].posX = transform.position.x;
        client.myInfo[0].posY = transform.position.y;
        client.myInfo[0].rotation = transform.rotation.eulerAngles.z;

        client.ConnectTo("game-server.example", 32123);
    }

    private void OnDisable()
    {
        UdpUser.end = true;

        foreach (var task in taskList)
        {
            Debug.Log("destroy");
            task.Cancel();
        }
    }

    public void Disconnect()
    {
        // The player's corruption value is written to PlayerPrefs before LoadScene unloads the
        // current scene objects.
        PlayerPrefs.SetInt("corruption", FindObjectOfType<PlayerController>()._corruption);
        PlayerPrefs.Save(); 
        SceneManager.LoadScene("Disconnect");
    }

    void Start()
    {
        
    }

    void Update()
    {
        // Remote units are stepped before ClientLoop runs for the frame.
        MoveEnemies();
        ClientLoop();
    }

    private void FixedUpdate()
    {
    }

    private void ClientLoop()
    {
        // An exception from any step is written to myWriter and skips the remaining steps for that
        // frame only.
        try
        {
            posText.text = transform.position.x.ToString("0.000") + ", " + transform.position.y.ToString("0.000");
            client.LiveCheck();
            client.CheckIncommingMessage();
            client.ReadMessage();

            // Slot 0 is logged both before and after UpdateInfo, so the log shows what that call
            // changed.
            client.myWriter.Write(" ---------UPDATE-----------" + Environment.NewLine + client.myInfo[0].ToString());
            client.myInfo[0].UpdateInfo();
            client.myWriter.Write(client.myInfo[0].ToString() + Environment.NewLine);
        }
        catch (Exception ex)
        {
            client.myWriter.Write(ex.ToString() + Environment.NewLine + ex.Message);
        }
    }

    private void MoveEnemies()
    {
        // The loop works on a list copy of the values and skips the local player's own record by
        // reference.
        List<GameUnitInfo> infos = new List<GameUnitInfo>(client.gameInfo.Values);
        for(int i = 0; i < infos.Count; i++)
        {
            if(infos[i] != client.myInfo[0])
            {
                MoveEnemy(infos[i]);
            }
        }
    }

    public void SpawnObject(GameUnitInfo info)
    {
        client.myWriter.Write(info.ToString() + " --- SPAWN" + Environment.NewLine);

        Vector2 position = new Vector2(info.posX, info.posY);
        GameObject newObject = null;

        // A type 0 record with any nonzero jaw, weapon or special becomes type 1; for example,
        // type 0 with jaw 2 spawns an enemy. Types other than 0 and 1 leave gameObject null.
        if(info.type == 0)
        {
            if(info.jaw != 0 || info.weapon != 0 || info.special != 0)
            {
                info.type = 1;
            }
        }

        if (info.type == 0)
        {
            ResourceController res = SpawnResource(position, info.body, info.hp);
            newObject = res.gameObject;
        }
        else if(info.type == 1)
        {
            EnemyController enemy = SpawnEnemy(position, info.body, info.jaw, info.weapon, info.special, info.name, info.hp);
            newObject = enemy.gameObject;
        }

        // Storing the object on the record lets Hit and UpdateObject find it later.
        info.gameObject = newObject;
    }

    public void UpdateMyInfo(GameUnitInfo info)
    {
        // The local record is bound to the parent object, and player is true so its velocities
        // reach the Rigidbody2D.
        info.type = 1;
        info.gameObject = transform.parent.gameObject;
        UpdateObject(info, true);
    }

    public void Hit(int damage, GameObject enemy)
    {
        // SingleOrDefault yields null when no record owns this object and throws when two do.
        GameUnitInfo hittedEnemyInfo = client.gameInfo.Values.Where(e => e.gameObject == enemy).SingleOrDefault();

        if (hittedEnemyInfo != null)
        {
            EnemyController enemyController = enemy.GetComponent<EnemyController>();
            if (enemyController != null)
            {
                enemyController.HitUnit(damage);
            }

            // Each hit adds 30 to eventCount before UpdateInfo and before the event is sent.
            hittedEnemyInfo.eventCount += 30;
            hittedEnemyInfo.UpdateInfo();

            // At zero hp the unit takes one more movement step and is then hidden; UpdateObject
            // shows it again only once hp is above 0.
            if (hittedEnemyInfo.hp <= 0)
            {
                MoveEnemy(hittedEnemyInfo);
                hittedEnemyInfo.gameObject.SetActive(false);
            }

            client.SendEventMessage(hittedEnemyInfo);
        }
    }

    public static void UpdateObject(GameUnitInfo info, bool player = false)
    {
        if (info.gameObject != null)
        {
            if (info.hp > 0)
            {
                info.gameObject.SetActive(true);
            }

            client.myWriter.Write(info.ToString() + " --- UPDATE" + Environment.NewLine);
            // Each call closes only 1% of the gap, e.g. x at 0 with a target of 10 becomes 0.1;
            // this runs once a frame.
            Vector2 newPosition = Vector2.Lerp(info.gameObject.transform.position, new Vector2(info.posX, info.posY), 0.01f);
            info.gameObject.transform.position = newPosition;
            info.gameObject.transform.rotation = Quaternion.Euler(0, 0, info.rotation);

            // Remote units get zero physics velocity because MoveEnemy moves them through posX and
            // posY instead.
            if (player)
            {
                info.gameObject.GetComponent<Rigidbody2D>().velocity = new Vector2(info.velocityX, info.velocityY);
                info.gameObject.GetComponent<Rigidbody2D>().angularVelocity = info.angularVelocity;
            }
            else
            {
                info.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                info.gameObject.GetComponent<Rigidbody2D>().angularVelocity = 0;
            }


            EnemyController enemyController = info.gameObject.GetComponent<EnemyController>();
            ResourceController resController = info.gameObject.GetComponent<ResourceController>();
            if (enemyController != null)
            {
                enemyController._hp = info.hp;
                // The zero-damage call applies the new _hp without taking any more;
                // CollectCorruption(0, 0) below does the same for resources.
                enemyController.HitUnit(0);
                enemyController.ResetJawRotation();
            }
            else if(resController != null)
            {
                resController._corruption = info.hp;
                resController.CollectCorruption(0,0);
            }
        }
    }

    public static GameUnitInfo MoveEnemy(GameUnitInfo info)
    {
        // Each step scales linear speed by 1 − 2·dt and angular speed by 1 − 5·dt, then moves by
        // the result. For example, with dt 0.02 and velocityX 10, velocityX becomes 9.6 and posX
        // grows by 0.192.
        float deltaTime = Time.deltaTime;
        if(info.gameObject != null)
        {
            info.velocityX *= (1 - deltaTime * 2);
            info.velocityY *= (1 - deltaTime * 2);
            info.angularVelocity *= (1 - deltaTime * 5);
            info.posX += info.velocityX * deltaTime;
            info.posY += info.velocityY * deltaTime;
            info.rotation += info.angularVelocity * deltaTime;
        }
        UpdateObject(info);
        return info;
    }

    #region Spawn

    protected EnemyController SpawnEnemy(Vector2 position, int body, int jaw, int weapon, int special, string name, int hp)
    {
        GameObject newEnemy = Instantiate(enemyPrefab, position, Quaternion.identity, enemies.transform);
        EnemyController enemyController = newEnemy.GetComponent<EnemyController>();
        enemyController._behaviour = AIBehaviour.common;
        UnitChanger unitChanger = newEnemy.GetComponent<UnitChanger>();
        unitChanger.ChangeUnit(body, jaw, weapon, special);
        enemyController._hp = hp;
        enemyController.HitUnit(0);
        enemyController.DeleteRigidInChilds();
        enemyController.ChangeNickmane(name);

        return enemyController;
    }

    protected ResourceController SpawnResource(Vector2 position, int prefab, int corruption)
    {
        // prefab is an index into sourceData.Resources; _fullCorruption is drawn from half of
        // _maxCorruption up to _maxCorruption + 1.
        GameObject res = sourceData.Resources[prefab];

        GameObject newRes = Instantiate(res, position, Quaternion.Euler(0, 0, UnityEngine.Random.Range(0f, 360f)), resources.transform);
        ResourceController resController = newRes.GetComponent<ResourceController>();
        resController._fullCorruption = UnityEngine.Random.Range(resController._maxCorruption / 2, resController._maxCorruption + 1);
        resController._corruption = corruption;
        resController.CollectCorruption(0, 0);

        // The float cast prevents integer division; for example, corruption 50 of a maximum of 100
        // gives scale 0.5.
        float size = (float)resController._corruption / resController._maxCorruption;
        newRes.transform.localScale = new Vector3(size, size, size);

        return resController;
    }
    #endregion
}
