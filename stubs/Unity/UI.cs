// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and TextMesh Pro:
// the state of each control and the events its setters fire; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase {
        /// <summary>Handlers set in the inspector: a target object and a method name, copied with Instantiate.</summary>
        internal readonly List<(Object target, string method, object arg)> persistent = new List<(Object, string, object)>();
        public void AddPersistentListener(Object target, string method, object arg = null) => persistent.Add((target, method, arg));
        protected void InvokePersistent(object value) {
            foreach (var p in persistent.ToList()) if (p.target) Engine.CallMessage(p.target, p.method, p.arg ?? value);
        }
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map) {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var p in persistent) copy.persistent.Add((map.TryGetValue(p.target, out Object t) ? t : p.target, p.method, p.arg));
            return copy;
        }
        public void RemoveAllListeners() => Clear();
        protected abstract void Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        protected override void Clear() => listeners.Clear();
        public void Invoke() {
            InvokePersistent(null);
            foreach (UnityAction l in listeners.ToList()) l();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        protected override void Clear() => listeners.Clear();
        public void Invoke(T0 arg0) {
            InvokePersistent(arg0);
            foreach (UnityAction<T0> l in listeners.ToList()) l(arg0);
        }
    }
}

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
    }

    public class UIBehaviour : MonoBehaviour { }

    /// <summary>Keeps the object under the pointer, which the host's clicks set.</summary>
    public class EventSystem : UIBehaviour {
        static EventSystem fallback;
        /// <summary>
        /// In Unity, current is null when no event system exists, and its setter changes it; this
        /// getter makes a fallback EventSystem object instead, and the setter ignores its value.
        /// </summary>
        public static EventSystem current {
            get {
                EventSystem found = FindObjectOfType<EventSystem>();
                if (found) return found;
                if (!fallback) fallback = new GameObject("EventSystem").AddComponent<EventSystem>();
                return fallback;
            }
            set { }
        }
        public GameObject currentSelectedGameObject { get; private set; }
        public GameObject firstSelectedGameObject { get; set; }
        public static GameObject pointerOver;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        /// <summary>
        /// The pointer id is ignored: the answer depends only on whether the last object clicked
        /// through Click is still active, as a touch through Input.PointerDown clears it.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId) => pointerOver && pointerOver.activeInHierarchy;

        /// <summary>Host side: a click on a UI object, as a finger down and up on it.</summary>
        public static void Click(GameObject target) {
            pointerOver = target;
            current.SetSelectedGameObject(target);
            var data = new PointerEventData(current) { position = Input.mousePosition };
            // As Unity's event system does, a handler's exception is logged and the game goes on.
            try {
                target.GetComponentInParent<IPointerDownHandler>()?.OnPointerDown(data);
                target.GetComponentInParent<IPointerUpHandler>()?.OnPointerUp(data);
                target.GetComponentInParent<IPointerClickHandler>()?.OnPointerClick(data);
            } catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : UIBehaviour {
        public virtual Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fill; set => _fill = Mathf.Clamp01(value); }
        float _fill = 1f;
        public Type type { get; set; }
    }
    public class RawImage : MaskableGraphic {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
        /// <summary>
        /// Unity's Selectable also reports false when a parent CanvasGroup has interactable off;
        /// this check looks only at the control's own flag and enabled state.
        /// </summary>
        protected bool Usable => interactable && isActiveAndEnabled;
    }

    public class Button : Selectable, IPointerClickHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { if (Usable) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] ToggleGroup m_Group;
        [SerializeField] bool m_IsOn;
        public Graphic graphic;
        public ToggleGroup group {
            get => m_Group;
            set { m_Group?.toggles.Remove(this); m_Group = value; m_Group?.Register(this); }
        }
        protected void Awake() => m_Group?.Register(this);
        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);
        void Set(bool value, bool notify) {
            if (m_IsOn == value) return;
            if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.toggles.All(t => t == this || !t.isOn)) return;
            m_IsOn = value;
            if (value) m_Group?.NotifyToggleOn(this, notify);
            if (notify) onValueChanged.Invoke(value);
        }
        public void OnPointerClick(PointerEventData eventData) { if (Usable) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff = false;
        internal void Register(Toggle t) { if (!toggles.Contains(t)) toggles.Add(t); }
        internal void NotifyToggleOn(Toggle on, bool notify) {
            foreach (Toggle t in toggles.Where(t => t != on && t.isOn)) {
                if (notify) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }
    }

    public class Slider : Selectable {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        /// <summary>
        /// In Unity, setting minValue or maxValue clamps the current value again and can fire
        /// onValueChanged; these plain fields change nothing until value is next set.
        /// </summary>
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        [SerializeField] float m_Value;
        public float value {
            get => m_Value;
            set {
                float v = Mathf.Clamp(wholeNumbers ? Mathf.Round(value) : value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class InputField : Selectable {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public Graphic placeholder;
        public Text textComponent;
        public int characterLimit;
        [SerializeField] string m_Text = "";
        public string text {
            get => m_Text;
            set {
                string v = value ?? "";
                if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
                if (v == m_Text) return;
                m_Text = v;
                if (textComponent != null) textComponent.text = v;
                onValueChanged.Invoke(v);
            }
        }
        public void ActivateInputField() => Select();
    }

    public class Dropdown : Selectable {
        public class OptionData {
            public string text;
            public Sprite image;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public List<OptionData> options = new List<OptionData>();
        public Text captionText;
        [SerializeField] int m_Value;
        public int value {
            get => m_Value;
            set {
                int v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1);
                if (v == m_Value) return;
                m_Value = v;
                RefreshShownValue();
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<string> items) { options.AddRange(items.Select(s => new OptionData(s))); RefreshShownValue(); }
        public void AddOptions(List<OptionData> items) { options.AddRange(items); RefreshShownValue(); }
        public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }
        public void RefreshShownValue() { if (captionText != null) captionText.text = options.Count > m_Value ? options[m_Value].text : ""; }
    }

    public class LayoutGroup : UIBehaviour { public TextAnchor childAlignment { get; set; } }
    public class HorizontalOrVerticalLayoutGroup : LayoutGroup { }
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
}

namespace UnityEngine {
    public class Canvas : Behaviour { }
    public class CanvasGroup : Behaviour {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }
}

namespace TMPro {
    using UnityEngine;
    using UnityEngine.UI;
    public class TMP_Text : MaskableGraphic {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get; set; } = 36;
    }
    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}

namespace UnityEngine {
    public class TouchScreenKeyboard {
        public static bool hideInput { get; set; }
    }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
