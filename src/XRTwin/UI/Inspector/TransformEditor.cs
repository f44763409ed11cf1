/*
 * An inspector panel that edits the position, rotation and scale of the selected scene entities
 * through three Vector3Editors bound to each entity's TransformHandler. OnActivation replaces the
 * target set and moves each entity's update handlers onto the editors' AfterChanged events;
 * OnDestroy removes them. The global and local toggles set the runtime editor's pivot rotation and
 * every target's IsGlobal flag. The lock toggle makes scaling uniform, rescaling all axes in
 * proportion from the BeforeChanged handlers. OnRestrictionChanged and OnDeactivation set the
 * panel's mode and grey out what the entities cannot do.
 */
using System.Collections.Generic;
using System.Linq;
using static Battlehub.Utils.Strong;
using GARTATRO.XRSuite.UI;
using GARTATRO.RuntimeEditor;
using XRTwin.Data;
using XRTwin.AppLogic;
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.Utils;
using UnityEngine.UI;
using UnityEngine;

namespace XRTwin.UI.Inspector
{
    public class TransformEditor : InspectorEditor
    {
        [SerializeField]
        private XRApplication m_application = default;

        [SerializeField]
        private Vector3Editor m_position = default;

        [SerializeField]
        private Vector3Editor m_rotation = default;

        [SerializeField]
        private Vector3Editor m_scale = default;

        [SerializeField]
        private Toggle m_globalLandmark = default;

        [SerializeField]
        private Toggle m_localLandmark = default;

        [SerializeField]
        private Toggle m_lock = default;

        [SerializeField]
        private Button m_openContextMenu = default;

        [SerializeField]
        private ColorTheme m_colorTheme = default;

        [SerializeField]
        private ComponentBehaviour m_componentBehaviour = default;

        [SerializeField]
        private ComponentBehaviour m_combinedBehaviour = default;

        /// <summary>
        /// Resolved in Start. OnActivation treats null as "Start has not run", skips subscribing,
        /// and leaves that to Start's loop.
        /// </summary>
        private IRTE m_editor = default;
        private Image m_currentIcon = default;
        /// <summary>
        /// The current selection, replaced on each OnActivation and shared by every handler below.
        /// </summary>
        private SceneEntity[] m_targets = default;

        private void Start()
        {
            m_editor = IOC.Resolve<IRTE>();
            // The lock toggle's own Image, whose sprite the two scale-lock methods swap.
            m_currentIcon = m_lock.GetComponent<Image>();

            // Only a toggle turning on acts; each handler also switches its own toggle on and
            // updates the pivot and the targets.
            m_globalLandmark.onValueChanged.AddListener((p_isOn) => { if (p_isOn) { SetRotationToGlobal(); } });
            m_localLandmark.onValueChanged.AddListener((p_isOn) => { if (p_isOn) { SetRotationToLocal(); } });

            // The scale editor's lock flag starts from the toggle's initial state and then follows
            // it through the listener.
            m_scale.IsLock = m_lock.isOn;
            m_lock.onValueChanged.AddListener((p_isOn) =>
            {
                if (p_isOn)
                {
                    SetScaleLockBehaviour();
                }
                else
                {
                    SetScaleUnLockBehaviour();
                }
                m_scale.IsLock = p_isOn;
            });

            _ = new ComponentOption(m_application, Feature.TRANSFORM, m_openContextMenu);

            // These run before a scale axis changes, so the lock can rescale the other axes in
            // proportion.
            m_scale.BeforeChangedXValue += OnBeforeChangedXValue;
            m_scale.BeforeChangedYValue += OnBeforeChangedYValue;
            m_scale.BeforeChangedZValue += OnBeforeChangedZValue;

            // Each target listens to every field change; OnActivation moves these subscriptions
            // when it replaces m_targets, so OnDestroy unsubscribes the current targets.
            foreach (SceneEntity l_entity in m_targets)
            {
                m_position.AfterChanged += l_entity.OnPositionUpdated;
                m_rotation.AfterChanged += l_entity.OnRotationUpdated;
                m_scale.AfterChanged += l_entity.OnScaleUpdated;
            }
        }

        private void OnDestroy()
        {
            m_globalLandmark.onValueChanged.RemoveAllListeners();
            m_localLandmark.onValueChanged.RemoveAllListeners();

            m_scale.BeforeChangedXValue -= OnBeforeChangedXValue;
            m_scale.BeforeChangedYValue -= OnBeforeChangedYValue;
            m_scale.BeforeChangedZValue -= OnBeforeChangedZValue;

            foreach (SceneEntity l_entity in m_targets)
            {
                m_position.AfterChanged -= l_entity.OnPositionUpdated;
                m_rotation.AfterChanged -= l_entity.OnRotationUpdated;
                m_scale.AfterChanged -= l_entity.OnScaleUpdated;
            }
        }

        /// <summary>
        /// The old targets are unsubscribed before m_targets is replaced; otherwise entities no
        /// longer selected would keep receiving edits.
        /// </summary>
        protected override void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index)
        {
            if (m_editor != null && m_targets != null)
            {
                foreach (SceneEntity l_entity in m_targets)
                {
                    m_position.AfterChanged -= l_entity.OnPositionUpdated;
                    m_rotation.AfterChanged -= l_entity.OnRotationUpdated;
                    m_scale.AfterChanged -= l_entity.OnScaleUpdated;
                }
            }

            // Reuses the input if it is already an array.
            m_targets = p_entities as SceneEntity[] ?? p_entities.ToArray();

            if (m_editor != null)
            {
                foreach (SceneEntity l_entity in m_targets)
                {
                    m_position.AfterChanged += l_entity.OnPositionUpdated;
                    m_rotation.AfterChanged += l_entity.OnRotationUpdated;
                    m_scale.AfterChanged += l_entity.OnScaleUpdated;
                }
            }

            if (m_targets.Length != 0)
            {
                // The editors are bound to the handlers as objects, and MemberInfo picks the
                // property each one edits. With an empty selection the editors keep their previous
                // binding.
                object[] l_transforms = m_targets.Select(p_entity => p_entity.TransformHandler).Cast<object>().ToArray();

                m_position.Init(l_transforms, MemberInfo((ITransformHandler p_transform) => p_transform.Position));
                m_rotation.Init(l_transforms, MemberInfo((ITransformHandler p_transform) => p_transform.Rotation));
                m_scale.Init(l_transforms, MemberInfo((ITransformHandler p_transform) => p_transform.Scale));
            }

            m_componentBehaviour.SetMode(true, Theme.Variant2);
        }

        /// <summary>
        /// True when every entity allows transforming; All also returns true for an empty array.
        /// </summary>
        private bool CheckCanTransform(Entity[] p_entities)
        {
            return p_entities.All(p_entity => p_entity.InspectorConfiguration.CanTransform);
        }

        /// <summary>
        /// Greys the combined behaviour if any target is combined, and the component behaviour
        /// otherwise. It then returns every target to local space.
        /// </summary>
        protected override void OnDeactivation()
        {
            if (m_targets.Any(p_entity => p_entity.IsCombined))
            {
                m_combinedBehaviour.SetMode(false, Theme.Grey2);
            }
            else
            {
                m_componentBehaviour.SetMode(false, Theme.Grey2);
            }

            // If the toggle was off, this raises its listener, which also sets the editor pivot to
            // Local.
            m_localLandmark.isOn = true;

            foreach (SceneEntity l_entity in m_targets)
            {
                l_entity.TransformHandler.IsGlobal = false;
            }
        }

        /// <summary>
        /// A restriction, or any target lacking CanTransform, greys the whole component. Otherwise
        /// the component is enabled, and each editor is greyed if at least one target lacks its
        /// move, rotate or scale permission.
        /// </summary>
        protected override void OnRestrictionChanged(bool p_isRestricted)
        {
            if (p_isRestricted)
            {
                m_componentBehaviour.SetMode(false, Theme.Grey2);
                return;
            }

            IEnumerable<Entity> l_entities = m_targets;
            if (!CheckCanTransform(l_entities.ToArray()))
            {
                m_componentBehaviour.SetMode(false, Theme.Grey2);
                return;
            }

            m_componentBehaviour.SetMode(true, Theme.Variant2);
            Color l_disabledColor = m_colorTheme.GetColor(Theme.Grey2);
            if (!m_targets.All(p_entity => p_entity.InspectorConfiguration.canMove))
            {
                m_position.SetState(false, l_disabledColor);
            }

            if (!m_targets.All(p_entity => p_entity.InspectorConfiguration.canRotate))
            {
                m_rotation.SetState(false, l_disabledColor);
            }

            if (!m_targets.All(p_entity => p_entity.InspectorConfiguration.canScale))
            {
                m_scale.SetState(false, l_disabledColor);
            }
        }

        private void SetRotationToGlobal()
        {
            m_globalLandmark.isOn = true;
            m_editor.Tools.PivotRotation = RuntimePivotRotation.Global;

            foreach (SceneEntity l_entity in m_targets)
            {
                l_entity.TransformHandler.IsGlobal = true;
            }
        }

        private void SetRotationToLocal()
        {
            m_localLandmark.isOn = true;
            m_editor.Tools.PivotRotation = RuntimePivotRotation.Local;

            foreach (SceneEntity l_entity in m_targets)
            {
                l_entity.TransformHandler.IsGlobal = false;
            }
        }

        /// <summary>
        /// Keeps the scale uniform: rate = new x / current x, and the whole vector is multiplied by
        /// it. Example: (2,4,6) with x typed as 3 gives rate 1.5 and (3,6,9). If 0/0 gives NaN, the
        /// rate is 0 and the result is the zero vector. If a nonzero value over 0 gives infinity,
        /// the result is (v,v,v), e.g. 5 gives (5,5,5).
        /// </summary>
        private void OnBeforeChangedXValue(float p_value)
        {
            if (m_lock.isOn == true)
            {
                Vector3 l_value = m_scale.GetValue(-1);

                float l_rate = p_value / l_value.x;
                if (float.IsNaN(l_rate))
                {
                    l_rate = 0.0f;
                }
                else if (float.IsInfinity(l_rate))
                {
                    l_rate = p_value;
                    l_value = Vector3.one;
                }

                Vector3 l_updateValue = l_value * l_rate;

                // Writes nothing when the proportional result equals the current value.
                if (l_updateValue != l_value)
                {
                    // Writes the new scale to each target by index, then calls SetValue once
                    // without an index.
                    for (int l_targetKey = 0; l_targetKey < m_targets.Length; ++l_targetKey)
                    {
                        m_scale.SetValue(l_updateValue, l_targetKey);
                    }

                    m_scale.SetValue(l_updateValue);
                }
            }
        }

        /// <summary>
        /// Same proportional rule as the X handler, keyed on the y component.
        /// </summary>
        private void OnBeforeChangedYValue(float p_value)
        {
            if (m_lock.isOn == true)
            {
                Vector3 l_value = m_scale.GetValue(-1);

                float l_rate = p_value / l_value.y;
                if (float.IsNaN(l_rate))
                {
                    l_rate = 0.0f;
                }
                else if (float.IsInfinity(l_rate))
                {
                    l_rate = p_value;
                    l_value = Vector3.one;
                }

                Vector3 l_updateValue = l_value * l_rate;

                if (l_updateValue != l_value)
                {
                    for (int l_targetKey = 0; l_targetKey < m_targets.Length; ++l_targetKey)
                    {
                        m_scale.SetValue(l_updateValue, l_targetKey);
                    }

                    m_scale.SetValue(l_updateValue);
                }
            }
        }

        /// <summary>
        /// Same proportional rule as the X handler, keyed on the z component.
        /// </summary>
        private void OnBeforeChangedZValue(float p_value)
        {
            if (m_lock.isOn == true)
            {
                Vector3 l_value = m_scale.GetValue(-1);

                float l_rate = p_value / l_value.z;
                if (float.IsNaN(l_rate))
                {
                    l_rate = 0.0f;
                }
                else if (float.IsInfinity(l_rate))
                {
                    l_rate = p_value;
                    l_value = Vector3.one;
                }

                Vector3 l_updateValue = l_value * l_rate;

                if (l_updateValue != l_value)
                {
                    for (int l_targetKey = 0; l_targetKey < m_targets.Length; ++l_targetKey)
                    {
                        m_scale.SetValue(l_updateValue, l_targetKey);
                    }

                    m_scale.SetValue(l_updateValue);
                }
            }
        }
        /// <summary>
        /// Both methods take sprites from the IconLibrary's "lock" inspector entry: the enabled
        /// sprite when locked, the disabled one when unlocked.
        /// </summary>
        private void SetScaleLockBehaviour()
        {
            m_currentIcon.sprite = m_application.IconLibrary.FetchInspector("lock").enabled;
        }

        private void SetScaleUnLockBehaviour()
        {
            m_currentIcon.sprite = m_application.IconLibrary.FetchInspector("lock").disabled;
        }
    }
}
