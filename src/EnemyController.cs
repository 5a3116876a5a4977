/*
 * Runs an enemy's AI on each physics step, but only in the "Game" scene. It picks one state
 * (fleeing, attacking, collecting or wandering), turns that state into a direction and hands it to
 * the sibling EnemyMovement. States are recomputed only when _toChange is set, either by the step
 * counter or from outside when a new target arrives in _enemy or _resource.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EnemyController : UnitController
{
    private EnemyMovement _enemyMovement;

    private bool _isMoving;
    private bool _isRunning;
    private bool _isAttacking;
    private bool _isCollecting;
    public Transform _resource;
    public Transform _enemy;

    private int _changeCounter;
    public bool _toChange;

    public AIBehaviour _behaviour;

    private Vector2 _direction;

    private void Awake()
    {
        // Starts in the wandering state, so the first step, with _changeCounter at 0, picks a
        // random direction.
        _isMoving = true;
        _enemyMovement = GetComponent<EnemyMovement>();
    }

    private void FixedUpdate()
    {
        if(SceneManager.GetActiveScene().name == "Game")
        {
            AreaDamage();
            PosionDamage();
            GetTarget();
        }
    }

    private void GetTarget()
    {
        if(_toChange)
        {
            _toChange = false;
            // Priority runs flee, then attack, then collect, then wander. With _fullHp 100, an _hp
            // of 19 flees whatever targets are held.
            _isMoving = _isRunning = _isAttacking = _isCollecting = false;
            if(_hp < 0.2 * _fullHp)
            {
                _isRunning = true;
            }
            else if((_behaviour == AIBehaviour.predator || _behaviour == AIBehaviour.semiPredator) && _enemy != null)
            {
                _isAttacking = true;
            }
            else if((_behaviour == AIBehaviour.collector || _behaviour == AIBehaviour.semiPredator) && _resource != null)
            {
                _isCollecting = true;
            }
            else
                _isMoving = true;
            // A rush starts only from fleeing or attacking, and only with more than half energy,
            // e.g. above 50 of 100.
            if(_energy > _fullEnergy / 2f && !_isInRush)
            {
                if(_isRunning || _isAttacking)
                {
                    _isInRush = true;
                }
            }
        }
        GetDirection();
        _changeCounter += 1;
        // The counter runs 1..101 before resetting, so a re-evaluation is forced every 101 steps
        // even without new targets.
        if(_changeCounter > 100)
        {
            _toChange = true;
            _changeCounter = 0;
        }

        if(Time.timeScale == 1)
        {
            RushControl();
        }
    }

    private void GetDirection()
    {
        if(_isAttacking && _enemy != null)
        {
            _direction = (_enemy.position - transform.position).normalized;

        }
        else if(_isCollecting && _resource != null)
        {
            _direction = (_resource.position - transform.position).normalized;
        }
        else if(_isMoving || _isRunning)
        {
            // A wandering direction is chosen only on the step right after a reset, when the
            // counter is 0; otherwise the last one is kept. Its components lie in -1..1 and are
            // not normalized.
            if(_changeCounter == 0)
            {
                _direction = new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f));
            }
        }
        _enemyMovement._direction = _direction;
    }

    private void ChangeDirection()
    {
        _enemyMovement._direction += (_direction - _enemyMovement._direction) * 0.05f;
    }

    private void OnCollisionEnter2D(Collision2D coll)
    {
        if(coll.collider.transform.parent != null)
        {
            if(coll.collider.transform.parent.tag == "Player" || coll.collider.transform.parent.tag == "Enemy")
            {
                if(_behaviour == AIBehaviour.semiPredator || _behaviour == AIBehaviour.predator)
                {
                    // This overwrites any held target but leaves _toChange alone, so attacking
                    // starts only at the next re-evaluation.
                    _enemy = coll.collider.transform.parent;
                }
            }
        }
    }
}
