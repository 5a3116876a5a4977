using UnityEngine;
using CnControls;

/// <summary>
/// Moves the player the way the on-screen joystick points.
/// </summary>
public class PlayerMovement : UnitMovement
{
    public SensitiveJoystick _joystick;

    private void Awake()
    {
        _rigid = GetComponent<Rigidbody2D>();
        _unitCtrl = GetComponent<PlayerController>();
    }

    private void FixedUpdate()
    {
        MoveByForce(new Vector2(_joystick.HorizintalAxis.Value, _joystick.VerticalAxis.Value));
    }
}
