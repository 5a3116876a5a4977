/*
 * Handles triggers on a child of an enemy, feeding its parent EnemyController with resource and
 * enemy targets. It sets _toChange so the state is recomputed on the next physics step.
 */
using UnityEngine;

public class EnemyRangeController : MonoBehaviour
{
    private EnemyController _enemyCtrl;

    private void Awake()
    {
        _enemyCtrl = GetComponentInParent<EnemyController>();
    }

    private void OnTriggerEnter2D(Collider2D coll)
    {
        if(coll.tag == "Resource" && _enemyCtrl._resource == null)
        {
            // A resource is taken only when none is held and the jaw's difficulty is strictly
            // higher, e.g. 3 beats 2 but 2 does not beat 2.
            if(_enemyCtrl.GetComponentInChildren<Jaw>()._difficulty > coll.GetComponent<ResourceController>()._difficulty)
            {
                _enemyCtrl._resource = coll.transform;
                _enemyCtrl._toChange = true;
            }
        }
        else if(coll.tag == "Enemy" || coll.tag == "Player")
        {
            // A Player replaces a held Enemy target, so players win over other enemies; otherwise
            // the first target seen is kept.
            if(_enemyCtrl._enemy == null || coll.tag == "Player" && _enemyCtrl._enemy != null && _enemyCtrl._enemy.tag == "Enemy")
            {
                _enemyCtrl._enemy = coll.transform;
                _enemyCtrl._toChange = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D coll)
    {
        // Only player targets are dropped when they leave range.
        if(coll.tag == "Player" && _enemyCtrl._enemy != null && _enemyCtrl._enemy.tag == "Player")
        {
            _enemyCtrl._enemy = null;
        }
    }
}
