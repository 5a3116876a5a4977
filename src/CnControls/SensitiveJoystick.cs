/*
 * Remaps joystick drag output through an editable curve: the base joystick first sets both axis
 * values, then each axis's magnitude goes through the curve and its original sign is put back. The
 * default curve is a straight line from (0,0) to (1,1), so output stays unchanged until the curve
 * is edited.
 */
namespace CnControls
{
    public class SensitiveJoystick : SimpleJoystick
    {
        public UnityEngine.AnimationCurve SensitivityCurve = new UnityEngine.AnimationCurve(
            new UnityEngine.Keyframe(0.0f, 0.0f, 1.0f, 1.0f),
            new UnityEngine.Keyframe(1.0f, 1.0f, 1.0f, 1.0f));

        public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only the first touch, or any pointer when running in the Windows editor, moves the
            // stick.
            if (eventData.pointerId == 0 || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.WindowsEditor)
            {
                base.OnDrag(eventData);
                
                var horizontalAxisValue = HorizintalAxis.Value;
                var verticalAxisValue = VerticalAxis.Value;
                var horizontalSign = UnityEngine.Mathf.Sign(horizontalAxisValue);
                var verticalSign = UnityEngine.Mathf.Sign(verticalAxisValue);

                // Example: an axis value of -0.5 has sign -1, so the curve is evaluated at 0.5 and
                // the result becomes -curve(0.5), which keeps the curve symmetric for both
                // directions.
                HorizintalAxis.Value = horizontalSign * SensitivityCurve.Evaluate(horizontalSign * horizontalAxisValue);
                VerticalAxis.Value = verticalSign * SensitivityCurve.Evaluate(verticalSign * verticalAxisValue);
            }
        }
    }
}
