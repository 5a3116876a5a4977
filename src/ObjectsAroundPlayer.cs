/*
 * Update tops up each container by at most one resource and one enemy per frame until
 * resourceCount and enemyCount are reached, placing each on a ring around the player. FixedUpdate
 * asks anything farther than removeDistance to destroy itself, which lets Update refill the count.
 */
using UnityEngine;

/// <summary>
/// Keeps resources and enemies around the player, whose child this is: new ones appear just out
/// of sight as it moves, and those left far behind are removed.
/// </summary>
public class ObjectsAroundPlayer : MonoBehaviour
{
    public GameObject enemyPrefab;
    public GameObject enemies;
    public GameObject resources;
    public DataScript sourceData;

    public int resourceCount = 12;
    public int enemyCount = 4;
    public float spawnDistance = 18;
    public float removeDistance = 40;

    protected void Start()
    {
        // The containers stay where they are made while this object follows the player.
        enemies = new GameObject("Enemies");
        resources = new GameObject("Resources");
    }

    void Update()
    {
        if (resources.transform.childCount < resourceCount)
        {
            int kind = Random.Range(0, sourceData.Resources.Count);
            GameObject res = Instantiate(sourceData.Resources[kind], SpawnPosition(), Quaternion.Euler(0, 0, Random.Range(0f, 360f)), resources.transform);
            ResourceController resController = res.GetComponent<ResourceController>();
            // The integer Random.Range excludes its top, so with _maxCorruption 30 the full
            // corruption is 15 to 30. The resource starts at full.
            resController._fullCorruption = Random.Range(resController._maxCorruption / 2, resController._maxCorruption + 1);
            resController._corruption = resController._fullCorruption;
        }
        if (enemies.transform.childCount < enemyCount)
        {
            GameObject enemy = Instantiate(enemyPrefab, SpawnPosition(), Quaternion.identity, enemies.transform);
            // The integer range 0 to 3 covers all four AIBehaviour values.
            enemy.GetComponent<EnemyController>()._behaviour = (AIBehaviour)Random.Range(0, 4);
            // Each part index is drawn within its own Data list; the order passed is body, jaw,
            // weapon, special.
            enemy.GetComponent<UnitChanger>().ChangeUnit(Random.Range(0, sourceData.Bodies.Count),
                Random.Range(0, sourceData.Jaws.Count), Random.Range(0, sourceData.Weapons.Count),
                Random.Range(0, sourceData.Specials.Count));
        }
    }

    void FixedUpdate()
    {
        RemoveFar(resources.transform);
        RemoveFar(enemies.transform);
    }

    private Vector2 SpawnPosition()
    {
        float angle = Random.Range(0f, 360f);
        // Distance from the player is drawn between spawnDistance and 1.5 times it, 18 to 27 with
        // the defaults, at any angle.
        return (Vector2)transform.position + (Vector2)(Quaternion.Euler(0, 0, angle) * new Vector3(Random.Range(spawnDistance, 1.5f * spawnDistance), 0, 0));
    }

    private void RemoveFar(Transform container)
    {
        for (int i = 0; i < container.childCount; i++)
        {
            if ((container.GetChild(i).position - transform.position).magnitude > removeDistance)
            {
                container.GetChild(i).GetComponent<Destructable>().ToDestroy(false);
            }
        }
    }
}
