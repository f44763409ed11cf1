/*
 * Derives morphological parameters of a humanoid from the joint positions of bodies tracked by a
 * Kinect, then applies them or exports them. ScanBodies rebuilds the id list and the per-id
 * parameter table from the injected KinectManager. ExportBodyParams writes that table as XML to
 * xmlFile, and UpdateBodyIdAsync merges scanned lengths into the morphoParams component and
 * rebuilds the XdeHumanoid on the same GameObject. Two joint layouts are handled, chosen by the
 * kinectAzure setting. ScanBodies must run before export or update, and Start must have run so
 * that the scene lookup is set.
 */
using UnityEngine;
using xde_types;
using human = xde_types.human;
using xde.unity.math;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using Zenject;
using System.Globalization;

namespace RalmeTor.Human {
    public class KinectBodyScanner : MonoBehaviour
    {
        [Inject]
        private Core.Device.KinectManager kinectManager;
        public XdeMorphologicalParameters morphoParams;
        private Core.XdeScene xdeScene;

        /// <summary>
        /// Keyed by Kinect body id and filled only by ScanBodies.
        /// </summary>
        private Dictionary<int, human.morphological_parameters> bodyParams = new Dictionary<int, human.morphological_parameters>();
        /// <summary>
        /// Holds the ids in scan order; entry 0 is the body used by UpdateBodyAsync and by the
        /// public CopyKinectMorphoParams.
        /// </summary>
        private List<int> bodyIds = new List<int>();
        /// <summary>
        /// The invariant culture keeps a dot as the decimal separator in the exported XML, whatever
        /// the machine's locale.
        /// </summary>
        static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;
        /// <summary>
        /// Returns the live dictionary, so a later ScanBodies clears and refills what callers
        /// already hold.
        /// </summary>
        public Dictionary<int, human.morphological_parameters> BodyParams {
            get {
                return bodyParams;
            }
        }

        public List<int> BodyIds {
            get {
                return bodyIds;
            }
        }

        [HideInInspector]
        public string xmlFile = "";

        void Start()
        {
            xdeScene = FindObjectOfType<Core.XdeScene>();
        }

        public void ScanBodies()
        {
            // Both collections are cleared before the null check, so a missing manager leaves them
            // empty instead of holding an earlier scan.
            bodyIds.Clear();
            bodyParams.Clear();
            if (kinectManager == null) return;

            for (int i = 0; i < kinectManager.BodyIds.Count; i++) {
                int bodyId = kinectManager.BodyIds[i];
                // A repeated id in the manager's list would make the dictionary Add at the end of
                // this loop throw.
                bodyIds.Add(bodyId);

                kinect_body_data bodyData = kinectManager.BodyData(bodyId);

                // The index into this list is the joint index of the layout chosen below, so the
                // body data needs at least 31 joints for the Azure layout and 21 for the other.
                List<Vector3> jointPositions = new List<Vector3>();
                for (int j = 0; j < bodyData.joints.Count; j++)
                {
                    jointPositions.Add(bodyData.joints[j].position.position);
                }

                float pelvisToSpine;
                float spineToChest;
                float chestToNeck;
                float neckToHead;
                float headTop;

                float shoulderWidth;
                float upperArmLength;
                float foreArmLength;
                float handLength;

                float hipWidth;
                float thighLength;
                float shankLength;
                float footLength;
                // Each length is the straight distance between two joints; only the joint indices
                // differ between the two layouts.
                if (Core.XdeKinectSettings.GetKinectSettings().kinectAzure) {
                    // lengths of the spine
                    pelvisToSpine = Vector3.Magnitude(jointPositions[0] - jointPositions[1]);
                    spineToChest = Vector3.Magnitude(jointPositions[1] - jointPositions[2]);
                    chestToNeck = Vector3.Magnitude(jointPositions[2] - jointPositions[3]);
                    neckToHead = Vector3.Magnitude(jointPositions[3] - jointPositions[26]);

                    // top of the head estimated from the head joints
                    Displacement headCenter = YUpDirectToYUpIndirect.Convert(bodyData.joints[26].position);
                    Displacement headSide = YUpDirectToYUpIndirect.Convert(bodyData.joints[30].position);
                    // Composing with the inverse of headCenter expresses headSide in the head's
                    // own frame, and twice the absolute x offset of that point becomes the
                    // head-top length.
                    headTop = 2.0f * Mathf.Abs((headCenter.inverse * headSide).position.x);

                    // lengths of the arm
                    shoulderWidth = Vector3.Magnitude(jointPositions[5] - jointPositions[12]);
                    upperArmLength = Vector3.Magnitude(jointPositions[5] - jointPositions[6]);
                    foreArmLength = Vector3.Magnitude(jointPositions[6] - jointPositions[7]);
                    handLength = Vector3.Magnitude(jointPositions[7] - jointPositions[9]);

                    // hips and lengths of the leg
                    hipWidth = Vector3.Magnitude(jointPositions[18] - jointPositions[22]);
                    thighLength = Vector3.Magnitude(jointPositions[18] - jointPositions[19]);
                    shankLength = Vector3.Magnitude(jointPositions[19] - jointPositions[20]);
                    footLength = Vector3.Magnitude(jointPositions[20] - jointPositions[21]);
                } else {
                    // lengths of the spine
                    pelvisToSpine = Vector3.Magnitude(jointPositions[0] - jointPositions[1]);
                    // This layout has no separate joint between these segments, so chestToNeck
                    // spans both and this part stays zero.
                    spineToChest = 0.0f;
                    chestToNeck = Vector3.Magnitude(jointPositions[1] - jointPositions[20]);
                    neckToHead = Vector3.Magnitude(jointPositions[20] - jointPositions[2]);
                    // Here the head-top length is the distance between two head joints, not the
                    // frame-based estimate used for the Azure layout.
                    headTop = Vector3.Magnitude(jointPositions[2] - jointPositions[3]);

                    // lengths of the arm
                    shoulderWidth = Vector3.Magnitude(jointPositions[4] - jointPositions[8]);
                    upperArmLength = Vector3.Magnitude(jointPositions[4] - jointPositions[5]);
                    foreArmLength = Vector3.Magnitude(jointPositions[5] - jointPositions[6]);
                    handLength = Vector3.Magnitude(jointPositions[6] - jointPositions[7]);

                    // hips and lengths of the leg
                    hipWidth = Vector3.Magnitude(jointPositions[12] - jointPositions[16]);
                    thighLength = Vector3.Magnitude(jointPositions[12] - jointPositions[13]);
                    shankLength = Vector3.Magnitude(jointPositions[13] - jointPositions[14]);
                    footLength = Vector3.Magnitude(jointPositions[14] - jointPositions[15]);
                }

                human.morphological_parameters kinectBody = new human.morphological_parameters();

                // A fixed ankle height in the same units as the joint distances; every height that
                // follows is stacked on it.
                kinectBody.ankleHeight = 0.07f;
                kinectBody.hipWidth = hipWidth;
                // Heights stack from the ground up: with shankLength 0.42 and thighLength 0.45,
                // kneeHeight is 0.07 + 0.42 = 0.49 and hipHeight is 0.94.
                kinectBody.hipHeight = kinectBody.ankleHeight + shankLength + thighLength;
                kinectBody.kneeHeight = kinectBody.ankleHeight + shankLength;
                kinectBody.footLength = footLength;
                // Both arms count: shoulderWidth 0.35 with arm segments of 0.30, 0.25 and 0.18
                // gives 0.35 + 2 × 0.73 = 1.81.
                kinectBody.armSpan = shoulderWidth + 2.0f * (upperArmLength + foreArmLength + handLength);
                kinectBody.shoulderHeight = kinectBody.hipHeight + pelvisToSpine + spineToChest + chestToNeck;
                kinectBody.upperArmLength = upperArmLength;
                kinectBody.forearmLength = foreArmLength;
                kinectBody.handLength = handLength;
                // topHead is the full stature, the shoulder height plus the neck-to-head and
                // head-top lengths.
                kinectBody.topHead = kinectBody.shoulderHeight + neckToHead + headTop;

                bodyParams.Add(bodyId, kinectBody);
            }

        }

        public void ExportBodyParams()
        {
            // An empty path only logs a message, and nothing is written.
            if (xmlFile.Length == 0) {
                Debug.Log("Please specify a valid xml file.");
                return;
            }

            // StreamWriter creates or overwrites the file, and the using block flushes and closes
            // it even if a write throws.
            using (StreamWriter sw = new StreamWriter(xmlFile)) {
                // Bodies are written in scan order, each as its own element named after its id;
                // the stature attribute repeats topHead.
                for (int i = 0; i < bodyIds.Count; i++) {
                    human.morphological_parameters bodyParam = bodyParams[bodyIds[i]];
                    sw.WriteLine("<MorphologicalParameters name=\"Body " + bodyIds[i] + "\">");
                    sw.WriteLine("  <Lengths stature=\"" + bodyParam.topHead.ToString(numberFormat) + "\">");
                    sw.WriteLine("    <topHead value=\"" + bodyParam.topHead.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <shoulderHeight value=\"" + bodyParam.shoulderHeight.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <upperArmLength value=\"" + bodyParam.upperArmLength.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <foreArmLength value=\"" + bodyParam.forearmLength.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <handLength value=\"" + bodyParam.handLength.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <armSpan value=\"" + bodyParam.armSpan.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <hipHeight value=\"" + bodyParam.hipHeight.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <hipWidth value=\"" + bodyParam.hipWidth.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <kneeHeight value=\"" + bodyParam.kneeHeight.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <ankleHeight value=\"" + bodyParam.ankleHeight.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("    <footLength value=\"" + bodyParam.footLength.ToString(numberFormat) + "\"/>");
                    sw.WriteLine("  </Lengths>");
                    sw.WriteLine("</MorphologicalParameters>");
                }
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper for callers that cannot await.
        /// </summary>
        public async void UpdateBody()
        {
            await UpdateBodyAsync();
        }

        public async Task UpdateBodyAsync()
        {
            // Only the first scanned body is applied.
            if (bodyIds.Count == 0) {
                Debug.LogWarning("No scanned user.");
                return;
            }

            await UpdateBodyIdAsync(bodyIds[0]);
        }

        public async Task UpdateBodyIdAsync(int bodyId)
        {
            if (!bodyParams.ContainsKey(bodyId)) {
                Debug.LogWarning("Kinect body id " + bodyId + "was not found");
                return;
            }

            if (morphoParams == null) {
                Debug.LogWarning("No morphological parameters found");
                return;
            }

            Core.XdeHumanoid humanoid = morphoParams.GetComponent<Core.XdeHumanoid>();
            if (humanoid == null) {
                Debug.LogWarning("No humanoid found");
                return;
            }

            // The current parameters are converted out, the Kinect-derived fields are overwritten,
            // and the result is converted back, so any field the copy does not touch keeps its
            // current value.
            human.morphological_parameters xsmParams = morphoParams.internalParams.FromUnityToXsmParams();
            CopyKinectMorphoParams(ref xsmParams);
            morphoParams.internalParams.FromXsmToUnityParams(xsmParams);
            morphoParams.generatorMode = human.morpho_parameters_generator.intern;

            // The parameters are already written before this check, so in any other state they
            // change but the humanoid is not rebuilt. While inactive it calls
            // GenerateSubComponentsAsync, and while active it calls UpdateMorphologyAsync; both
            // paths then refresh the mesh material.
            if (xdeScene.SimulationState == Core.SIMULATION_STATE.INACTIVE) {
                // This will update all the parameters for montage, shadow, active and support agents
                await humanoid.GenerateSubComponentsAsync(false, true);
                humanoid.UpdateMeshMaterial();
            } else if (xdeScene.SimulationState == Core.SIMULATION_STATE.ACTIVE) {
                await humanoid.UpdateMorphologyAsync();
                humanoid.UpdateMeshMaterial();
            } else {
                Debug.LogWarning("Physics must be active or inactive before updating body");
            }
        }

        /// <summary>
        /// Applies the first scanned body, and only warns if no scan has produced an id.
        /// </summary>
        public void CopyKinectMorphoParams(ref human.morphological_parameters oldParams)
        {
            if (bodyIds.Count == 0) {
                Debug.LogWarning("No scanned user.");
                return;
            }

            CopyKinectMorphoParams(ref oldParams, bodyIds[0]);
        }

        private void CopyKinectMorphoParams(ref human.morphological_parameters oldParams, int bodyId)
        {
            // An id missing from the table leaves oldParams unchanged.
            if (!bodyParams.ContainsKey(bodyId)) {
                Debug.LogWarning("Kinect body id " + bodyId + "was not found");
                return;
            }
            CopyKinectMorphoParams(ref oldParams, bodyParams[bodyId]);
        }

        /// <summary>
        /// Writes the eleven length fields produced by ScanBodies into the caller's oldParams.
        /// </summary>
        private void CopyKinectMorphoParams(ref human.morphological_parameters oldParams, human.morphological_parameters kinectParams)
        {
            oldParams.forearmLength = kinectParams.forearmLength;
            oldParams.upperArmLength = kinectParams.upperArmLength;
            oldParams.handLength = kinectParams.handLength;
            oldParams.hipWidth = kinectParams.hipWidth;
            oldParams.armSpan = kinectParams.armSpan;
            oldParams.footLength = kinectParams.footLength;
            oldParams.ankleHeight = kinectParams.ankleHeight;
            oldParams.kneeHeight = kinectParams.kneeHeight;
            oldParams.hipHeight = kinectParams.hipHeight;
            oldParams.shoulderHeight = kinectParams.shoulderHeight;
            oldParams.topHead = kinectParams.topHead;
        }

    }
}
