// Stand-in for the Unity engine (UnityEngine 4.6 API): Selectable, Toggle, ToggleGroup, Slider (values and onValueChanged events).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
namespace UnityEngine.UI {
    public class Selectable : UIBehaviour {
        public bool interactable { get; set; } = true;
    }

    // Setting isOn to a new value turns the other toggles of its group off (their events first), then raises onValueChanged.
    public class Toggle : Selectable {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] ToggleGroup m_Group;
        bool m_IsOn;
        ToggleEvent m_OnValueChanged;
        public ToggleEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new ToggleEvent(); return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public ToggleGroup group { get { return m_Group; } set { SetGroup(value, true); } }
        public bool isOn {
            get { return m_IsOn; }
            set {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))) {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this);
                }
                onValueChanged.Invoke(m_IsOn);
            }
        }
        void SetGroup(ToggleGroup newGroup, bool setMember) {
            ToggleGroup old = m_Group;
            if (m_Group != null) m_Group.Unregister(this);
            if (setMember) m_Group = newGroup;
            if (m_Group != null && IsActive()) m_Group.Register(this);
            if (newGroup != null && newGroup != old && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
        }
        protected override void OnEnable() { base.OnEnable(); SetGroup(m_Group, false); }
        protected override void OnDisable() { if (m_Group != null) m_Group.Unregister(this); base.OnDisable(); }
    }

    public class ToggleGroup : UIBehaviour {
        public bool allowSwitchOff { get; set; }
        [NonSerialized] List<Toggle> m_Toggles;
        List<Toggle> Toggles { get { if (m_Toggles == null) m_Toggles = new List<Toggle>(); return m_Toggles; } }
        internal void Register(Toggle t) { if (!Toggles.Contains(t)) Toggles.Add(t); }
        internal void Unregister(Toggle t) { Toggles.Remove(t); }
        /// <summary>
        /// Does not check membership, whereas Unity throws an ArgumentException when the toggle is
        /// null or not registered in this group.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle) {
            foreach (Toggle t in Toggles.ToArray()) if (t != toggle && t != null) t.isOn = false;
        }
        public bool AnyTogglesOn() { return Toggles.Exists(t => t != null && t.isOn); }
    }

    public class Slider : Selectable {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float m_Value, m_MinValue, m_MaxValue = 1f;
        SliderEvent m_OnValueChanged;
        public SliderEvent onValueChanged { get { if (m_OnValueChanged == null) m_OnValueChanged = new SliderEvent(); return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue != value) { m_MinValue = value; Set(m_Value); } } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue != value) { m_MaxValue = value; Set(m_Value); } } }
        // Clamped to minValue..maxValue; raises onValueChanged only when it changes.
        public float value { get { return m_Value; } set { Set(value); } }
        void Set(float input) {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }
    }
}
