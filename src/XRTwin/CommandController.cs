/*
 * Exposes named commands to the application and forwards each one to a router. The only entry is
 * "cancel", routed to a CancelRouter built with the tools controller and the application. The
 * router table exists only between OnEnable and OnDisable: it is built before registering and
 * cleared after unregistering, and Commands reads its keys.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin
{
    public class CommandController : MonoBehaviour, ICommandHandler
    {
        private const string CANCEL_CMD = "cancel";

        [SerializeField] private XRApplication m_application = default;

        #region commandRouter

        [SerializeField] private ToolsController m_toolsController = default;
        private Dictionary<string, ICommandRouter> m_commandRouters;

        #endregion commandRouter

        //--- ICommandHandler ---
        public string[] Commands
        {
            get { return m_commandRouters.Keys.ToArray(); }
        }

        private void InitRouters()
        {
            m_commandRouters = new Dictionary<string, ICommandRouter>();

            m_commandRouters.Add(CANCEL_CMD, new CancelRouter(m_toolsController, m_application));
        }

        private void ClearRouters()
        {
            m_commandRouters.Clear();
            // The table is null after clearing, so Commands and Execute must not be called while
            // the component is disabled.
            m_commandRouters = null;
        }

        private void OnEnable()
        {
            InitRouters();
            m_application.RegisterHandler(this);
        }

        private void OnDisable()
        {
            m_application.UnregisterHandler(this);
            ClearRouters();
        }
        //--- ICommandHandler interface ---
        public bool Validate(MenuItemValidationArgs p_args)
        {
            // Every command is reported as available.
            return true;
        }
        public void Execute(string p_cmd)
        {
            // Unknown command names are ignored.
            if(m_commandRouters.ContainsKey(p_cmd))
                m_commandRouters[p_cmd].Execute();
        }
    }

}
