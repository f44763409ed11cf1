using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using System.Linq;
using xde_types.core;
using Zenject;

namespace RalmeTor.Core
{
    /// <summary>
    /// Collision layers used to filter contacts and interferences between bodies<para/>
    /// <b>NOTE: Applies the given interaction with symetry (i.e. interaction(A,B) = interaction(B,A))</b>
    /// <para>Based on LayerMatrix class of xde repository.</para>
    /// </summary>
    [AddComponentMenu("")]
    [System.Obsolete("Layers are deprecated use groups and collision rules instead")]
    public class XdeLayers : XdeBehaviour, IXdeStateSaver, IXdeStateLoader
    {
        [HideInInspector]
        public List<string> layers = new List<string>();

        [HideInInspector]
        public LayerInterInfo[] matrix;

        [Inject]
        private UCLayerMatrix m_layermatrix = null;

        [Inject]
        private XsmSceneManager m_manager = null;

        private Dictionary<int, List<XdeBody>> bodyLayers = new Dictionary<int, List<XdeBody>>();

        [Tooltip("Log impact information in server console")]
        public bool logImpacts = false;
        [Tooltip("Minimal dissipated energy that will be considered as an impact (J)")]
        public double impactDectectionThreshold = 0.01;
        [Tooltip("Global activation of the monitoring of contact and interference data.")]
        public bool enableMonitoringAtStartup = true;
        [Tooltip("Contact points with gaps above that tolerance will not be published (but they will still be considered by the server)")]
        public float tolerance = 0.05f;
        private bool monitoringEnabled = true;

        public UCLayerMatrix LayerMatrix
        {
            get { return m_layermatrix; }
        }

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get { return m_layermatrix; }
        }

        /// <summary>
        /// Returns a list of all bodies associated with that layer
        /// </summary>
        public List<XdeBody> GetBodiesFromLayer(int i)
        {
            // An unknown layer yields a fresh empty list, so adding to it does not register the
            // body.
            if (bodyLayers.ContainsKey(i))
                return bodyLayers[i];
            else
                return new List<XdeBody>();
        }

        /// <summary>
        /// register XdeLayers to ClientComponent
        /// </summary>
        [Inject]
        private void Register()
        {
            // Disabled objects do not register with the client component. The startup monitoring
            // flag becomes the current value whether or not registration happens.
            if (EnabledInHierarchy(this))
                m_layermatrix.RegisterBehaviour(this);

            monitoringEnabled = enableMonitoringAtStartup;
        }

        /// <summary>
        /// Clear the references to every body in their layers
        /// </summary>
        public void ClearBodies()
        {
            bodyLayers.Clear();
        }

        /// <summary>
        /// Add body to layer list, in a in a dictionary (for interactions with bodies)
        /// </summary>
        /// <param name="body"></param>
        /// <param name="layer"></param>
        public void RegisterBody(XdeBody body, int layerId)
        {
            // A body is appended even if it is already listed; AddBodyToLayer checks refs first to
            // avoid duplicates.
            if (bodyLayers.ContainsKey(layerId))
                bodyLayers[layerId].Add(body);
            else
            {
                var bodies = new List<XdeBody>() { body };
                bodyLayers.Add(layerId, bodies);
            }
        }

        /// <summary>
        /// This resets to a single "Default" layer with a 1x1 matrix, keeping layers.Count² equal
        /// to matrix.Length.
        /// </summary>
        private void Reset()
        {
            layers = new List<string>() { "Default" };
            matrix = new LayerInterInfo[1];
        }

        /// <summary>
        /// Checks if the interaction matrix is properly initialized, 
        /// and reset it to default if not
        /// </summary>
        public void CheckState()
        {
            if (matrix == null || matrix.Length == 0)
                Reset();
        }

        /// <summary>
        /// Removes the specified body from the specified layer
        /// </summary>
        /// <param name="body">Body to remove</param>
        /// <param name="layer">Layer name from which the body should be removed</param>
        public async Task RemoveBodyFromLayer(XdeBody body, string layer)
        {
            await RemoveBodyFromLayer(body, FindLayer(layer));
        }

        /// <summary>
        /// Removes the specified body from the specified layer
        /// </summary>
        /// <param name="body">Body to remove</param>
        /// <param name="layerId">Layer index from which the body should be removed</param>
        public async Task RemoveBodyFromLayer(XdeBody body, int layerId)
        {
            if (layerId < 0)
            {
                Debug.LogError("AddBodyToLayer : layer doesn't exist");
                return;
            }

            // Only refs that belong to this matrix are considered, because a body can hold refs to
            // several matrices.
            for (int i = 0; i < body.layers.refs.Count; ++i)
            {
                var r = body.layers.refs[i];
                if (this == r.matrix && layerId == r.layer)
                {
                    body.layers.refs.RemoveAt(i);
                    // The local map must already hold this layer; a ref without a map entry throws
                    // here.
                    bodyLayers[layerId].Remove(body);

                    // While the simulation runs, physics is locked around the server calls so that
                    // the removal and the layer refresh apply together. Unlocking comes last.
                    if (m_manager != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await m_manager.LockPhysic(false);
                        await LayerMatrix.ClientComponent.call_removeRigidBodyAsync(body.BodyClientComponent.getId());
                        await LayerMatrix.ClientComponent.call_refreshLayersAsync();
                        await m_manager.UnlockPhysic();
                    }
                    return;
                }
            }
            Debug.LogError("RemoveBodyFromLayer : body " + body.name + "isn't in layer " + layerId);
        }

        /// <summary>
        /// Adds the specified body to the list of bodies
        /// </summary>
        /// <param name="body">Body to add</param>
        /// <param name="layer">The layer name in which the body should be placed</param>
        public async Task AddBodyToLayer(XdeBody body, string layer)
        {
            await AddBodyToLayer(body, FindLayer(layer));
        }

        /// <summary>
        /// Adds the specified body to the list of bodies
        /// </summary>
        /// <param name="body">Body to add</param>
        /// <param name="layerId">The layer index in which the body should be placed</param>
        public async Task AddBodyToLayer(XdeBody body, int layerId)
        {
            if (layerId < 0)
            {
                Debug.LogError("AddBodyToLayer : " + layerId + " doesn't exist");
                return;
            }

            // A body may appear only once per layer of this matrix, so duplicates are rejected
            // before anything changes.
            for (int i = 0; i < body.layers.refs.Count; ++i)
            {
                var r = body.layers.refs[i];
                if (this == r.matrix && layerId == r.layer)
                {
                    Debug.LogError("body <" + body.name + "> already in layer " + layerId);
                    return;
                }
            }

            var layerRef = new XdeLayerRef();
            layerRef.matrix = this;
            layerRef.layer = layerId;
            body.layers.refs.Add(layerRef);
            // The local body list and the body's own ref are updated before the server call, so
            // they hold even when the simulation is inactive.
            RegisterBody(body, layerId);

            if (m_manager != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_manager.LockPhysic(false);
                // Physics is locked so that the add and the refresh reach the server as one
                // change.
                await LayerMatrix.ClientComponent.call_addRigidBodyAsync(body.BodyClientComponent.getId(), layerId);
                await LayerMatrix.ClientComponent.call_refreshLayersAsync();
                await m_manager.UnlockPhysic();
            }
        }

        /// <summary>
        /// Changes the layer reference of a body, from one layer to another
        /// Does nothing if the body was not in layer_from
        /// If the body is already in layer_to, the body remains
        /// </summary>
        /// <param name="body">Body for which the layer should be changed</param>
        /// <param name="layer_from">Layer name from which the body's reference should be removed</param>
        /// <param name="layer_to">Layer name to which the body's reference should be added</param>
        public async Task ChangeBodyLayer(XdeBody body, string layer_from, string layer_to)
        {
            await ChangeBodyLayer(body, FindLayer(layer_from), FindLayer(layer_to));
        }

        /// <summary>
        /// Changes the layer reference of a body, from one layer to another
        /// Does nothing if the body was not in layer_from
        /// If the body is already in layer_to, the body remains
        /// </summary>
        /// <param name="body">Body for which the layer should be changed</param>
        /// <param name="layerIdFrom">Layer index from which the body's reference should be removed</param>
        /// <param name="layerIdTo">Layer index to which the body's reference should be added</param>
        public async Task ChangeBodyLayer(XdeBody body, int layerIdFrom, int layerIdTo)
        {
            // Both indexes must name existing layers; a name that FindLayer cannot resolve arrives
            // here as -1.
            if (layerIdTo < 0 || layerIdFrom < 0)
            {
                Debug.LogError("ChangeBodyLayer : layer doesn't exist");
                return;
            }

            for (int i = 0; i < body.layers.refs.Count; ++i)
            {
                var r = body.layers.refs[i];
                if (this == r.matrix && layerIdFrom == r.layer)
                {
                    // The body is moved in the local map first, then its ref is rewritten in
                    // place. The ref is copied back into the list because it may be a value type.
                    bodyLayers[layerIdFrom].Remove(body);
                    RegisterBody(body, layerIdTo);
                    r.layer = layerIdTo;
                    body.layers.refs[i] = r;

                    if (m_manager != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
                    {
                        await m_manager.LockPhysic(false);
                        // The server has no move call, so the body is removed and re-added under
                        // the new layer, then the layers are refreshed.
                        await LayerMatrix.ClientComponent.call_removeRigidBodyAsync(body.BodyClientComponent.getId());
                        await LayerMatrix.ClientComponent.call_addRigidBodyAsync(body.BodyClientComponent.getId(), layerIdTo);
                        await LayerMatrix.ClientComponent.call_refreshLayersAsync();
                        await m_manager.UnlockPhysic();
                    }
                    return;
                }
            }
            Debug.LogError("ChangeBodyLayer : body " + body.name + "isn't in layer " + layerIdFrom);
        }

        public async Task SetTolerance(float value)
        {
            tolerance = value;

            // The value is always kept locally. It is sent to the server only when a client
            // component exists.
            if (m_layermatrix != null && m_layermatrix.ClientComponent != null)
                await m_layermatrix.ClientComponent.call_set_toleranceAsync(value);
        }

        /// <summary>
        /// Gives the number of layers in the interaction manager
        /// </summary>
        public int NumLayers
        {
            get { return layers.Count; }
        }

        //
        // The indexing within the matrix follows the following formula:
        // The matrix is represented by a square array (we assume that the interaction array is symmetrical)
        // such that the number of rows is equal to the number of columns and the number of layers

        // The equation is :  I = row * numcol + column

        private int Index(int i, int j) { return i * NumLayers + j; }
        /// <summary>
        /// Row-major index into a square matrix of side M, used while resizing when NumLayers no
        /// longer matches the array. Example: M = 3, I = 1, J = 2 gives 5.
        /// </summary>
        private int Index(int I, int J, int M) { return I * M + J; }
        private LayerInterInfo Val(int I, int J)
        {
            return matrix[I * NumLayers + J];
        }
        private LayerInterInfo Val(int I, int J, int m)
        {
            return matrix[I * m + J];
        }

        private LayerInterInfo Val(int index)
        {
            return matrix[index];
        }

        /// <summary>
        /// Returns index of layer with given name
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public int FindLayer(string layerName)
        {
            for (int i = 0; i < layers.Count; ++i)
            {
                if (layerName == layers[i])
                    return i;
            }
            return -1;
        }
        public LayerInterInfo GetLayerInteraction(string layer1, string layer2)
        {
            int index1 = FindLayer(layer1);
            int index2 = FindLayer(layer2);
            if (index1 < 0 || index2 < 0)
                return new LayerInterInfo();

            return GetLayerInteraction(index1, index2);
        }

        /// <summary>
        /// Gets the given interaction between two layers, based on their indexes
        /// </summary>
        /// <param name="layer1"></param>
        /// <param name="layer2"></param>
        /// <returns></returns>
        public LayerInterInfo GetLayerInteraction(int index1, int index2)
        {
            // Indexes past the end of the matrix yield an interaction of None with monitoring off,
            // instead of throwing. A negative index still throws.
            if (Index(index1, index2) < matrix.Length)
                return matrix[Index(index1, index2)];
            else
                return new LayerInterInfo(LayerInteraction.None, false);
        }

        /// <summary>
        /// Change the collision mode between body from layer 1 and body from layer 2
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="mode"></param>
        public void SetLayerMode(int index1, int index2, LayerInteraction mode)
        {
            int index = Index(index1, index2);
            // The stored monitoring flag is kept so that only the mode changes. Out-of-range
            // indexes throw here, unlike SetLayerInteractionAsync.
            var monitoring = matrix[index].monitoring;
            SetLayerInteraction(index1, index2, mode, monitoring);
        }

        public void SetLayerMonitoring(int index1, int index2, bool monitoring)
        {
            int index = Index(index1, index2);
            // The stored mode is kept so that only the monitoring flag changes.
            var mode = matrix[index].interaction;
            SetLayerInteraction(index1, index2, mode, monitoring);
        }

        /// <summary>
        /// Sets the layer interaction between two layers based on their indexes
        /// Note that values apply for both layer1<->layer2 and layer2<->layer1
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="mode"></param>
        /// <param name="monitoring"></param>
        public async void SetLayerInteraction(int index1, int index2, LayerInteraction mode, bool monitoring)
        {
            await SetLayerInteractionAsync(index1, index2, mode, monitoring);
        }

        /// <summary>
        /// Sets the layer interaction between two layers based on their indexes
        /// Note that values apply for both layer1<->layer2 and layer2<->layer1
        /// </summary>
        /// <param name="index1"></param>
        /// <param name="index2"></param>
        /// <param name="mode"></param>
        /// <param name="monitoring"></param>
        public async Task SetLayerInteractionAsync(int index1, int index2, LayerInteraction mode, bool monitoring)
        {

            // Both (i, j) and (j, i) are written so the matrix stays symmetric. On the diagonal, i
            // == j and the same cell is written twice.
            int index = Index(index1, index2);

            if (index < matrix.Length)
                matrix[index] = new LayerInterInfo(mode, monitoring);

            int symetricalIndex = Index(index2, index1);

            if (symetricalIndex < matrix.Length)
                matrix[symetricalIndex] = new LayerInterInfo(mode, monitoring);

            // The server is told only while the simulation is active. Otherwise the matrix is
            // expected to reach it with the saved state.
            if (m_manager != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                await m_layermatrix.UpdateLayerInteraction(index1, index2);
            }

        }

        public bool MonitoringEnabled
        {
            // Before a client component exists, the startup setting is reported because no live
            // value has been applied yet.
            get
            {
                if (m_layermatrix != null && m_layermatrix.ClientComponent != null)
                    return monitoringEnabled;
                return enableMonitoringAtStartup;
            }
        }

        public void SetMonitoringEnabled(bool value)
        {
            // Without a client component, only the startup value is stored, to be applied when
            // monitoring is registered.
            if (m_layermatrix != null && m_layermatrix.ClientComponent != null)
            {
                m_layermatrix.EnableMonitoring(value);
                monitoringEnabled = value;
            }
            else
                enableMonitoringAtStartup = value;

        }

        /// <summary>
        /// Adds a layer. If another layer with the same name exists, nothing happens
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        public bool AddLayer(string layerName)
        {
            // Names must be unique, because FindLayer returns the first match.
            for (int i = 0; i < NumLayers; ++i)
            {
                if (layerName == layers[i])
                    return false;
            }

            // With no layers yet, a single cell is allocated for the first layer, giving a 1x1
            // matrix.
            if (NumLayers == 0)
                matrix = new LayerInterInfo[1];
            else
            {
                int newNum = NumLayers + 1;
                int prevNum = NumLayers;
                // The matrix grows from prevNum² to newNum² cells; each old cell (i, j) is copied
                // to the same row and column in the wider layout. The new layer's row and column
                // keep default LayerInterInfo values.
                var newMatrix = new LayerInterInfo[newNum * newNum];
                for (int i = 0; i < prevNum; ++i)
                    for (int j = 0; j < prevNum; ++j)
                        newMatrix[Index(i, j, newNum)] = Val(i, j, prevNum);
                matrix = newMatrix;
            }
            layers.Add(layerName);
            return true;
        }

        public bool CheckBodiesUsingLayer(int index)
        {
            var all_bodies = FindObjectsOfType<XdeBody>();
            foreach (var body in all_bodies)
            {
                var layers = body.layers;
                for (int i = 0; i < layers.refs.Count; ++i)
                {
                    if (layers.refs[i].matrix == this && layers.refs[i].layer == index)
                        return true;
                }
            }
            return false;
        }

        public bool RemoveLayer(int index)
        {
            if (index < 0 || index >= NumLayers)
                return false;

            // This branch is unreachable, because the range check above already returns false when
            // NumLayers is 0.
            if (NumLayers == 0)
                matrix = null;
            else
            {
                int newNum = NumLayers - 1;
                int prevNum = NumLayers;
                int removedIndex = index;
                // The matrix shrinks to (n-1)². Rows and columns after the removed index shift up
                // or left by one. Example: with 3 layers, removing 1 moves cell (2, 2) to (1, 1).
                var newMatrix = new LayerInterInfo[newNum * newNum];
                for (int i = 0; i < removedIndex; ++i)
                {
                    for (int j = 0; j < removedIndex; ++j)
                        newMatrix[Index(i, j, newNum)] = Val(i, j);
                    for (int j = removedIndex + 1; j < prevNum; ++j)
                        newMatrix[Index(i, j - 1, newNum)] = Val(i, j);
                }
                for (int i = removedIndex + 1; i < prevNum; ++i)
                {
                    for (int j = 0; j < removedIndex; ++j)
                        newMatrix[Index(i - 1, j, newNum)] = Val(i, j);
                    for (int j = removedIndex + 1; j < prevNum; ++j)
                        newMatrix[Index(i - 1, j - 1, newNum)] = Val(i, j);
                }
                matrix = newMatrix;
            }

            // The name is removed only after the copy, because Val(i, j) still indexes with the
            // old NumLayers.
            layers.RemoveAt(index);
            // Bodies that refer to later layers are shifted down one index so they keep pointing
            // at the same named layer.
            UpdateBodyIndexes(index);
            return true;
        }

        private void UpdateBodyIndexes(int removedIndex)
        {
            var allBodies = FindObjectsOfType<XdeBody>();
            foreach (var body in allBodies)
            {
                var layers = body.layers;
                for (int i = 0; i < layers.refs.Count; ++i)
                {
                    if (layers.refs[i].matrix == this)
                    {
                        // Only refs above the removed index move; refs to the removed layer itself
                        // are dropped below.
                        if (layers.refs[i].layer > removedIndex)
                        {
                            XdeLayerRef newRef = new XdeLayerRef();
                            newRef.matrix = this;
                            newRef.layer = layers.refs[i].layer - 1;
                            layers.refs[i] = newRef;
                        }
                        else if (layers.refs[i].layer == removedIndex)
                        {
                            // Removing an element shifts the list, so the index steps back to visit
                            // the ref that moved into this slot. At most
                            // one ref per body to this matrix and layer is expected, because
                            // AddBodyToLayer rejects duplicates.
                            layers.refs.RemoveAt(i);
                            --i;
                        }
                    }
                }
            }
        }

        public bool RemoveLayer(string layerName)
        {
            int index = FindLayer(layerName);
            return RemoveLayer(index);
        }

        public bool RenameLayer(int index, string newName)
        {
            if (index < 0 || index >= NumLayers)
                return false;

            // Renaming to any existing name fails, including the layer's current name, which keeps
            // names unique.
            int i = FindLayer(newName);
            if (i >= 0)
                return false;

            layers[index] = newName;
            return true;
        }
        public bool RenameLayer(string layerName, string newName)
        {
            var index = FindLayer(layerName);
            return RenameLayer(index, newName);
        }

        public bool ApplyState(object o, bool apply_velocity)
        {
            // no XDE state to apply
            // interaction are applied in server side and sent upon initial client connexion
            return true;

        }

        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            // no XDE state to apply
            // interaction are applied in server side and sent upon initial client connexion
            return 0;
        }

        public byte[] SaveState()
        {
            var interaction_list = xde_types.core.xde_layer_interaction_list.default_value();

            // matrix is symmetrical between client(unity) and server, so no need to transpose
            for (int i = 0; i < matrix.Length; i++)
            {
                var interaction = xde_types.core.xde_layer_interaction.default_value();

                LayerInterInfo val = matrix[i];

                interaction.mode = (collision_mode)val.interaction;
                interaction.monitoring = val.monitoring ? monitoring_mode.ACTIVE_MONITORING : monitoring_mode.NO_MONITORING;

                interaction_list.interactions.Add(interaction);
            }

            byte[] bytes = new byte[xde_types.core.xde_layer_interaction_list.size(ref interaction_list)];
            xde_types.core.xde_layer_interaction_list.serialize(bytes, interaction_list, 0);
            return bytes;
        }

        public int ApplySerializedUnityState(byte[] src, int offset, bool apply_velocity)
        {
            layer_interaction_list interution_list = xde_types.core.xde_layer_interaction_list.default_value();
            // Returns the offset reached after deserializing, so callers can continue reading from
            // src.
            int o = xde_types.core.xde_layer_interaction_list.deserialize(src, ref interution_list, offset);
            var count = interution_list.interactions.Count;
            // The matrix is sized by the number of received cells. The layers list is not resized
            // here, so the count is expected to equal NumLayers².
            matrix = new LayerInterInfo[count];
            //matrix symmetrical between client and server : no transpoe
            for (int i = 0; i < count; ++i)
            {
                var monitoring = (interution_list.interactions[i].monitoring == monitoring_mode.ACTIVE_MONITORING) ? true : false;
                matrix[i] = new LayerInterInfo((LayerInteraction)interution_list.interactions[i].mode, monitoring);
            }

            return o;
        }

    }
}
