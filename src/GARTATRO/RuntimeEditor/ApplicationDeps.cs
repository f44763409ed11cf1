/*
 * Supplies the runtime editor's services to the RTEDeps base: the editor and window manager come
 * from components on this GameObject, the appearance and handles from a scene-wide search, and
 * each is looked up on first access and then cached. AwakeOverride registers these five services
 * with IOC and OnDestroyOverride removes them again; the other overridden services return null.
 */
using Battlehub.RTCommon;
using Battlehub.RTEditor;
using Battlehub.RTHandles;
using GARTATRO.RuntimeEditor;
using UnityEngine;

namespace GARTATRO.RuntimeEditor
{
    [RequireComponent(typeof(MainWindow))]
    public class ApplicationDeps : RTEDeps
	{
		private RTEBase m_rte;
		private MainWindow m_mainWindow;
		protected override IResourcePreviewUtility ResourcePreview => null;

		private IRTEAppearance m_appearance;

		/// <summary>
		/// Caches only a non-null result, so while no RTEAppearance exists, each access searches
		/// the scene again.
		/// </summary>
		protected override IRTEAppearance RTEAppearance
		{
			get
			{
				if (m_appearance == null)
				{
					m_appearance = FindObjectOfType<RTEAppearance>();
				}
				return m_appearance;
			}
		}

		private IRuntimeHandlesComponent m_handles;

		protected override IRuntimeHandlesComponent RuntimeHandlesComponent
		{
			get
			{
				if (m_handles == null)
				{
					m_handles = FindObjectOfType<RuntimeHandlesComponent>();
				}
				return m_handles;
			}
		}
		protected override IRuntimeEditor RTE => null;

		protected virtual IRTE BaseEditor
		{
			get
			{
				if (m_rte == null)
				{
					m_rte = gameObject.GetComponent<RTEBase>();
				}
				return m_rte;
			}
		}

		protected override IWindowManager WindowManager
		{
			get
			{
				if (m_mainWindow == null)
				{
					m_mainWindow = gameObject.GetComponent<MainWindow>();
				}
				return m_mainWindow;
			}
		}

		protected override IRuntimeConsole RuntimeConsole => null;

		protected override IGameObjectCmd GameObjectCmd => null;
		protected override IEditCmd EditCmd => null;
		/// <summary>
		/// Not cached: each access calls GetComponent again.
		/// </summary>
		protected override IContextMenu ContextMenu => GetComponent<IContextMenu>();

		protected override void AwakeOverride()
		{
			IOC.Register(BaseEditor);
			IOC.Register(WindowManager);
			IOC.Register(RTEAppearance);
			IOC.Register(RuntimeHandlesComponent);
			IOC.Register(ContextMenu);
		}

		protected override void OnDestroyOverride()
		{
			IOC.Unregister(RuntimeHandlesComponent);
			IOC.Unregister(RTEAppearance);
			IOC.Unregister(WindowManager);
			IOC.Unregister(BaseEditor);
			IOC.Unregister(ContextMenu);
		}
	}
}
