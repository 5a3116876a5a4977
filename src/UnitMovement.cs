using UnityEngine;

public abstract class UnitMovement : MonoBehaviour
{
    protected UnitController _unitCtrl;
    protected Rigidbody2D _rigid; // unit's rigid body
    protected float _turningAngle;
    public float _movementSpeed; // speed of moving
    public float _movementAngle; // angle speed of turning
    protected Vector2 _currentForce;
    protected float _currentTorque;

    /// <summary>
    /// Force is scaled by mass, so speed does not depend on body size. Nothing happens unless the
    /// time scale is exactly 1. Rush multiplies input by 1.8.
    /// </summary>
    public void MoveByForce(Vector2 movement)
    {
        if (Time.timeScale == 1)
        {
            if (_unitCtrl._isInRush)
            {
                movement *= 1.8f;
            }

            _rigid.AddForce(movement * _movementSpeed * _rigid.mass);

            // Near-zero input keeps the last heading, because Atan2 on a tiny vector gives a
            // meaningless angle.
            if (movement.magnitude > 0.01f)
            {
            _turningAngle = Mathf.Atan2(movement.y, movement.x) * Mathf.Rad2Deg;
            Rotate();
            }
        }
    }

    protected void Rotate()
    {
        float currentAngle = (_rigid.rotation - _turningAngle) % 360;

        // C# % keeps the sign, so the angle is shifted into the range 0 to 360 before choosing a
        // turn direction.
        if (currentAngle < 0)
        {
            currentAngle += 360;
        }
        
        float torque = InterpolateTorque(currentAngle, _movementAngle);

        if(currentAngle > 180){
            _rigid.AddTorque(torque * _rigid.mass);
        } else {
            _rigid.AddTorque(-torque * _rigid.mass);
        }
    }

    private float InterpolateTorque(float angle, float maxTorque)
    {
        // 1 on the heading, 0 facing away from it.
        float alignment = Mathf.Abs(angle - 180) / 180;

        float torque = (1 - alignment) * maxTorque;

        // Within 5 degrees of the target, torque stops and spin is damped by 10% per call to avoid
        // oscillating.
        if(angle > 355 || angle < 5)
        {
            _rigid.angularVelocity *= 0.9f;
            torque = 0;
        }

        return torque;
    }
}
