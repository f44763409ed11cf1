/*
 * Captures and restores a simulation snapshot made of a physics blob, fetched asynchronously from
 * the injected component, plus one serialized Unity state per scene behaviour that implements
 * IXdeStateSaver, all packed into one byte array. Snapshots are written to the file at savePath or
 * appended to static lists shared by every instance. Loading reads the bytes back from that file
 * or a memory index and checks for a three-entry outer header. It then applies a physical stage
 * through IXdeStateLoader before a Unity stage through IXdeStateSaver. Register must run before
 * saving, because it builds the list of Unity savers.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.IO;


using almedor;
using RalmeTor.Core.Component;
using xde_types;
using almedor.serialization.msgpack;

using Zenject;
using System.Collections.Concurrent;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using System.Threading.Tasks;


namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Tools/Xde State Saver")]
    public class XdeStateSaver : XdeBehaviour,IXdeStateLoader
    {
        /// <summary>
        /// Supplies the StateSaver that produces the physics blob; saving and loading the physics
        /// part depend on it.
        /// </summary>
        [Inject]
        private Component.UCStateSaver m_component;
        /// <summary>
        /// Gates every save: without a manager, or while the simulation is not ACTIVE, no physics
        /// blob is produced.
        /// </summary>
        [Inject]
        private XsmSceneManager m_manager;
        public override IUnityComponent UnityComponent { get { return m_component; } }
        public Component.UCStateSaver Component { get { return m_component; } }
        /// <summary>
        /// Filled by Register; its order fixes the order of ids and Unity blobs inside every
        /// snapshot.
        /// </summary>
        private List<XsmUniqueBehaviour> savers= new List<XsmUniqueBehaviour>();

        public enum SaveMode
        {
            Files,
            Memory
        }
        public string savePath = "";
        public SaveMode saveMode;
        public bool verbose;
       
        public bool applyVelocities= true;
        /// <summary>
        /// Static, so snapshots and names are shared by all instances; index i in stateSaves
        /// matches index i in stateNames.
        /// </summary>
        public static List<byte[]> stateSaves=new List<byte[]>();
        public static List<string> stateNames=new List<string>();
        /// <summary>
        /// Array copy of stateNames, rebuilt after each memory save.
        /// </summary>
        public static string[]  stateNamesArray;

        /// <summary>
        /// Runs at injection. Registration with the component happens only when enabled in the
        /// hierarchy, but savers are always collected. Behaviours created afterwards are not
        /// included.
        /// </summary>
        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
            XsmUniqueBehaviour[]ss = FindObjectsOfType<XsmUniqueBehaviour>();
            savers.Clear();
            foreach (XsmUniqueBehaviour s in ss)
            {
                if (s is IXdeStateSaver)
                {
                    savers.Add(s);
                }
            }
        }
        /// <summary>
        /// An empty savePath still passes here; file saving then returns early on the empty path.
        /// </summary>
        public bool IsSavePossible
        {
            get
            {
                return m_manager!=null && savePath != null && m_manager.SimulationState== SIMULATION_STATE.ACTIVE;
            }
        }

        /// <summary>
        /// Set when a snapshot is loaded, through the ApplyState(object) overload below.
        /// </summary>
        [Tooltip("let your resume a physical simulation later in time")]
        public double initialPhysicalTime = 0.0;

        /// <summary>
        /// Resets the shared static lists, so in-memory snapshots taken before any instance starts
        /// are discarded.
        /// </summary>
        void Start()
        {
            stateSaves = new List<byte[]>();
            stateNames = new List<string>();
            stateNamesArray = new string[0];
        }

	
        /// <summary>
        /// Fire-and-forget: the async save runs on, and the index of a memory save is not returned
        /// here.
        /// </summary>
        public void SaveState()
        {
            if (!IsSavePossible) return;
 
            // this one saves an whole state of the simulation into a new save and registers it (useful for jumping back 
            if (saveMode == SaveMode.Files)
            {
                SaveStateToFile(savePath);

            }
            else
            {
                 SaveStateToMemory();
            }
            

        }
        public async void SaveStateToMemory()
        {
            await SaveStateToMemoryAsync(); 
        }
        /// <summary>
        /// Returns the index of the new snapshot, or -1 when there is no manager or no physics
        /// blob. Without a name the count after adding is used, so the first save at index 0 is
        /// named "Save 1".
        /// </summary>
        public async Task<int> SaveStateToMemoryAsync(string saveName=null)
        {
            float t0 = Time.realtimeSinceStartup;

            if (m_manager==null)
            {
                return -1;
            }
            // Null whenever the simulation is not ACTIVE or the component is missing.
            byte[] serState = await GetSavedState();
            if (serState == null)
            {
                Debug.LogError("XdeStateSaver : Save couldn't be retrieved");
                return -1;

            }
            float t1 = Time.realtimeSinceStartup;
            List<int> ids;
            List<byte[]> states;
            // Taken after the physics await, so Unity states are captured slightly later than the
            // physics state.
            GetUnityState(out ids,out states);
            byte[] state = FormattingStateSimple(serState, ids,states);
            
            // Names and array are updated after the bytes, keeping the three collections the same
            // length.
            stateSaves.Add(state);
            stateNames.Add(string.IsNullOrEmpty(saveName) ? "Save " + stateSaves.Count : saveName);
            stateNamesArray = stateNames.ToArray();
            float t2 = Time.realtimeSinceStartup;
            if (verbose)
            {
                Debug.Log("save time 1 " + (t1 - t0));
                Debug.Log("save time 2 " + (t2 - t0));
            }
            return stateSaves.Count-1;

        }
        /// <summary>
        /// FileMode.Create replaces any existing file at path.
        /// </summary>
        public static void SaveStateToFile(string path, byte[] state)
        {
            // create a new file and store the save 
            var fs = File.Open(path, FileMode.Create);
            fs.Write(state, 0, state.Length);
            fs.Close();
            fs.Dispose();
        }
        public async void SaveStateToFile(string path )
        {
            float t0 = Time.realtimeSinceStartup;

            // An empty path silently writes nothing.
            if (path.Length==0)
            {
                return;
            }
            if (m_manager == null)
            {
                return;
            }
            byte[] serState = await GetSavedState();
            if (serState == null)
            {
                Debug.LogError("XdeStateSaver : Save couldn't be retrieved");
                return;

            }
            float t1 = Time.realtimeSinceStartup;
            List<int> ids;
            List<byte[]> states;
            GetUnityState(out ids, out states);
            byte[] state = FormattingStateSimple(serState, ids, states);
            float t2 = Time.realtimeSinceStartup;
            if (state != null)
            {
                SaveStateToFile(path, state);
            }
            float t3 = Time.realtimeSinceStartup;
            if (verbose)
            {
                Debug.Log("save time 1 " + (t1 - t0));
                Debug.Log("save time 2 " + (t2 - t0));
                Debug.Log("save time 3 " + (t3 - t0));
            }
        }
        /// <summary>
        /// An out-of-range index logs an error in LoadStateFromMemory and no file is written.
        /// </summary>
        public static void SaveStateFromMemoryTofile(int index, string path)
        {
           
            byte[] data = LoadStateFromMemory(index);
            if (data != null)
            {
                SaveStateToFile(path, data);
            }
        }
        /// <summary>
        /// For "saves/run.bin" with two snapshots this writes "saves/run_0.bin" and
        /// "saves/run_1.bin"; with no extension, "run" gives "run_0".
        /// </summary>
        public static void  SaveAllStatesFromMemoryToFiles(string path )
        {
            String ext=Path.GetExtension( path);
            string noext = path.Substring(0, path.Length-ext.Length);
            for (int i=0; i<stateSaves.Count;i++)
            {
                SaveStateFromMemoryTofile(i, noext + "_" + i + ext);
            }
        }
        /// <summary>
        /// Produces parallel lists: ids[i] names the behaviour whose state is states[i].
        /// </summary>
        private void GetUnityState(out List<int> ids, out List<byte[]> states)
        {
            ids = new List<int>(savers.Count);
            states = new List<byte[]>(savers.Count);
            foreach (XsmUniqueBehaviour us in savers)
            {
                ids.Add(us.Id);
                states.Add((us as IXdeStateSaver).SaveState());
            }
        }
        /// <summary>
        /// Layout: outer array header of 3, int length N1, N1 physics bytes, array header of 2n, n
        /// ids, then n Unity blobs. Readers halve the 2n count to recover n.
        /// </summary>
        private byte[] FormattingStateSimple(byte[] phyState, List<int> unityIds,List<byte[]> unityState)
        {
            int n = unityIds.Count;
            int lIDs = 0;
            int lsim = 0;
            foreach (var id in unityIds)
            {
                // Copied to a local because size takes its argument by ref.
                int ddd = id;
                lIDs += xde_int.size(ref ddd);
            }
            foreach (var ss in unityState)
            {
                lsim += ss.Length;
            }
            int offset = 0;

            int N1 = phyState.Length;
            // Exact size. For a 100-byte physics blob, ids 5 and 7, and blobs of 10 and 12 bytes:
            // headerSize3(3) + size(100) + 100 + headerSize3(4) + size(5) + size(7) + 22.
            byte[] serializedT = new byte[offset + xsm_headers.headerSize3(3) + (xde_int.size(ref N1)+N1) 
                + xsm_headers.headerSize3(2*n) + (lIDs + lsim)];
            offset = 0;

            //headers
            offset += xsm_headers.serializeArrayHeader(serializedT, 3, offset);
            offset += xde_int.serialize(serializedT, N1, offset);
            Array.Copy(phyState, 0, serializedT, offset, N1);
            offset += N1;
            offset += xsm_headers.serializeArrayHeader(serializedT, 2*n, offset);
            for (int i = 0; i < n; i++)
            {
                offset += xde_int.serialize(serializedT, unityIds[i], offset);
            }
            for (int i = 0; i < n; i++)
            {
                 byte[] dd = unityState[i] ;
                Array.Copy(dd, 0, serializedT, offset, dd.Length);
                offset += dd.Length;
            }
            return serializedT;

        }
        /// <summary>
        /// Returns a completed null task when the blob cannot be produced, so callers can await it
        /// in every case.
        /// </summary>
        public Task<byte[]> GetSavedState()
        {
 

            // Returns the joints and rigidbodies data of the scene 
            if (m_manager == null)
            {
                return Task.FromResult<byte[]>(null);
            }
            if (m_component != null && m_manager.SimulationState == SIMULATION_STATE.ACTIVE) 
            {
                return m_component.StateSaver.call_save_stateAsync();
                 
            }
               
            else
            {
                return Task.FromResult<byte[]>(null);
            }
        }
        public void LoadAndApplyState(int saveIndex = 0)
        {
            byte[] data = LoadStateData(saveIndex);
            if (data!=null)
                ApplyState(data, (bool)applyVelocities);
        }
        /// <summary>
        /// In Files mode saveIndex is ignored and savePath is read.
        /// </summary>
        public byte[] LoadStateData(int saveIndex = 0)
        {
            if (this.saveMode == SaveMode.Files)
            {
                return  (LoadStateFromFile(savePath));
            }
            else
            {
                return (LoadStateFromMemory(saveIndex));
            }
        }
        /// <summary>
        /// Lists the objects a snapshot would touch without applying anything. A rigid body also
        /// contributes its transform. Returns null as soon as any id is unknown.
        /// </summary>
        static public UnityEngine.Component[] GetChangedElementsInState(byte [] data)
        {
            List<UnityEngine.Component> changedItems = new List<UnityEngine.Component>();
            int offset = 0;
            int arraySize = 0;
            offset += xsm_headers.deserializeArrayHeader(data, offset, ref arraySize);

            int size = 0;
            // Length of the physics section, used to skip its per-object data, whose sizes are not
            // known here.
            offset += xde_int.deserialize(data, ref size, offset);

            int end = offset + size;
            // The physics blob starts with its own id header, read the same way as the Unity
            // section.
            offset += xsm_headers.deserializeArrayHeader(data, offset, ref arraySize);

            int n = arraySize / 2;

            int[] ids = new int[n];
            for (int i = 0; i < n; i++)
            {
                int id = 0;
                offset += xde_int.deserialize(data, ref id, offset);
                ids[i] = id;
            }
            for (int i = 0; i < n; i++)
            {
                int id = ids[i];
                XsmUniqueBehaviour o = XsmUIDManager.GetBehaviourFromId(id);
                if (o != null)
                {
                    changedItems.Add(o);
                    if (o is XdeRigidBody)
                    {
                        changedItems.Add((o as XdeRigidBody).transform);
                        
                    }
                }
                else
                {
                    Debug.LogError("looking for modified  saved state : object ID  <" + id + "> not found");
                    return null;
                }
            }
            // Jumps past the physics per-object data to the Unity section header.
            offset = end;
            offset += xsm_headers.deserializeArrayHeader(data, offset, ref arraySize);

             n = arraySize / 2;

             ids = new int[n];
            for (int i = 0; i < n; i++)
            {
                int id = 0;
                offset += xde_int.deserialize(data, ref id, offset);
                ids[i] = id;
            }
            for (int i = 0; i < n; i++)
            {
                int id = ids[i];
                XsmUniqueBehaviour o = XsmUIDManager.GetBehaviourFromId(id);
                if (o != null)
                {
                    changedItems.Add(o);
                    if (o is XdeRigidBody)
                    {
                        changedItems.Add((o as XdeRigidBody).transform);

                    }
                }
                else
                {
                    Debug.LogError("looking for modified  saved state : object ID  <" + id + "> not found");
                    return null;
                }
            }
            return changedItems.ToArray();
        }
        /// <summary>
        /// Returns the bytes consumed, or -1 on an unknown id. All ids are read first, then each
        /// object's apply call returns how many bytes it consumed, which chains the offset to the
        /// next object's data.
        /// </summary>
        private static int ApplyStateStage(byte[] data,int offset, bool velocities,bool physical)
        {
            int ini = offset;
            int arraySize = 0;
            offset += xsm_headers.deserializeArrayHeader(data, offset, ref arraySize);

            int n = arraySize / 2;

            int[] ids = new int[n];
            for (int i = 0; i < n; i++)
            {
                int id = 0;
                offset += xde_int.deserialize(data, ref id, offset);
                ids[i] = id;
            }
            for (int i = 0; i < n; i++)
            {
                int id = ids[i];
                XsmUniqueBehaviour o = XsmUIDManager.GetBehaviourFromId(id);
                if (o==null)
                {
                    Debug.LogError("Loading saved state : object ID <" + id + "> not found");
                    return -1;
                }
                // The physical stage uses the loader interface; the Unity stage uses the saver
                // interface on the same object.
                if (physical)
                {
                    IXdeStateLoader ss = o as IXdeStateLoader;

                    offset += ss.ApplySerializedState(data, offset, velocities);
                }
                else
                {
                    IXdeStateSaver ss = o as IXdeStateSaver;

                    offset += ss.ApplySerializedUnityState(data,offset,velocities);
                    
                }
            }
            return offset-ini;
        }
        /// <summary>
        /// A null array is ignored.
        /// </summary>
        public static void ApplyState(byte[] data,bool apply_velocities)
        {
            if (data == null)
            {
                return;
            }
            int offset = 0;
            int arraySize = 0;
            offset += xsm_headers.deserializeArrayHeader(data, 0, ref arraySize);
            // Anything other than the three-entry outer header is rejected before any object is
            // touched.
            int n = arraySize;
            if (n != 3)
            {
                Debug.LogError("wrong save state format");
                return;
            }
            int size = 0;
            // The length is read only to advance the offset; the physical stage starts at the
            // physics blob's own header.
            offset += xde_int.deserialize(data, ref size, offset);

            // Called before the physical stage is applied.
            XdeRigidBodyStateMap.FillBodyMap();
            int nb =ApplyStateStage(data, offset, apply_velocities, true);
            // The Unity stage starts where the physical stage stopped, and runs only if that stage
            // found every id.
            if (nb>=0)
            {
                offset += nb;
                ApplyStateStage(data, offset, apply_velocities,false);
            }


            
        }
        /// <summary>
        /// An empty path returns null without logging; a missing file logs an error.
        /// </summary>
        public static byte[] LoadStateFromFile(string path)
        {
            if (path.Length == 0)
            {
                return null;
            }
            // load from a file path 
            if (!File.Exists(path))
            {
                Debug.LogError("couldn't load saved state at path " + path);

                return null;
            }
            return File.ReadAllBytes(path);
        }
        /// <summary>
        /// Any index outside 0..Count-1 logs an error and returns null.
        /// </summary>
        public static byte[] LoadStateFromMemory( int stateIndex)
        {
            if (stateIndex <0  || stateIndex>= stateSaves.Count)
            {
                Debug.LogError("couldn't load saved state at index " + stateIndex );

                return null;
            }

            return stateSaves[stateIndex];
        }
        /// <summary>
        /// Only a boxed double is accepted and becomes initialPhysicalTime; any other type returns
        /// false.
        /// </summary>
        public bool ApplyState(System.Object o, bool apply_velocity)
        {
            if (o.GetType() == typeof(double))
            {
                double t = (double)o;
                initialPhysicalTime = t;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Lets the saver restore itself in the physical stage: it reads one double, stores it as
        /// the initial time, and returns the consumed byte count so ApplyStateStage can advance.
        /// </summary>
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity)
        {
            double a = 0;
            int off = xde_double.deserialize(src, ref a, offset);
            this.ApplyState(a, apply_velocity);
            return off;
        }


    }


}
