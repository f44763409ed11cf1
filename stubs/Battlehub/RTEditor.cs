// Stand-in for Battlehub's runtime editor, namespace Battlehub.RTEditor: editor service interfaces, the
// appearance component, editor overrides, the animation editor (views, runtime animation and clip, properties)
// and the timeline control with its dopesheet data. State and events only, no drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using Battlehub.RTCommon;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public interface IResourcePreviewUtility { }
    public interface IRuntimeEditor : IRTE
    {
        /// <summary>Removes the objects from the scene.</summary>
        void Delete(GameObject[] go);
    }
    public interface IRuntimeConsole { }
    public interface IGameObjectCmd { }
    public interface IEditCmd { }
    public interface IRTEAppearance { }
    public class RTEAppearance : MonoBehaviour, IRTEAppearance { }

    /// <summary>Runs OnEditorExist once an editor (IRTE) is registered, OnEditorClosed when that editor goes.</summary>
    public abstract class EditorOverride : MonoBehaviour
    {
        RTEBase m_editor;
        protected virtual void Awake()
        {
            if (IOC.Resolve<IRTE>() == null) return;
            m_editor = IOC.Resolve<IRTE>() as RTEBase;
            if (m_editor != null) m_editor.Closed += OnEditorClosed;
            OnEditorExist();
        }
        protected virtual void OnEditorExist() { }
        protected virtual void OnEditorClosed() { }
        protected virtual void OnDestroy()
        {
            if (m_editor != null) m_editor.Closed -= OnEditorClosed;
        }
    }
}
