// Stand-in for the Unity engine's UI and event system: the values a person would see and set.
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Text : Graphic { public string text = ""; }
    public class Image : Graphic { }
    public class Selectable : Behaviour { public bool interactable = true; }
    public class Button : Selectable { }

    public class Slider : Selectable
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    public class InputField : Selectable
    {
        public string text = "";
        /// <summary>What the field calls when typing ends, as wired in the scene.</summary>
        public Action<string> onEndEdit;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public int pointerId;
        public Vector2 position;
    }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
}
