/*
 * On the primary client, this hooks the operator's left and right grasp manipulators so that every
 * posture cotation learns the mass of the object each hand holds, and is reset to zero weight on
 * release. It also ties exporting to a SceneRecorder: when a recording starts, it rebuilds the
 * exporter list from the root hierarchy, points the base exporter at a new timestamped folder,
 * starts recording and writes the human's morphological parameters there. Cotations are gathered
 * in Awake, before the event handlers use them. The handler delegates are kept in fields so
 * UnregisterEvents can detach the same instances RegisterEvents attached.
 */
using System;
using System.IO;
using Zenject;
using UnityEngine;
using RalmeTor.Assembly;
using RalmeTor.Core;
using RalmeTor.Core.Utils;
using XdeNetwork;
using RalmeTor.Ergo;

using Human = RalmeTor.Human;
using RalmeTor.Human;

namespace RalmeTor.Studio
{
    public partial class ErgoManager : XdeMultiCustomExporter
    {
        /// <summary>
        /// Filled by Zenject. RegisterEvents and UnregisterEvents read it without a null check, so
        /// it must be injected before either runs.
        /// </summary>
        [Inject]
        private ClientConfig xdeClient = null;

        /// <summary>
        /// When this or one side's manipulator is missing or destroyed, that side's handlers are
        /// simply not attached.
        /// </summary>
        public XdeAsbOperatorGraspManipulator operatorHands;

        /// <summary>
        /// Every XdeGenericPostureCotation under the same scene root; entries are null-checked
        /// before use.
        /// </summary>
        private XdeGenericPostureCotation[] cotations = null;

        private SceneRecorder sceneRecorder;

        /// <summary>
        /// Each lambda is stored because a newly built lambda would not match the subscribed one,
        /// and `-=` would then leave the original attached.
        /// </summary>
        private XdeManipulator.AttachedHandler rightAttachedHandler;
        private XdeManipulator.AttachedHandler leftAttachedHandler;
        private XdeManipulator.DetachedHandler rightDetachedHandler;
        private XdeManipulator.DetachedHandler leftDetachedHandler;

        void Awake()
        {
            // The search starts at transform.root, so it finds cotations anywhere in this
            // top-level hierarchy, not only below this object.
            this.cotations = this.transform.root.gameObject.GetComponentsInChildren<XdeGenericPostureCotation>();
        }

        public override void RegisterEvents()
        {
            // Secondary clients subscribe nothing and never refresh exporters.
            if (!xdeClient.desc.isPrimary)
            {
                return;
            }

            if (operatorHands?.manipulatorRight)
            {
                // Passing true makes the cotations update the right-hand weight.
                rightAttachedHandler = (rb) => HandAttached(true, rb, operatorHands.manipulatorRight);
                operatorHands.manipulatorRight.AttachedEvent += rightAttachedHandler;
            }

            if (operatorHands?.manipulatorLeft)
            {
                leftAttachedHandler = (rb) => HandAttached(false, rb, operatorHands.manipulatorLeft);
                operatorHands.manipulatorLeft.AttachedEvent += leftAttachedHandler;
            }

            if (operatorHands?.manipulatorRight)
            {
                rightDetachedHandler = (rb) => HandDetached(true);
                operatorHands.manipulatorRight.DetachedEvent += rightDetachedHandler;
            }

            if (operatorHands?.manipulatorLeft)
            {
                leftDetachedHandler = (rb) => HandDetached(false);
                operatorHands.manipulatorLeft.DetachedEvent += leftDetachedHandler;
            }

            // Only the first SceneRecorder found is used; without one, recording is never started
            // from here.
            sceneRecorder = FindObjectOfType<SceneRecorder>();
            if(sceneRecorder)
            {
                sceneRecorder.RecordStarted += this.SceneRecorderRecordStarted;
                sceneRecorder.RecordEnded += this.StopRecording;
            }

            // The exporter list is also rebuilt at registration, not only when a recording starts.
            RefreshExporters();
        }        

        public override void UnregisterEvents()
        {
            if (!xdeClient.desc.isPrimary)
            {
                return;
            }

            if (operatorHands?.manipulatorRight)
            {
                operatorHands.manipulatorRight.AttachedEvent -= rightAttachedHandler;
            }

            if (operatorHands?.manipulatorLeft)
            {
                operatorHands.manipulatorLeft.AttachedEvent -= leftAttachedHandler;
            }

            if (operatorHands?.manipulatorRight)
            {
                operatorHands.manipulatorRight.DetachedEvent -= rightDetachedHandler;
            }

            if (operatorHands?.manipulatorLeft)
            {
                operatorHands.manipulatorLeft.DetachedEvent -= leftDetachedHandler;
            }

            if (sceneRecorder)
            {
                sceneRecorder.RecordStarted -= this.SceneRecorderRecordStarted;
                sceneRecorder.RecordEnded -= this.StopRecording;
            }

            // The base exporter events are released last, after this class's own subscriptions.
            base.UnregisterEvents();
        }

        /// <summary>
        /// Releases the base events, replaces the exporter list with every XdeCustomExporter under
        /// the root, then registers again, so exporters added at run time are picked up without
        /// double subscriptions.
        /// </summary>
        private void RefreshExporters()
        {
            // Re-register events
            base.UnregisterEvents();

            exporters.Clear();
            XdeCustomExporter[] _exporters = this.transform.root.GetComponentsInChildren<XdeCustomExporter>();
            foreach (var e in _exporters)
            {
                exporters.Add(e);
            }

            base.RegisterEvents();
        }

        private void HandAttached(bool isRightHand, XdeRigidBody rb, XdeManipulator manip)
        {            
            // Poids des objets
            if(rb != null)
            {
                // The mass is cast to float for each cotation. When rb is null, the weights are
                // left unchanged.
                foreach (var c in cotations)
                {
                    if (c != null)
                    {
                        c.SetObjectWeight(isRightHand, (float)rb.mass);
                    }
                }
            }

            // Update force multiplier
            if (xdeClient != null && xdeClient.isPrimary)
            {
                XdeGraspManipulator m = manip as XdeGraspManipulator;
                if (m != null)
                {
                    // The flag is set before UpdateTau so that the recomputed value uses the new
                    // rotation-gain mode.
                    m.autoComputeRotationGains = IsLinkedToMobile(rb);
                    m.UpdateTau();
                }
            }

        }

        private void HandDetached(bool isRightHand)
        {
            // Restauration du poid nul
            foreach (var c in cotations)
            {
                if (c != null)
                {
                    // Releasing an object always resets that hand's weight to zero, whichever
                    // object it was.
                    c.SetObjectWeight(isRightHand, 0.0f);
                }
            }

        }

        /// <summary>
        /// For example, a recordPath of "Studies/Lift.rec" gives "Studies/Lift_" followed by the
        /// local time in year-month-day_hour-minute-second form.
        /// </summary>
        private void SceneRecorderRecordStarted()
        {
            // Refresh this objects exporters, some might be added on run-time
            RefreshExporters();

            // Set output folder as the duty-selector's name + the valid folder path
            string outputFolder =
                Path.GetDirectoryName(sceneRecorder.recordPath) + "/" + // Sudy folder
                Path.GetFileNameWithoutExtension(sceneRecorder.recordPath) + '_' + // Duty name
                DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");               // Date (valid path)
            // The folder has to be set before StartRecording, which reads base.ExportFolder to
            // place human.xml.
            base.SetExportFolder(outputFolder);

            this.StartRecording();
        }

        public override void StartRecording()
        {
            // Refresh this objects exporters, some might be added on run-time
            RefreshExporters();

            base.StartRecording();

            // Save human
            XdeMorphologicalParameters params_script =
            this.transform.root.gameObject.GetComponentInChildren<XdeMorphologicalParameters>();

            // This expects an XdeMorphologicalParameters component under the root; the file lands
            // beside the other exports.
            params_script.xmlOutputFile = base.ExportFolder + "/human.xml";
            params_script.GenerateMorphoParamsFile();
        }
    }
}
