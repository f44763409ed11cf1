/*
 * Builds child GameObjects with behaviours from a super component that a resolve splits into sub
 * components, and runs editor operations against a local server. Each public entry point resolves
 * components through a SuperComponentResolve and polls its tasks while pumping the XSM client. It
 * then ends the resolve client side, and on the server side unless asked not to. Generation splits
 * each sub entity path into a node tree, creates or finds the matching child transforms and
 * behaviours, records them in subBehaviours by sub component index, then configures them and
 * places rigid bodies from joint offsets. Optional static pre and post commands bracket the
 * server-side paths and can cancel or fail them.
 */
using UnityEngine;
using Zenject;
using xde.client;
using xde.client.core;
using xde_types;
using xde.unity.math;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    // A superclass of behaviours that may generate sub components of behaviours from a super component
    // such as shapes generating primitives
    public abstract class XdeSuperBehaviour : XdeBehaviour
    {
        // Allows to specify commands to execute when RunInLocalServer is called in editor
        public delegate bool OnRunInLocalServer();
        /// <summary>
        /// Single static slot shared by every instance and subclass; the event accessors below
        /// store at most one handler here instead of combining them.
        /// </summary>
        private static OnRunInLocalServer runInlocalServerPreCommandPimpl;
        private static OnRunInLocalServer runInlocalServerPostCommandPimpl;
        /// <summary>
        /// Adding a handler replaces any earlier one with a warning rather than chaining, so only
        /// the last subscriber runs. Removing always leaves the slot empty: either the subtraction
        /// clears it or the following line does, even when the removed handler was not the stored
        /// one.
        /// </summary>
        public static event OnRunInLocalServer runInLocalServerPreCommand
        {
            add
            {
                if (runInlocalServerPreCommandPimpl != null) Debug.LogWarning("The given pre command will replace the old one");
                runInlocalServerPreCommandPimpl = value;
            }
            remove
            {
                runInlocalServerPreCommandPimpl -= value;
                if (runInlocalServerPreCommandPimpl == null) return;
                runInlocalServerPreCommandPimpl = null;
            }
        }
        /// <summary>
        /// Same single-slot rules as the pre command: add replaces with a warning, and remove
        /// always empties the slot.
        /// </summary>
        public static event OnRunInLocalServer runInLocalServerPostCommand
        {
            add
            {
                if (runInlocalServerPostCommandPimpl != null) Debug.LogWarning("The given post command will replace the old one");
                runInlocalServerPostCommandPimpl = value;
            }
            remove
            {
                runInlocalServerPostCommandPimpl -= value;
                if (runInlocalServerPostCommandPimpl == null) return;
                runInlocalServerPostCommandPimpl = null;
            }
        }

        /// <summary>
        /// Supplies the super component that generation resolves and later splits into sub
        /// components and sub entity paths.
        /// </summary>
        public abstract IUnitySuperComponent GetSuperComponentForResolve();
        /// <summary>
        /// May return null, which callers treat as no dependencies; RunInLocalServerAsync also
        /// catches a NullReferenceException thrown here and reports failure.
        /// </summary>
        public abstract IXdeEditorBehaviour[] GetDependenciesForResolve();

        /// <summary>
        /// Resolves this behaviour and its dependencies on the server and runs the optional
        /// operation while the resolve is live. It then always ends the resolve server side and
        /// client side. Returns false when dependency lookup throws, when a pre or post command
        /// reports false, or when the operation faults.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> RunInLocalServerAsync(System.Func<System.Threading.Tasks.Task> operation = null,
            System.Action<string,float> progressAction = null)
        {
            SuperComponentResolve SCR = new SuperComponentResolve();
            SCR.progressAction = progressAction;
            // Null when the concrete subclass does not implement IXdeEditorBehaviour; only the
            // dependencies are resolved then.
            IXdeEditorBehaviour XdeEditorRef = this as IXdeEditorBehaviour;
            IXdeEditorBehaviour[] references = null;
            try
            {
                references = GetDependenciesForResolve();
            } catch(System.NullReferenceException e)
            {
                Debug.LogError(e);
                return false;
            }
            System.Collections.Generic.List<IUnityEditorComponent> component_list = new System.Collections.Generic.List<IUnityEditorComponent>();
            if (XdeEditorRef != null)
            {
                component_list.Add(XdeEditorRef.GetComponentForResolve());
            }
            if (references != null)
            {
                for (int i = 0; i < references.Length; ++i)
                {
                    component_list.Add(references[i].GetComponentForResolve());
                }
            }
            // The pre command runs after the component list is built but before any server call,
            // so returning false from it cancels with nothing to clean up.
            IUnityEditorComponent[] componentsArray = component_list.ToArray();
            // Run pre command
            if (runInlocalServerPreCommandPimpl != null && !runInlocalServerPreCommandPimpl())
            {
                Debug.LogError("RunInlocalServer pre command failed. Computation cancelled");
                return false;
            }
            // No super component is passed, and the scene is looked up with FindObjectOfType. The
            // client may be null when the scene manager was not injected.
            System.Threading.Tasks.Task<bool> resolve = SCR.ResolveComponents(null, componentsArray, false, FindObjectOfType<XdeScene>(), m_sceneManager?.Client);
            // The task is polled rather than awaited: each pass calls the XSM client's Update
            // directly and yields, so pending client traffic is processed on this loop while the
            // resolve runs.
            while (!resolve.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                SCR.Client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            bool success = true;
            if (resolve.Result)
            {
                if (operation != null)
                {
                    // The operation starts only after a successful resolve, so it runs while the
                    // resolved components are still loaded server side.
                    System.Threading.Tasks.Task op = operation();
                    while (!op.IsCompleted && !op.IsFaulted)
                    {
                        // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                        SCR.Client.XsmClient.Update();
                        await System.Threading.Tasks.Task.Yield();
                    }
                    // A faulted operation logs each inner exception message and clears success,
                    // but the cleanup steps below still run.
                    if (op.IsFaulted)
                    {
                        if (op.Exception != null)
                        {
                            Debug.LogError("Operation failed");
                            foreach (System.Exception e in op.Exception.InnerExceptions)
                            {
                                Debug.LogError(" " + e.Message);
                            }
                        }
                        success = false;
                    }
                    // Just wait a bit, "1 second max" to hope the integration is completed
                    System.DateTime start = System.DateTime.Now;
                    // Pumps for at most 1000 ms while the client reports it is not connected; if
                    // it is already connected the loop exits at once. Example: if the connection
                    // is reported after 300 ms, the wait ends then.
                    while (!SCR.Client.XsmClient.ConnectedToServer &&
                        (System.DateTime.Now - start).TotalMilliseconds < 1000)
                    {
                        // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                        SCR.Client.XsmClient.Update();
                        await System.Threading.Tasks.Task.Yield();
                    }
                }
            }
            else
            {
                // Errors are fetched only if the client is still connected; see
                // LogServerErrorAsync.
                await LogServerErrorAsync(SCR.Client);
            }
            // The server-side end runs whether or not the resolve or operation succeeded. The
            // client-side end follows with the same component array.
            System.Threading.Tasks.Task<bool> end = SCR.EndResolveComponentsServerSide();
            while (!end.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                SCR.Client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            if (!end.Result)
            {
                await LogServerErrorAsync(SCR.Client);
            }
            SCR.EndResolveComponentsClientSide(componentsArray);
            // Run post command
            if (runInlocalServerPostCommandPimpl != null && !runInlocalServerPostCommandPimpl())
            {
                // A failing post command returns false regardless of success, after all cleanup
                // has already run.
                Debug.LogError("RunInlocalServer post command failed.");
                return false;
            }
            return success;
        }

        /// <summary>
        /// Fire-and-forget wrapper: callers cannot await it or see its result, and an exception
        /// from the async version is not returned to them. Use GenerateSubComponentsAsync when
        /// completion matters.
        /// </summary>
        public async void GenerateSubComponents(bool fullCreation, bool cleanServerAfterCreation = true)
        {
            await GenerateSubComponentsAsync(fullCreation, cleanServerAfterCreation);
        }

        /// <summary>
        /// Passed to LoadSurfaceMesh for each Collider sub component that ConfigureBehavioursAsync
        /// configures.
        /// </summary>
        [HideInInspector]
        public int meshRes = 42;

        /// <summary>
        /// One segment of a sub entity path. During a generation pass, nodes form a tree through
        /// parent and are keyed by segment name.
        /// </summary>
        public class SubEntityNode
        {
            public string name;
            /// <summary>
            /// The whole entity path of the entry that created this node, so intermediate nodes
            /// carry a longer path than their own segment.
            /// </summary>
            public string fullName;
            public System.Collections.Generic.List<IClientComponent> components;
            /// <summary>
            /// Parallel to components: each id is that component's index in the super component's
            /// sub component list and in subBehaviours.
            /// </summary>
            public System.Collections.Generic.List<int> components_ids;
            public SubEntityNode parent;
            /// <summary>
            /// Set once the node has a transform, so the recursive instantiate and update passes
            /// handle each node once, even when it is reached through its children.
            /// </summary>
            public bool created;
            public Transform transform;
        }
        /// <summary>
        /// Maps a client sub component to its generated behaviour; done marks entries that
        /// ConfigureBehavioursAsync has already configured.
        /// </summary>
        public class SubReference
        {
            public XdeBehaviour behaviour;
            public bool done = false;
        }
        /// <summary>
        /// Placement of one rigid body from a joint: rel_position is relative to the parent body,
        /// and absolute_position is the composed pose written to the transform.
        /// </summary>
        public class BodyRelation
        {
            public XdeRigidBody body;
            public XdeRigidBody parent;
            public bool updated;
            public xde.unity.math.Displacementd rel_position;
            public xde.unity.math.Displacementd absolute_position;
        }
        /// <summary>
        /// Builds the relation for a joint's child body and stores it keyed by that body; a later
        /// joint with the same child replaces it. A body missing from the map, or whose behaviour
        /// is not an XdeRigidBody, leaves its field null. A relation without a child body is
        /// dropped.
        /// </summary>
        private static void CreateRelation(xde.client.core.Joint cjoint,System.Collections.Generic.Dictionary<IClientComponent, SubReference> map, 
            System.Collections.Generic.Dictionary<XdeRigidBody, BodyRelation> relationMap)
        {
            BodyRelation relation = new BodyRelation();
            if (cjoint.child_body != null && map.ContainsKey(cjoint.child_body))
            {
                relation.body = map[cjoint.child_body].behaviour as XdeRigidBody;
            }
            if (cjoint.parent_body != null && map.ContainsKey(cjoint.parent_body))
            {
                relation.parent = map[cjoint.parent_body].behaviour as XdeRigidBody;
            }
            relation.rel_position = cjoint.p_position;
            relation.updated = false;
            if (relation.body != null)
            {
                relationMap[relation.body] = relation;
            }
        }

        /// <summary>
        /// Computes a body's pose by composing up the parent chain and writes it to the body's
        /// transform. The updated flag memoizes each relation and is set before recursing, so a
        /// cycle stops instead of recursing forever. Example: A has no parent and rel Ra; B has
        /// parent A and rel Rb. Updating B first sets A to Ra, then B to Ra*Rb.
        /// </summary>
        private static void UpdateRelation(BodyRelation relation, System.Collections.Generic.Dictionary<XdeRigidBody, BodyRelation> relationMap)
        {
            if (relation.updated) return;
            relation.updated = true;
            if (relation.parent == null)
            {
                xde.unity.math.Displacementd d1 = relation.rel_position;
                relation.absolute_position = d1;
            }
            else
            if(relationMap.ContainsKey(relation.parent))
            {
                BodyRelation parentRelation = relationMap[relation.parent];
                UpdateRelation(parentRelation, relationMap);
                relation.absolute_position = parentRelation.absolute_position*relation.rel_position;
            }
            // Runs on every path, including a parent without its own relation, where
            // absolute_position keeps whatever value it already held.
            relation.absolute_position.ToTransformWorld(relation.body.transform);
        }

        /// <summary>
        /// Full generation: optionally deletes children, resolves the super component with its
        /// dependencies, and builds or updates the child hierarchy. It then configures behaviours
        /// and lets each dependency configure itself against the generated ones. Returns the
        /// resolve result unless the post command fails; a resolve failure is logged.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GenerateSubComponentsAsync(bool fullCreation, bool cleanServerAfterGeneration)
        {
            // Deletion
            if (fullCreation)
            {
                // Deletion happens before the resolve, so a cancelled pre command or failed
                // resolve still leaves this object without children.
                DeleteSubComponents();
            }
            SuperComponentResolve SCR = new SuperComponentResolve();
            IUnitySuperComponent super = GetSuperComponentForResolve();
            IXdeEditorBehaviour[] super_references = GetDependenciesForResolve();
            // A null dependency array gives an empty component array, so the loops below and the
            // client-side end all work on zero entries.
            IUnityEditorComponent[] ref_components = new IUnityEditorComponent[super_references != null ? super_references.Length : 0];
            for (int i = 0; i < ref_components.Length; ++i)
            {
                ref_components[i] = super_references[i].GetComponentForResolve();
            }
            // Run pre command
            if (runInlocalServerPreCommandPimpl != null && !runInlocalServerPreCommandPimpl())
            {
                Debug.LogError("RunInlocalServer pre command failed. Computation cancelled");
                return false;
            }

            // Unlike RunInLocalServerAsync, the super component is passed and no scene. The flag
            // is false here and true in GenerateClientSubComponentsAsync.
            System.Threading.Tasks.Task<bool> resolve = SCR.ResolveComponents(super,ref_components, false, null, m_sceneManager?.Client);
            while (!resolve.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                SCR.Client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            if (resolve.Result)
            {
                System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap = 
                    new System.Collections.Generic.Dictionary<IClientComponent, SubReference>();
                // False only when updating existing children fails; configuration is then skipped,
                // but cleanup still runs.
                if (InstanciateComponents(super, refMap, fullCreation))
                {
                    System.Threading.Tasks.Task configure = ConfigureBehavioursAsync(refMap,SCR);
                    while (!configure.IsCompleted)
                    {
                        // Not using ExecuteQueuedActions here (because just want to avoid potential obsolete connection in the queue)
                        SCR.Client.XsmClient.Update();
                        await System.Threading.Tasks.Task.Yield();
                    }
                    // Runs after the generated behaviours are configured, so each dependency's
                    // component can reach them through refMap.
                    for(int i=0;i<ref_components.Length;++i)
                    {
                        ref_components[i].ConfigureBehaviour(ref_components[i].GetBehaviour(), super_references[i].GetClientComponentForResolve(), refMap);
                    }
                }
            }
            else
            {
                await LogServerErrorAsync(SCR.Client);
            }
            if (SCR != null)
            {
                // When false, the resolved data stays on the server and
                // GenerateSubComponentsCleanupAsync can end it later; the client-side end still
                // runs.
                if (cleanServerAfterGeneration)
                {
                    System.Threading.Tasks.Task<bool> end = SCR.EndResolveComponentsServerSide();
                    while (!end.IsCompleted)
                    {
                        // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                        SCR.Client.XsmClient.Update();
                        await System.Threading.Tasks.Task.Yield();
                    }
                    if (!end.Result)
                    {
                        await LogServerErrorAsync(SCR.Client);
                    }
                }
                SCR.EndResolveComponentsClientSide(ref_components);
            }
            // Run post command
            if (runInlocalServerPostCommandPimpl != null && !runInlocalServerPostCommandPimpl())
            {
                Debug.LogError("RunInlocalServer post command failed.");
                return false;
            }
            return resolve.Result;
        }
        /// <summary>
        /// Ends a server-side resolve left by a generation run with cleanServerAfterGeneration
        /// false. It opens its own connection first and passes null as the component array to the
        /// client-side end; the server result is not checked.
        /// </summary>
        public async System.Threading.Tasks.Task GenerateSubComponentsCleanupAsync()
        {
            SuperComponentResolve SCR = new SuperComponentResolve();
            await SCR.InitializeServerConnection(m_sceneManager?.Client);
            System.Threading.Tasks.Task end = SCR.EndResolveComponentsServerSide();
            while (!end.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                SCR.Client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            SCR.EndResolveComponentsClientSide(null);
        }
        /// <summary>
        /// Fire-and-forget wrapper with the same limits as GenerateSubComponents.
        /// </summary>
        public async void GenerateClientSubComponents(bool fullCreation)
        {
            await GenerateClientSubComponentsAsync(fullCreation);
        }
        /// <summary>
        /// Same generation flow as GenerateSubComponentsAsync with the resolve flag set to true. It
        /// has no pre or post commands, no server-side end and no error logging; a failed resolve
        /// goes straight to the client-side end.
        /// </summary>
        public async System.Threading.Tasks.Task GenerateClientSubComponentsAsync(bool fullCreation)
        {
            // Deletion
            if (fullCreation)
            {
                DeleteSubComponents();
            }

            SuperComponentResolve SCR = new SuperComponentResolve();
            IUnitySuperComponent super = GetSuperComponentForResolve();
            IXdeEditorBehaviour[] super_references = GetDependenciesForResolve();
            IUnityEditorComponent[] ref_components = new IUnityEditorComponent[super_references != null ? super_references.Length : 0];
            for (int i = 0; i < ref_components.Length; ++i)
            {
                ref_components[i] = super_references[i].GetComponentForResolve();
            }

            System.Threading.Tasks.Task<bool> resolve = SCR.ResolveComponents(super, ref_components, true, null,m_sceneManager?.Client);
            while (!resolve.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                SCR.Client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            if (resolve.Result)
            {
                System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap =
                    new System.Collections.Generic.Dictionary<IClientComponent, SubReference>();
                if (InstanciateComponents(super, refMap, fullCreation))
                {
                    System.Threading.Tasks.Task configure = ConfigureBehavioursAsync(refMap, SCR);
                    while (!configure.IsCompleted)
                    {
                        // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                        SCR.Client.XsmClient.Update();
                        await System.Threading.Tasks.Task.Yield();
                    }
                    for (int i = 0; i < ref_components.Length; ++i)
                    {
                        ref_components[i].ConfigureBehaviour(ref_components[i].GetBehaviour(), super_references[i].GetClientComponentForResolve(), refMap);
                    }
                }
            }
            SCR.EndResolveComponentsClientSide(ref_components);
        }

        /// <summary>
        /// Removes every child GameObject of this transform, generated or not. In play mode, the
        /// scene manager first unregisters each sub behaviour's component.
        /// </summary>
        public void DeleteSubComponents()
        {
            if(Application.isPlaying && subBehaviours != null)
            {
                foreach(XdeBehaviour b in subBehaviours)
                {
                    m_sceneManager.UnRegisterComponent(b.UnityComponent);
                }
            }
            // Children are collected first because destroying them while iterating transform would
            // change the collection being enumerated.
            System.Collections.Generic.List<GameObject> children = new System.Collections.Generic.List<GameObject>();
            foreach (Transform child in transform)
            {
                children.Add(child.gameObject);
            }
            foreach (GameObject child in children)
            {
                // DestroyImmediate lets deletion take effect in edit mode as well as in play mode.
                DestroyImmediate(child);
            }
        }


        /// <summary>
        /// Filled by Zenject; when it was not injected, the resolve calls above receive a null
        /// client.
        /// </summary>
        [Inject]
        private XsmSceneManager m_sceneManager;
        /// <summary>
        /// Used in play mode to inject generated root objects.
        /// </summary>
        [Inject]
        private Zenject.DiContainer m_container;

        /// <summary>
        /// Indexed by position in the super component's sub component list. Each generation
        /// rebuilds it at that list's size and fills it as nodes are created or found.
        /// </summary>
        [HideInInspector]
        public XdeBehaviour[] subBehaviours;

        /// <summary>
        /// Turns the flat sub component list into a node tree, then either creates the child
        /// objects (fullCreation) or binds to existing ones. Only the update path catches
        /// exceptions and returns false; a missing behaviour mapping during creation propagates to
        /// the caller.
        /// </summary>
        private bool InstanciateComponents(IUnitySuperComponent super,
            System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap,bool fullCreation)
        {
            System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes = new System.Collections.Generic.Dictionary<string, SubEntityNode>();

            System.Collections.Generic.List<IClientComponent> sub = super.GetSubComponents();
            // Paired with the sub components by index; the loop reads one path per component, so
            // this list needs at least as many entries.
            System.Collections.Generic.List<string> subEntities = super.GetSubEntities();
            subBehaviours = new XdeBehaviour[sub.Count];
            for(int i=0;i<sub.Count;++i)
            {
                IClientComponent comp = sub[i];
                string path = subEntities[i];
                InsertEntity(path, comp, subNodes,i,fullCreation);
            }

            if (fullCreation)
            {
                InstantiateSubNodes(subNodes, refMap);
                // Generated objects are built with new GameObject, so in play mode each root is
                // injected to fill [Inject] members on the behaviours of it and its descendants.
                if (Application.isPlaying)
                {
                    foreach (SubEntityNode node in subNodes.Values)
                    {
                        if (node.parent == null)
                        {
                            m_container.InjectGameObject(node.transform.gameObject);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    UpdateSubNodes(subNodes, refMap);
                } catch(System.Exception e)
                {
                    Debug.LogError("Aborting update : " + e.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Splits on '/' only, without removing empty segments.
        /// </summary>
        private string[] entityPath(string entity)
        {
            return entity.Split('/');
        }
        /// <summary>
        /// Walks the path segments, reusing existing nodes until the first missing segment and
        /// creating new nodes from there on, then attaches the component to the last node. Example:
        /// after "arm/hand" creates arm and hand, "arm/hand/finger" reuses both and creates only
        /// finger, with parent hand and fullName "arm/hand/finger".
        /// </summary>
        private void InsertEntity(string entity, IClientComponent component, System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes,int subid,bool fullCreation)
        {
            string[] entityPath = this.entityPath(entity);

            bool updatable = false;
            for (int i = 0; i < entityPath.Length; ++i)
            {
                string name = entityPath[i];
                {
                    SubEntityNode subNode = null;
                    // Nodes are keyed by segment name alone, so once creation has started, a
                    // deeper segment with an existing name replaces that dictionary entry.
                    if (!updatable && subNodes.ContainsKey(name))
                    {
                        subNode = subNodes[name];
                    }
                    else
                    {
                        updatable = true;
                    }

                    if(updatable)
                    {
                        subNode = new SubEntityNode();
                        subNode.name = name;
                        subNode.fullName = entity;
                        if (i > 0)
                        {
                            // The previous segment's entry was reused or created on the previous
                            // pass, so this lookup finds it.
                            subNode.parent = subNodes[entityPath[i - 1]];
                        }
                        subNodes[name] = subNode;
                    }
                    // Only the last segment receives the component; several components with the
                    // same path share one node and one GameObject.
                    if (i == entityPath.Length - 1)
                    {
                        if (subNode.components == null)
                        {
                            subNode.components = new System.Collections.Generic.List<IClientComponent>();
                            subNode.components_ids = new System.Collections.Generic.List<int>();
                        }
                        subNode.components.Add(component);
                        subNode.components_ids.Add(subid);
                    }
                }
            }
        }

        private void InstantiateSubNodes(System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes,
            System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap)
        {
            foreach (SubEntityNode node in subNodes.Values)
            {
                InstantiateSubNode(node, subNodes,refMap);
            }
        }

        /// <summary>
        /// Creates the node's parent first, then a GameObject parented under the parent node, or
        /// under this transform for roots. It then adds or reuses one behaviour per client
        /// component.
        /// </summary>
        private void InstantiateSubNode(SubEntityNode node, System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes,
            System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap)
        {
            if (node.created) return;
            if (node.parent != null)
            {
                if(!node.parent.created) InstantiateSubNode(node.parent, subNodes,refMap);
            }
            GameObject newObject = new GameObject(node.name);
            node.transform = newObject.transform;
            node.created = true;
            if (node.parent != null)
            {
                newObject.transform.parent = node.parent.transform;
            }
            else
            {
                newObject.transform.parent = transform;
            }
            if (node.components != null)
            {
                for (int i=0; i<node.components.Count;++i)
                {
                    System.Type cc_comp_type = node.components[i].GetType();
                    // A client component type with no registered behaviour aborts the whole
                    // creation with an exception, leaving objects created so far in place.
                    if (!UCBehaviourMap.CC2BMap.ContainsKey(cc_comp_type))
                    {
                        throw new System.Exception("client component hasn't got a registered behaviour association to "+cc_comp_type.Name);
                    }
                    System.Type behaviour = UCBehaviourMap.CC2BMap[cc_comp_type];
                    // An existing behaviour of the mapped type is reused, so components on one
                    // node that map to the same behaviour type share it.
                    XdeBehaviour bcomp = newObject.GetComponent(behaviour) as XdeBehaviour;
                    if (bcomp == null)
                    {
                        // Needed by design by Unity otherwise
                        if (typeof(XdeJoint).IsAssignableFrom(behaviour) && newObject.GetComponent<XdeRigidBody>() == null)
                        {
                            newObject.AddComponent<XdeRigidBody>();
                        }
                        // Needed to display the mesh
                        if (behaviour.Equals(typeof(XdeMeshCollider)) && newObject.GetComponent<MeshFilter>() == null)
                        {
                            newObject.AddComponent<MeshFilter>();
                        }
                        bcomp = newObject.AddComponent(behaviour) as XdeBehaviour;
                    }
                    bcomp.generated = true;
                    SubReference r = new SubReference();
                    r.behaviour = bcomp;
                    refMap[node.components[i]] = r;
                    int id = node.components_ids[i];
                    // Stored at the component's original index, so FillSubComponents can pair
                    // behaviours and client components by position.
                    subBehaviours[id]=bcomp;
                }
            }
        }

        private void UpdateSubNodes(System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes,
            System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap)
        {
            foreach (SubEntityNode node in subNodes.Values)
            {
                UpdateSubNode(node, subNodes, refMap);
            }
        }

        /// <summary>
        /// Update counterpart of InstantiateSubNode: finds the node's existing child by fullName
        /// below this transform and reuses its behaviours. A missing object or behaviour throws,
        /// which InstanciateComponents turns into a logged abort.
        /// </summary>
        private void UpdateSubNode(SubEntityNode node, System.Collections.Generic.Dictionary<string, SubEntityNode> subNodes,
            System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap)
        {
            if (node.created) return;
            if (node.parent != null)
            {
                if (!node.parent.created) UpdateSubNode(node.parent, subNodes, refMap);
            }
            node.created = true;

            // Transform.Find treats fullName as a '/'-separated path below this transform.
            Transform tr = transform.Find(node.fullName);

            if (tr == null)
            {
                throw new System.Exception("Expected element not found");
            }
            node.transform = tr;
            GameObject myObject = tr.gameObject;

            if (node.components != null)
            {
                for (int i=0; i<node.components.Count;++i)
                {
                    System.Type cc_comp_type = node.components[i].GetType();
                    if (!UCBehaviourMap.CC2BMap.ContainsKey(cc_comp_type))
                    {
                        throw new System.Exception("client component hasn't got a registered behaviour association to "+cc_comp_type.Name);
                    }
                    System.Type behaviour = UCBehaviourMap.CC2BMap[cc_comp_type];
                    XdeBehaviour bcomp = myObject.GetComponent(behaviour) as XdeBehaviour;
                    if (bcomp == null)
                    {
                        throw new System.Exception("missing component for update");
                    }
                    bcomp.generated = true;
                    SubReference r = new SubReference();
                    r.behaviour = bcomp;
                    refMap[node.components[i]] = r;
                    int id = node.components_ids[i];
                    subBehaviours[id]=bcomp;
                }
            }
        }

        /// <summary>
        /// Configures each not-yet-done behaviour through a Unity component created by reflection
        /// from CC2UCMap, collects joint relations and loads collider meshes. It then places all
        /// related rigid bodies.
        /// </summary>
        private async System.Threading.Tasks.Task ConfigureBehavioursAsync(System.Collections.Generic.Dictionary<IClientComponent, SubReference> refMap,
            SuperComponentResolve SCR)
        {
            System.Collections.Generic.Dictionary<XdeRigidBody, BodyRelation> relations = new System.Collections.Generic.Dictionary<XdeRigidBody, BodyRelation>();
            foreach (System.Collections.Generic.KeyValuePair<IClientComponent, SubReference> val in refMap)
            {
                if (!val.Value.done)
                {
                    System.Type ccType = val.Key.GetType();
                    // Entries whose type has no CC2UCMap entry are skipped and stay not done.
                    if (UCBehaviourMap.CC2UCMap.ContainsKey(ccType))
                    {
                        IUnityComponent ucComponent = System.Activator.CreateInstance(UCBehaviourMap.CC2UCMap[ccType]) as IUnityComponent;
                        ucComponent.ConfigureBehaviour(val.Value.behaviour, val.Key, refMap);
                        // These are exact type comparisons, so subclasses of Joint or Collider do
                        // not take these branches.
                        if(ccType == typeof(xde.client.core.Joint))
                        {
                            CreateRelation(val.Key as xde.client.core.Joint, refMap, relations);
                        }
                        if(ccType == typeof(xde.client.core.Collider))
                        {
                            // Got to get rid of callback for mesh colliders because of surface interactions
                            System.Threading.Tasks.Task load = ((ucComponent as UCMeshCollider).LoadSurfaceMesh(val.Value.behaviour,
                                    val.Key as xde.client.core.Collider, meshRes));
                            // Each mesh load is waited on before the next entry, pumping the
                            // client as in the other loops.
                            while(!load.IsCompleted) 
                            { 
                                // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                                SCR.Client.XsmClient.Update();
                                await System.Threading.Tasks.Task.Yield();
                            }
                        }
                        val.Value.done = true;
                    }
                }
            }
            // Runs after all joints are recorded, so every parent relation exists before poses are
            // composed.
            foreach (System.Collections.Generic.KeyValuePair<XdeRigidBody, BodyRelation> val in relations)
            {
                UpdateRelation(val.Value, relations);
            }
        }

        
        /// <summary>
        /// Assigns client components to sub behaviours by index; every index in the list needs a
        /// non-null entry in subBehaviours.
        /// </summary>
        public void FillSubComponents(IUnitySuperComponent super)
        {
            System.Collections.Generic.List<IClientComponent> components = super.GetSubComponents();
            for (int i = 0; i < components.Count; ++i)
            {
                subBehaviours[i].UnityComponent.ICComponent = components[i];
            }
        }
        /// <summary>
        /// Editor variant that binds by index to each sub behaviour's resolve component. It skips
        /// null entries, and skips with a warning behaviours that do not implement
        /// IXdeEditorBehaviour. Returns at once when there are no sub behaviours.
        /// </summary>
        public void FillSubComponentsForResolve(IUnitySuperComponent super)
        {
            if (subBehaviours == null || subBehaviours.Length == 0) return;
            System.Collections.Generic.List<IClientComponent> components = super.GetSubComponents();
            for (int i = 0; i < components.Count; ++i)
            {
                if (subBehaviours[i] == null) continue;
                if (!(subBehaviours[i] is IXdeEditorBehaviour))
                {
                    Debug.LogWarning("Subcomponent type " + subBehaviours[i].GetType() + " is not handled for editor calls");
                    continue;
                }
                ((subBehaviours[i] as IXdeEditorBehaviour).GetComponentForResolve()).ICComponent = components[i];
            }
        }
        /// <summary>
        /// Fetches and logs the server's last errors. It does nothing when the client is
        /// disconnected, so a dropped connection adds no server detail to the log.
        /// </summary>
        private async System.Threading.Tasks.Task LogServerErrorAsync(XdeClient client)
        {
            if (!client.XsmClient.ConnectedToServer)
            {
                return;
            }
            // The task is polled with manual Update calls, like the other server calls in this
            // class.
            System.Threading.Tasks.Task<vector_string> errorTask = client.GET_LAST_ERRORSAsync(true);
            while (!errorTask.IsCompleted)
            {
                // Not using ExecuteQueuedActions here (because just want to avoid obsolete connection in the queue)
                client.XsmClient.Update();
                await System.Threading.Tasks.Task.Yield();
            }
            foreach (string error in errorTask.Result.data)
            {
                Debug.LogError(error);
            }
        }
    }
}
