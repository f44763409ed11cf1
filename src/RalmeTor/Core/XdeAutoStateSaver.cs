/*
 * Saves the physics state to a rotating set of files while the XdeScene simulation runs. Update
 * accumulates unpaused time while the simulation is ACTIVE and calls Save once more than
 * saveInterval seconds have gone by. Save shifts existing autosaves up one slot, writes the newest
 * into slot 0 through the XdeStateSaver, and grows the kept count up to maxSaves. LoadLastSave
 * reads slot 0 back and applies it, and leaving the ACTIVE state resets the timer.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using RalmeTor.Core;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Tools/Xde Auto State Saver")]
    [RequireComponent(typeof(XdeStateSaver))]
    public class XdeAutoStateSaver : MonoBehaviour
    {
        public string saveFolder;
		
		public enum FailureAction
		{
			Notify,
			StopPhysic,
			StopAndLoadLastSave
		}
		
		
        public XdeStateSaver stateSaver;
        public bool autoSave;
        public XdeScene xdeScene;
        private bool countStarted = false;

        float countTime = 0;
        /// <summary>
        /// Seconds of active, unpaused simulation between saves, compared against summed
        /// Time.deltaTime.
        /// </summary>
        public int saveInterval = 30;

        public bool apply_velocities = true;

        public int maxSaves = 2;
        /// <summary>
        /// Number of slots in use, reset to 0 on Start and never raised above maxSaves.
        /// </summary>
        private int numSaves = 0;


        public void Start()
        {
            numSaves = 0;
            stateSaver = GetComponent<XdeStateSaver>();
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor; it fills the
        /// references only when they are empty.
        /// </summary>
        public void Reset()
        {
            if (stateSaver == null)
                stateSaver = GetComponent<XdeStateSaver>();

            if (xdeScene == null)
                xdeScene = FindObjectOfType<XdeScene>();
        }

        public void Update()
        {
            if (xdeScene == null) return;
            if (!autoSave)
                return;

            if (xdeScene.SimulationState == SIMULATION_STATE.ACTIVE)
            {
                if (countStarted)
                {
                    if (!xdeScene.ApplicationIsPaused)
                    {
                        countTime += Time.deltaTime;
                        if (autoSave && countTime > saveInterval)
                        {
                            Save();
                        }
                    }

                }
                else
                {
                    // The first ACTIVE frame only starts the timer; counting begins on the next
                    // frame.
                    countStarted = true;
                    countTime = 0;
                }
            }
            else
            {
                countStarted = false;
            }
        }

        string TemplatePath
        {
            get
            {
                // For a scene named Demo this gives saveFolder/Demo_autosave, and nthpath appends
                // the slot, as in Demo_autosave0.sav.
                string cname = SceneManager.GetActiveScene().name + "_autosave";
                return Path.Combine(saveFolder, cname);
            }
        }
        string nthpath(string spath, int i)
        {
            return spath + i + ".sav";
        }

        /// <summary>
        /// Makes room in slot 0 and returns its path. With numSaves 2, slot 1 is deleted and slot 0
        /// moved to slot 1; the oldest slot goes first and moves run from high to low so each
        /// destination is already free. With numSaves 0 nothing is touched.
        /// </summary>
        string UpdateFileNames()
        {
            string sbase = TemplatePath;

            if (numSaves > 0)
            {
                string last = nthpath(sbase, numSaves - 1);
                if (File.Exists(last))
                {
                    File.Delete(last);
                }
                for (int i = numSaves - 2; i >= 0; i--)
                {

                    string before = nthpath(sbase, i);
                    string after = nthpath(sbase, i + 1);
                    if (File.Exists(before))
                    {
                        File.Move(before, after);
                    }
                }
            }
            return nthpath(sbase, 0);

        }

        public void Save()
        {
            Debug.LogWarning("auto saving state");

            countTime = 0;

            // A folder that can't be created turns autosave off, so Update stops calling Save.
            if (!Directory.Exists(saveFolder))
                if (!Directory.CreateDirectory(saveFolder).Exists)
                {
                    Debug.LogError("save directory doesn't exist");
                    autoSave = false;
                    return;
                }

            string fname = UpdateFileNames();

            stateSaver.SaveStateToFile(fname);

            if (numSaves < maxSaves)
                numSaves++;
        }

        public void LoadLastSave()
        {
            string spath = TemplatePath;

            string full = nthpath(spath, 0);

            Debug.Log("loading " + full);
            // Slot 0 holds the most recent save.
            XdeStateSaver.ApplyState(XdeStateSaver.LoadStateFromFile(full), apply_velocities);
        }
    }

}//EoNamespace
