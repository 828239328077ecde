// Stand-in for the UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup, Slider, InputField): their values
// are kept and their events fire as in Unity. A press comes through IPointerClickHandler.OnPointerClick (the host
// calls it as the EventSystem would); an inactive or non-interactable control ignores it.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct SpriteState
    {
        public Sprite pressedSprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private SpriteState m_SpriteState;
        private Graphic m_TargetGraphic;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }

        // as the editor sets it when the control is made: the graphic on the same object
        public Graphic targetGraphic
        {
            get { if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>(); return m_TargetGraphic; }
            set { m_TargetGraphic = value; }
        }

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        /// <summary>
        /// Only the control's own flag counts here, while Unity's Selectable is also
        /// non-interactable under a CanvasGroup that blocks interaction.
        /// </summary>
        public virtual bool IsInteractable() { return m_Interactable; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                if (m_Group != null) m_Group.UnregisterToggle(this);
                m_Group = value;
                if (m_Group != null)
                {
                    m_Group.RegisterToggle(this);
                    if (m_IsOn) m_Group.NotifyToggleOn(this);
                }
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value); } }

        private void OnEnable()
        {
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        private void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
        }

        private void Set(bool value)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && isActiveAndEnabled)
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
            }
            onValueChanged.Invoke(m_IsOn);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    // keeps at most one of its toggles on (none only when allowSwitchOff)
    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        /// <summary>
        /// This stub can only read allowSwitchOff and only internally, unlike Unity, where it is a
        /// public property that can also be set.
        /// </summary>
        internal bool allowSwitchOff { get { return m_AllowSwitchOff; } }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle other in m_Toggles.ToArray())
            {
                if (other != toggle) other.isOn = false;
            }
        }

        public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] protected float m_Value;

        /// <summary>
        /// Clamps like Unity, but never rounds to whole numbers and raises no onValueChanged event,
        /// which Unity's Slider does.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); } }
    }

    public class InputField : Selectable
    {
        [SerializeField] protected string m_Text = string.Empty;

        /// <summary>
        /// Null becomes empty as in Unity, but nothing is validated or limited and no change event
        /// fires, unlike Unity's InputField.
        /// </summary>
        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }
}
