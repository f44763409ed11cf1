/*
 * Recolors every mesh renderer under a part using the integer state inherited from XdeWSToInt as
 * an index into partColors. Init snapshots each material's original color, and an out-of-range
 * index or a simulation STATE_SET event restores that snapshot. The XdeScene simulation state
 * event is attached in Awake and detached in OnDestroy, and Update applies colors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core {

    [AddComponentMenu("XDE/Webservice/Xde WS To SetColor")]
    public class XdeWSToSetColor : XdeWSToInt {

        public List<Color> partColors = new List<Color>();
        public GameObject part;
        private MeshRenderer[] partMeshes = new MeshRenderer[0];
        /// <summary>
        /// Parallel to partMeshes: entry [i][j] is the original color of material j of renderer i,
        /// as captured by Init.
        /// </summary>
        private List<List<Color>> partMeshesColors = new List<List<Color>>();
        private int oldIntState;
        private bool stateToApply;
        private XdeScene xdeScene;

        /// <summary>
        /// Hides the inherited Reset and also defaults part to this GameObject.
        /// </summary>
        public new void Reset() {
            webserviceGetter = GetComponent<XdeWebServiceGet>();
            part = gameObject;
        }

        private void Awake() {
            // Needs an XdeScene in the scene, since the handler is attached to the result
            // directly.
            xdeScene = FindObjectOfType<XdeScene>();
            xdeScene.SimulationStateChangedEvent += new XdeScene.SimulationStateChangedHandler(SimulationStateChangedEvent);
            Init();
        }

        private void OnDestroy() {
            xdeScene.SimulationStateChangedEvent -= new XdeScene.SimulationStateChangedHandler(SimulationStateChangedEvent);
        }

        public void Init() {
            if(part == null) part = gameObject;
            partMeshesColors.Clear();
            // Call Init again if part or its child renderers change, so Clean restores matching
            // colors; Renderer.materials gives per-renderer material instances, so only these
            // renderers are recolored.
            partMeshes = part.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < partMeshes.Length; i++) {
                partMeshesColors.Add(new List<Color>());
                for (int j = 0; j < partMeshes[i].materials.Length; j++) {
                    partMeshesColors[i].Add(partMeshes[i].materials[j].color);
                }
            }
        }

        public bool SetColor(int colorId) {
            // Example: with three colors, ids 0 to 2 recolor; 3 or -1 return false, and Update
            // then falls back to Clean.
            if (colorId < 0 || colorId >= partColors.Count) return false;
            for (int i = 0; i < partMeshes.Length; i++) {
                if (partMeshes[i] != null) {
                    for (int j = 0; j < partMeshes[i].materials.Length; j++) {
                        partMeshes[i].materials[j].color = partColors[colorId];
                    }
                }
            }

            return true;
        }

        public void Clean() {
            for (int i = 0; i < partMeshes.Length; i++) {
                // Destroyed renderers are skipped; indices rely on the layout captured by Init.
                if (partMeshes[i] != null) {
                    for (int j = 0; j < partMeshes[i].materials.Length; j++) {
                        partMeshes[i].materials[j].color = partMeshesColors[i][j];
                    }
                }
            }
        }

        private void SimulationStateChangedEvent(SIMULATION_STATE state) {
            // ACTIVE defers applying the color to the next Update; STATE_SET puts the original
            // colors back.
            switch (state) {
                case SIMULATION_STATE.ACTIVE:
                    stateToApply = true;
                    break;
                case SIMULATION_STATE.STATE_SET:
                    Clean();
                    break;
            }
        }

        private void Update() {
            // Acts on the first update once the simulation is started, then only when intState
            // changes.
            if (stateToApply || intState != oldIntState) {
                if (!SetColor(intState)) {
                    Clean();
                }
            }
            // Stored every frame so an unchanged value is not applied again.
            oldIntState = intState;
            stateToApply = false;
        }
    }
}
