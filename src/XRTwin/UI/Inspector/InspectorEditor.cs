/*
 * Base for inspector editors that wraps the subclass activation hooks with an IsActivated flag.
 * The flag is set before OnActivation and cleared after OnDeactivation, so both hooks see it as
 * true. Restriction changes reach OnRestrictionChanged only while the editor is activated.
 * ApplyMode does nothing unless it is overridden.
 */
using System.Collections.Generic;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin.UI.Inspector
{
    public abstract class InspectorEditor : MonoBehaviour
    {
        protected bool IsActivated { get; set; }

        public int Index { get; set; }

        public void ActivateEditor(IEnumerable<SceneEntity> p_entities, int p_index = 0)
        {
            IsActivated = true;
            OnActivation(p_entities, p_index);
        }

        public void DeactivateEditor()
        {
            OnDeactivation();
            IsActivated = false;
        }

        public virtual void SetRestrictedMode(bool p_isRestricted)
        {
            if (IsActivated) OnRestrictionChanged(p_isRestricted);
        }

        public virtual void ApplyMode(XRApplicationMode p_mode) { }

        protected abstract void OnActivation(IEnumerable<SceneEntity> p_entities, int p_index = 0);
        protected abstract void OnDeactivation();
        protected virtual void OnRestrictionChanged(bool p_isRestricted) { }
    }
}
