// Stand-in for Battlehub's runtime editor, Battlehub.RTEditor.RTEDeps: the services an editor scene provides,
// overridden by the shell. Its members return the shell's own IWindowManager and IContextMenu, so this file is
// compiled with the GARTATRO assembly (build/GARTATRO/GARTATRO.csproj), not with the Battlehub stand-in.
using Battlehub.RTCommon;
using Battlehub.RTHandles;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace Battlehub.RTEditor
{
    public abstract class RTEDeps : MonoBehaviour
    {
        protected virtual IResourcePreviewUtility ResourcePreview => null;
        protected virtual IRTEAppearance RTEAppearance => null;
        protected virtual IRuntimeHandlesComponent RuntimeHandlesComponent => null;
        protected virtual IRuntimeEditor RTE => null;
        protected virtual IWindowManager WindowManager => null;
        protected virtual IRuntimeConsole RuntimeConsole => null;
        protected virtual IGameObjectCmd GameObjectCmd => null;
        protected virtual IEditCmd EditCmd => null;
        protected virtual IContextMenu ContextMenu => null;

        protected void Awake() { AwakeOverride(); }
        protected void OnDestroy() { OnDestroyOverride(); }
        protected virtual void AwakeOverride() { }
        protected virtual void OnDestroyOverride() { }
    }
}
