/*
 * Gives a GameObject a network identity so its components' methods and fields can be shared with
 * other clients through the injected client. On injection it scans every component on the
 * GameObject for methods tagged XdeRPC and fields tagged XdeSyncVar, names a topic for each from
 * the identifier, and binds them once the server session is up, either at once or from the
 * session-connection event. CallRPC overloads run a method locally and/or publish it to the shared
 * topic or to one client's suffixed topic. Sync variables are published only by the client whose
 * config id equals clientId.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using RalmeTor.Core;
using Zenject;

namespace XdeNetwork
{
    // attribute used to flag methods used for remote procedure calls
    [AttributeUsage(AttributeTargets.Method)]
    public class XdeRPC : System.Attribute
    {
        public XdeRPC() { }
    }

    /// <summary>
    /// Binding record for one XdeRPC method: the method and the component it runs on, its shared
    /// topic, and the bind results for that topic (task) and for the per-client topic (taskLocal),
    /// whose Ids UnbindCallBacksAsync reads.
    /// </summary>
    public class XdeRPCInfo
    {
        public MethodInfo info;
        public Component component;
        public string topic;
        public System.Threading.Tasks.Task<almedor.wamp.Id> task;
        public System.Threading.Tasks.Task<almedor.wamp.Id> taskLocal;
    }
    [AddComponentMenu("XDE/Network/Xde Identity")]
    [DisallowMultipleComponent]
    public class XdeIdentity : MonoBehaviour, IXdePermissionFilter
    {
        public class RPCCall
        {
            public string rpcname;
            public object[] args;
        }

        private delegate System.Threading.Tasks.Task<almedor.wamp.Id> rpcBinder(string topic, System.Delegate cb);

        /// <summary>
        /// Keyed by method name across all components of the GameObject, so two RPCs sharing a name
        /// make AddRPC throw.
        /// </summary>
        private Dictionary<string, XdeRPCInfo> myRPCs = new Dictionary<string, XdeRPCInfo>();
        /// <summary>
        /// Keyed by field name, with the same uniqueness rule enforced in AddSyncVar.
        /// </summary>
        private Dictionary<string, XdeSyncVarInterface> mySVars = new Dictionary<string, XdeSyncVarInterface>();
        [Tooltip("The clientId defines which client has the authority on synchronized variables. When adding the XdeIdentity next to specific components, the clientId also defines which client will send data to the physics engine (for example, a desired frame for a XdeCartesianPDCoupling, or a XdeTransform device) ; if no clientId is defined, all clients will send data.")]
        [UnityEngine.Serialization.FormerlySerializedAs("sync_master")]
        public string clientId = "primary";
        private List<RPCCall> buffered_calls = new List<RPCCall>();

        public Dictionary<string, XdeSyncVarInterface> SyncVars {
            get {
                return mySVars;
            }
        }
        private object[] sync_value = new object[1];

        [Inject]
        XsmClient m_client;

        /// <summary>
        /// activated records a successful ActivateIdentity; cbBounds records whether topics are
        /// currently bound, and it also gates every send and the LateUpdate publishing.
        /// </summary>
        bool activated = false;
        bool cbBounds = false;

        /// <summary>
        /// Topics follow PREFIX.identifier.memberName, e.g. identifier 42 and method SetSyncPrimary
        /// give XDERPC.42.SetSyncPrimary, and a field speed gives XDESYNCVAR.42.speed. This must
        /// run before binding and after any identifier change.
        /// </summary>
        private void NameTopics() {
            const string TOPIC_RPC = "XDERPC."; // Remote Procedure Calls
            const string TOPIC_SYNC = "XDESYNCVAR."; // shared objects
            foreach (XdeSyncVarInterface info in mySVars.Values) {
                info.varTopic = TOPIC_SYNC + identifier.ToString() + "." + info.info.Name;
            }
            foreach (XdeRPCInfo info in myRPCs.Values) {
                info.topic = TOPIC_RPC + identifier.ToString() + "." + info.info.Name;
            }
        }

        /// <summary>
        /// Identifier baked into every topic; ResetId sets it to the instance ID in edit mode and
        /// ChangeNetworkId replaces it, so objects given the same identifier on different clients
        /// get the same topics.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private int identifier;
        
        public int networkID {get {return identifier;}}

        public bool Activated {
            get {
                return activated;
            }
        }

        /// <summary>
        /// Zenject calls this after filling injected fields, so m_client and m_config are set. The
        /// order matters: members are scanned, the connection handler is hooked if the server is
        /// down, topics are named, and only then can ActivateIdentity bind, which it does at once
        /// only if the server is already up.
        /// </summary>
        [Inject]
        void Init() {
            LookForRPC();
            LookForSyncVar();

            // When the session comes up later, OnConnectedToSession binds the callbacks but does
            // not set activated.
            if (!m_client.serverOK)
                m_client.OnSessionConnection += OnConnectedToSession;

            NameTopics();

            // If the server is already connected, this binds once the scans have run and topics
            // are named.
            ActivateIdentity();
        }

        [Inject]
        ClientConfig m_config;

        /// <summary>
        /// BindCallBacks returns early if already bound, so a repeated connection event does not
        /// bind twice.
        /// </summary>
        System.Threading.Tasks.Task OnConnectedToSession(ulong id) {
            BindCallBacks();
            return System.Threading.Tasks.Task.FromResult(0);
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, which gives a new
        /// component its instance ID as identifier.
        /// </summary>
        void Reset () {
            ResetId();
        }

        void Awake() {
            // IXdePermissionUser components 
            var myPermUserComponents = GetComponents<IXdePermissionUser>();
            foreach (var permUser in myPermUserComponents)
                permUser.UpdatePermission();
        }


        // in case the structure gets "cloned":
        public async void ChangeNetworkId(int id)
        {
            // Topics are renamed only when the id actually differs. When bound, the old topics are
            // unbound before the new ones are bound; as async void, this returns to its caller at
            // the first await, before rebinding completes.
            bool name_change = (id != identifier);
            identifier = id;
            if (name_change) 
                NameTopics();

            if (cbBounds && name_change)
            {
                await UnbindCallBacksAsync();
                BindCallBacks();
           }
        }
        public void ActivateIdentity()
        {
            // Binds only when not yet activated and the server is reachable; otherwise nothing
            // happens and activated stays false.
            if (!activated && m_client.serverOK)
            {
                // bind callbacks to the structure
                BindCallBacks();
                activated = true;
            }
        }

        public async void DeactivateIdentity() {
            await DeactivateIdentityAsync();
        }

        public async System.Threading.Tasks.Task DeactivateIdentityAsync()
        {
            // activated is cleared before awaiting the unbind, so a second call made meanwhile
            // returns at once.
            if (!activated)
                return;

            activated = false;

            // unbind callbacks from the structure
            if (cbBounds)
                await UnbindCallBacksAsync();
        }

        // return value lets the user know if the identifier was actually reset 
        public bool ResetId()
        {
            // Acts only in edit mode, so the serialized identifier stays fixed while playing;
            // returns true only when the value changed.
            if (!Application.isPlaying && identifier != GetInstanceID()) {
                identifier = GetInstanceID();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Uses the instance ID as network id and activates; returns that id so it can be handed to
        /// ActivateRemoteIdentity elsewhere, or returns 0 when the GameObject has no XdeIdentity.
        /// </summary>
        public static int ActivateLocalIdentity(GameObject go)
        {
            XdeIdentity xid = go.GetComponent<XdeIdentity>();
            if (xid == null)
                return 0;
            int UId = xid.GetInstanceID();
            xid.ChangeNetworkId(UId);
            xid.ActivateIdentity();
            return UId;
        }
        public static void ActivateRemoteIdentity(GameObject go, int id) {
            XdeIdentity identity = go.GetComponent<XdeIdentity>();
            if (identity == null)
                return;
            identity.ChangeNetworkId(id);
            identity.ActivateIdentity();
        }

        /// <summary>
        /// Assigns instance IDs to every XdeIdentity in the hierarchy, in GetComponentsInChildren
        /// order, without activating them. ActivateRemoteIdentities pairs a list with identities by
        /// that same order, so the two hierarchies must match.
        /// </summary>
        public static XSMList<int> ActivateLocalIdentities(GameObject go)
        {
            XSMList<int> UIDList = new XSMList<int>();
            XdeIdentity[] xidArr = go.GetComponentsInChildren<XdeIdentity>();
            for (int i = 0; i < xidArr.Length; i++)
            {
                int UId = xidArr[i].GetInstanceID();
                xidArr[i].ChangeNetworkId(UId);
                UIDList.Add(UId);
            }
            return UIDList;
        }

        public static void ActivateRemoteIdentities(GameObject go,
                                                               XSMList<int> UIDList)
        {
            XdeIdentity[] xidArr = go.GetComponentsInChildren<XdeIdentity>();
            // A count mismatch logs an error and leaves all ids unchanged.
            if (xidArr.Length != UIDList.Count)
            {
                Debug.LogError("trying to activate uneven number of identities");
                return;
            }
            for (int i = 0; i < xidArr.Length; i++)
            {
                xidArr[i].ChangeNetworkId(UIDList[i]);
            }
        }

        // this one can be called several times without breaking anything.
        public void BindCallBacks()
        {
            // The cbBounds guard makes repeat calls no-ops until UnbindCallBacksAsync clears it.
            if (cbBounds)
                return;
            cbBounds = true;

            xsm2.XsmClient client = m_client.xsmClient;
            foreach (XdeSyncVarInterface info in mySVars.Values) {
                info.Bind(client);
            }

            // Each RPC is bound twice: on the shared topic and on topic + '.' + this client's id,
            // e.g. XDERPC.42.SetSyncPrimary.primary, which is the topic Client-mode sends
            // addressed to this client use.
            string localSuffix = '.' + m_config.desc.id;

            foreach (XdeRPCInfo info in myRPCs.Values) {
                string topic = info.topic;
                // Zero-parameter methods are bound through an Action delegate built on the
                // component; the others pass the MethodInfo and its target.
                if (info.info.GetParameters().Length == 0) {
                    // hack : unity doesn't seem to be able to convert the MethodInfo into an Action delegate
                    info.task = client.bind_rpc(topic, info.info.CreateDelegate(typeof(Action), info.component) as Action);
                    info.taskLocal = client.bind_rpc(topic + localSuffix, info.info.CreateDelegate(typeof(Action), info.component) as Action);
                } else {
                    info.task = client.bind_rpc(topic, info.info, info.component);
                    info.taskLocal = client.bind_rpc(topic + localSuffix, info.info, info.component);
                }
            }
        }

        public async System.Threading.Tasks.Task UnbindCallBacksAsync() {
            // If the server is not OK, this returns with cbBounds still true, so nothing is
            // unbound.
            if (!cbBounds || !m_client.serverOK)
                return;
            cbBounds = false;

            foreach (XdeSyncVarInterface info in mySVars.Values) {
                await info.UnbindAsync(m_client.xsmClient);
            }

            foreach (XdeRPCInfo info in myRPCs.Values) {
                // The bind task's Result supplies the Id to unbind; unset tasks are skipped.
                if (info.task != null)
                    await m_client.xsmClient.unbind_rpc(info.task.Result);
                if (info.taskLocal != null)
                    await m_client.xsmClient.unbind_rpc(info.taskLocal.Result);
            }
        }


        // seek custom callbacks in this component
        void LookForRPC()
        {
            // Clearing first lets a rescan rebuild the table without duplicate-name errors left
            // over from a previous scan.
            myRPCs.Clear();

            Component[] all_comps = GetComponents<Component>();
            foreach (var c in all_comps)
            {
                if (c == null)
                    continue;

                // Only instance methods are scanned, public or not; static methods are never
                // registered.
                MethodInfo[] minfo_array = c.GetType().GetMethods(
                    BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.Instance);

                foreach (var minfo in minfo_array)
                {
                    object[] attributes = minfo.GetCustomAttributes(true);
                    foreach (object o in attributes)
                    {
                        // One XdeRPC attribute is enough; the break keeps a method from being
                        // registered twice.
                        if (o is XdeRPC)
                        {
                            AddRPC(minfo, c);
                            break;
                        }
                    }

                }
            }
        }

        void AddRPC(MethodInfo info, Component c)
        {
            // Invalid signatures are logged and skipped, but a duplicate valid name throws and
            // stops the scan.
            if (CheckMethodValidity(info))
            {
                if (myRPCs.ContainsKey(info.Name))
                    throw new InvalidOperationException("two RPC can't have the same name in the same gameobject");
                XdeRPCInfo rsInfo = new XdeRPCInfo();
                rsInfo.info = info;
                rsInfo.component = c;
                myRPCs[info.Name] = rsInfo;
            }
            else
                Debug.LogWarning("RPC <" + info.Name + "> format is not supported");
        }

        /// <summary>
        /// A type counts as valid when the msgpack serialization registry knows it; RPC parameters
        /// and sync variable field types both use this test.
        /// </summary>
        static bool CheckParameterValidity(Type ptype) {
            return almedor.serialization.msgpack.Registry.IsRegistered(ptype);
        }

        static bool CheckMethodValidity(MethodInfo info)
        {
            // The check compares the return type's name, so both Task and Task<T> returns are
            // rejected.
            if (info.ReturnType.ToString().StartsWith("System.Threading.Tasks.Task"))
                return false; // return type must be void

            if (info.GetParameters().Length == 0)
                return true; // 0-parameter form is supported

            // parameters types must be supported
            foreach (var param in info.GetParameters()) {
                // One parameter type missing from the registry rejects the whole method.
                if (!CheckParameterValidity(param.ParameterType))
                    return false;
            }

            // all good to go
            return true;
        }

        void LookForSyncVar()
        {
            mySVars.Clear();

            Component[] all_comps = GetComponents<Component>();

            foreach (var c in all_comps)
            {
                if (c == null)
                    continue;
                
                System.Reflection.FieldInfo[] finfo_array = c.GetType().GetFields(
                    BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.Instance);

                foreach (var finfo in finfo_array)
                {
                    object[] attributes = finfo.GetCustomAttributes(true);
                    for (int i = 0; i < attributes.Length; i++)
                    {
                        if (attributes[i] is XdeSyncVar)
                        {
                            XdeSyncVar sv = attributes[i] as XdeSyncVar;
                            // Passes the attribute's hook name on to the interface built in
                            // AddSyncVar.
                            AddSyncVar(finfo, c, sv.m_hook);
                            break;
                        }
                    }

                }
            }
        }

        void AddSyncVar(FieldInfo info, Component c, string hook) {
            if (CheckParameterValidity(info.FieldType))
            {
                if (mySVars.ContainsKey(info.Name))
                    throw new InvalidOperationException("two synchronized variables can't have the same name in the same gameobject");
                XdeSyncVarInterface svInfo = XdeSyncVarInterface.CreateVarInterface(info, c, hook);

                mySVars[info.Name] = svInfo;
            }
            else
                Debug.LogWarning("Sync Var <" + info.Name + "> type is not supported");
        }


        [Obsolete("Call RPC with a direct link to a callback, the buffered arg is no longer used")]
        public void CallRPC(string methodName, XdeRPCMode mode, bool buffered, params object[] parameters)
        {
            // RPC signal fired locally :
            if (myRPCs.ContainsKey(methodName))
            {
                // The buffered flag is ignored, and the send always uses the shared topic whatever
                // the mode.
                if (mode == XdeRPCMode.All)
                {
                    DirectInvocation(myRPCs[methodName], parameters);
                }
            SendRPC(myRPCs[methodName], null, parameters);
        }
        else
            Debug.LogError("RPC called with unregistered method name : " + methodName);
        }

        [Obsolete("Call RPC with a direct link to a callback, the buffered arg is no longer used")]
        public void CallRPCOnClient(string methodName, string clientName, params object[] parameters)
        {
            // RPC signal fired locally :
            if (myRPCs.ContainsKey(methodName))
            {
                // Sends only to clientName's suffixed topic, with no local invocation.
                SendRPC(myRPCs[methodName], clientName, parameters);
            }
            else
                Debug.LogError("RPC called with unregistered method name : " + methodName);
        }


        /// <summary>
        /// In Client mode the call is sent to the destination client; otherwise to the shared topic.
        /// </summary>
        public void CallRPC(string methodName, XdeRPCMode mode, string destination,
                            params object[] parameters)
        {
            // RPC signal fired locally :
            if (myRPCs.ContainsKey(methodName))
            {
                // In All mode the method also runs locally first; the destination is used only in
                // Client mode, and other modes publish to the shared topic.
                if (mode == XdeRPCMode.All)
                {
                    DirectInvocation(myRPCs[methodName], parameters);
                }
            SendRPC(myRPCs[methodName], mode == XdeRPCMode.Client ? destination : null, parameters);
        }
    }
        public void CallRPC(Action callback, XdeRPCMode mode, string destination = null)
        {
            // The RPC is looked up by the delegate's method name only, so a delegate whose method
            // is not a registered RPC of this GameObject does nothing, with no error logged.
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke();
                }

                // Sends happen only while bound, and a Client-mode call with a null or empty
                // destination sends nothing. Example: topic XDERPC.42.SetSyncPrimary with
                // destination primary goes to XDERPC.42.SetSyncPrimary.primary.
                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The one- to six-argument overloads follow the same steps, passing the typed arguments
        /// through to send_rpc.
        /// </summary>
        public void CallRPC<A0>(Action<A0> callback, XdeRPCMode mode, string destination, A0 arg0)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0);
                        }
                    }
                }
            }
        }
        public void CallRPC<A0, A1>(Action<A0, A1> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0, arg1);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0, arg1);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0, arg1);
                        }
                    }
                }
            }
        }
        public void CallRPC<A0, A1, A2>(Action<A0, A1, A2> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1, A2 arg2)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0, arg1, arg2);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0, arg1, arg2);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0, arg1, arg2);
                        }
                    }
                }
            }
        }
        public void CallRPC<A0, A1, A2, A3>(Action<A0, A1, A2, A3> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0, arg1, arg2, arg3);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0, arg1, arg2, arg3);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0, arg1, arg2, arg3);
                        }
                    }
                }
            }
        }
        public void CallRPC<A0, A1, A2, A3, A4>(Action<A0, A1, A2, A3, A4> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0, arg1, arg2, arg3, arg4);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0, arg1, arg2, arg3, arg4);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0, arg1, arg2, arg3, arg4);
                        }
                    }
                }
            }
        }
        public void CallRPC<A0, A1, A2, A3, A4, A5>(Action<A0, A1, A2, A3, A4, A5> callback, XdeRPCMode mode, string destination, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5)
        {
            var methodName = callback.Method.Name;
            if (myRPCs.ContainsKey(methodName)) {
                if (mode == XdeRPCMode.All) {
                    callback.Invoke(arg0, arg1, arg2, arg3, arg4, arg5);
                }

                if (cbBounds) {
                    if (mode != XdeRPCMode.Client)
                    {
                        m_client.xsmClient.send_rpc(myRPCs[methodName].topic, false, arg0, arg1, arg2, arg3, arg4, arg5);
                    }
                    else
                    {
                        if (destination != null && destination.Length > 0)
                        {
                            m_client.xsmClient.send_rpc(myRPCs[methodName].topic + "." + destination, false, arg0, arg1, arg2, arg3, arg4, arg5);
                        }
                    }
                }
            }
        }
        
        public void TakeAuthority()
        {
            // Runs SetSyncPrimary here and publishes it on the shared topic with this client's id.
            // Identities receiving it set clientId to that id, and this client's LateUpdate then
            // starts publishing sync variables.
            CallRPC(SetSyncPrimary, XdeRPCMode.All, null, m_config.desc.id);
        }

        [XdeRPC]
        public void SetSyncPrimary(string s)
        {
          clientId = s;
        }

        private void DirectInvocation(XdeRPCInfo info, object[] parameters)
        {
            // Reflection invoke: parameter count and types must match the method, or Invoke
            // throws.
            info.info.Invoke(info.component, parameters);
        }

        private void SendRPC(XdeRPCInfo info, string destination, object[] parameters)
        {
            if (cbBounds)
            {
                // A null or empty destination publishes to the shared topic; anything else goes to
                // the suffixed per-client topic.
                if (destination == null || destination.Length == 0)
                {
                    m_client.xsmClient.send_rpc(info.topic, false, parameters);
                }
                else
                {
                    m_client.xsmClient.send_rpc(info.topic + "." + destination, false, parameters);
                }
            }
        }
	public void FlushSyncVars()
	{
	    // Only the authority client publishes; every variable is read and sent whether or not it
	    // changed.
	    if (m_config.desc.id != clientId)
            {
	        return;
            }
            foreach (XdeSyncVarInterface info in mySVars.Values)
            {
                // ReadValue refreshes the variable from its field before publishing.
                info.ReadValue();
                SendSyncVar(info);
            }
        }

	public void UpdateVar(string varname, object value)
	{
            // Unknown names are ignored. The value is set and published without the authority
            // check used by FlushSyncVars and LateUpdate.
            if (!mySVars.ContainsKey(varname))
            {
                return;
            }
            XdeSyncVarInterface info = mySVars[varname];
            info.SetValue(value);
            SendSyncVar(info);
 	}

        void LateUpdate()
        {
            // Each frame, the authority client publishes only the variables whose value changed,
            // and only while bound; other clients never send from here.
            if (m_config == null || m_config.desc.id != clientId || !cbBounds)
            {
                return;
            }

            foreach (XdeSyncVarInterface info in mySVars.Values) {
                if (info.CheckChanged()) {
                    info.ReadValue();
                    SendSyncVar(info);
                }
            }            
        }

        void SendSyncVar(XdeSyncVarInterface info) {
            info.Publish(m_client.xsmClient);
        }

        public bool HasPermission()
        {

            // An empty or null clientId grants every client permission, and a missing config
            // denies it; otherwise only the client whose id equals clientId has it.
            if (string.IsNullOrEmpty(clientId))
            {
                return true;
            }

            if (m_config == null || m_config.desc == null)
            {
                return false;
            }
            return clientId == m_config.desc.id;
        }
    }

}
