/*
 * Pushes the enemy by force along the _direction written by EnemyController, on each physics step
 * while Time.timeScale is above 0.5.
 */
using UnityEngine;

public class EnemyMovement : UnitMovement
{
    public Vector2 _direction;
    
    private void Awake()
    {
        _rigid = GetComponent<Rigidbody2D>();
        _unitCtrl = GetComponent<EnemyController>();
    }

    private void FixedUpdate()
    {
        if(Time.timeScale > 0.5f)
            MoveEnemy();
    }

    void MoveEnemy()
    {
        MoveByForce(_direction);
    }

    public void MultiplayerMove()
    {
        transform.position = Vector2.Lerp(transform.position, _direction, 0.01f);
    }
}
