// Stand-in for the CnControls joystick asset that SensitiveJoystick builds on: a drag sets the
// two axes (-1..1, by the drag's offset from the stick's centre over MovementRange), release resets them.
using UnityEngine;
using UnityEngine.EventSystems;

namespace CnControls
{
    public class VirtualAxis
    {
        public float Value;
    }

    public class SimpleJoystick : MonoBehaviour, IDragHandler, IPointerUpHandler
    {
        public float MovementRange = 50f;
        public VirtualAxis HorizintalAxis = new VirtualAxis();
        public VirtualAxis VerticalAxis = new VirtualAxis();

        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 offset = Vector2.ClampMagnitude(eventData.position - (Vector2)transform.position, MovementRange) / MovementRange;
            HorizintalAxis.Value = offset.x;
            VerticalAxis.Value = offset.y;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            HorizintalAxis.Value = 0;
            VerticalAxis.Value = 0;
        }
    }
}
