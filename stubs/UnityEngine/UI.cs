// Plain stand-in for the engine's UI package: events, the event system with pointer handlers, and UI
// components that hold what the scripts set and read. Layout is not computed.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copy();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke()
        {
            foreach (UnityAction call in calls.ToArray()) call();
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent)MemberwiseClone();
            copy.calls = new List<UnityAction>(calls);
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray()) call(arg0);
        }

        internal override UnityEventBase Copy()
        {
            var copy = (UnityEvent<T0>)MemberwiseClone();
            copy.calls = new List<UnityAction<T0>>(calls);
            return copy;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here, whereas Unity keeps it on the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// This only stores the object, whereas Unity also sends deselect to the old selection and
        /// select to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        internal override void EngineEnable()
        {
            if (current == null) current = this;
        }

        internal override void EngineDisable()
        {
            if (current == this) current = null;
        }
    }

    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

    /// <summary>
    /// No pointer-exit handler is implemented, so PointerExit entries never run here, unlike
    /// Unity's EventTrigger, which handles exit too.
    /// </summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler
    {
        [Serializable]
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        private void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(data);
        }

        public void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
    }

    public enum PointerAction { Click, Down, Up, Hover, Drag }

    /// <summary>Host call: delivers a pointer event to the handlers on one UI object.</summary>
    public static class PointerEvents
    {
        public static void Send(GameObject target, PointerAction action, Vector2 position)
        {
            var data = new PointerEventData(EventSystem.current) { position = position };
            if (action == PointerAction.Down && target.GetComponent<UI.Selectable>() is UI.Selectable s && s.IsInteractable())
                EventSystem.current?.SetSelectedGameObject(target);
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is Behaviour b) || !b.isActiveAndEnabled) continue;
                Engine.Guard(() =>
                {
                    switch (action)
                    {
                        case PointerAction.Click: (c as IPointerClickHandler)?.OnPointerClick(data); break;
                        case PointerAction.Down: (c as IPointerDownHandler)?.OnPointerDown(data); break;
                        case PointerAction.Up: (c as IPointerUpHandler)?.OnPointerUp(data); break;
                        case PointerAction.Hover: (c as IPointerEnterHandler)?.OnPointerEnter(data); break;
                        case PointerAction.Drag: (c as IDragHandler)?.OnDrag(data); break;
                    }
                });
            }
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
        };
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode;
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic;

        /// <summary>
        /// This falls back to the object's own Graphic when targetGraphic is null, whereas Unity's
        /// image reads targetGraphic only.
        /// </summary>
        public Image image => (targetGraphic ?? GetComponent<Graphic>()) as Image;

        /// <summary>
        /// This returns the flag alone, whereas Unity also returns false when an enclosing
        /// CanvasGroup blocks interaction.
        /// </summary>
        public bool IsInteractable() => interactable;

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        private float current;

        /// <summary>
        /// The setter only clamps, whereas Unity's slider also raises onValueChanged and rounds
        /// when whole numbers are set.
        /// </summary>
        public float value { get => current; set => current = Mathf.Clamp(value, minValue, maxValue); }
    }

    public class InputField : Selectable, IPointerDownHandler
    {
        [Serializable]
        public class SubmitEvent : Events.UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public Text textComponent;
        private string current = "";

        public string text
        {
            get => current;
            set
            {
                current = value ?? "";
                if (textComponent != null) textComponent.text = current;
            }
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField() => isFocused = true;

        /// <summary>Ends editing: a focused field loses focus and raises onEndEdit with its text.</summary>
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(current);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable()) ActivateInputField();
        }
    }

    public class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public float spacing;
        public TextAnchor childAlignment;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode verticalFit;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;
        public float preferredHeight = -1f;
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.Rendering
{
    /// <summary>Present so that `using UnityEngine.Rendering;` resolves; nothing in it is called.</summary>
    public static class RenderingNamespace { }
}
