using GARTATRO.RuntimeEditor;

namespace GARTATRO.XRSuite.Launcher
{
    /// <summary>The grid of the launcher: one item per project of its model.</summary>
    public class LauncherGridController : BaseGridViewController<LauncherItemData>
    {
        protected override void Awake()
        {
            base.Awake();
            Model = new BaseGridItemModel<LauncherItemData>();
        }
    }

    /// <summary>The detail panel of the selected launcher item.</summary>
    public class LauncherItemInfo : ItemInfoController<LauncherItemData>
    {
    }
}
