/*
 * Runs one native point cloud import as a ThreadedJob. OnStart checks filePath and configures a
 * native importer handle from the public settings. ThreadFunction performs the import for the
 * chosen type, and OnUpdate polls OctreeDB progress and forwards it to the callbacks. OnFinished
 * invokes onFinishedCb and deletes the handle. All settings must be assigned before the job
 * starts.
 */
using System;
using System.IO;
using System.Text;
using cysario.unity;
using cysario.unity.octopcl.bindings;
using UnityEngine;

namespace xde.unity
{
    public class OctopclImporterJob : ThreadedJob
    {
        private IntPtr _importer;

        /// <summary>
        /// Target manager for InMemory and Octree imports; the OctreeDB path writes to dBFilePath
        /// and never reads it.
        /// </summary>
        public IntPtr manager;
        public PointCloudType type = PointCloudType.Octree;

        public string filePath = "";
        public string dBFilePath = "";

        public bool invertYZ = true;
        public bool computeNormals = true;
        public int normalNN = 25;
        public bool bilateralFilter;
        public float bilateralRadius = 0.4f;
        public float bilateralSigmaColor = 0.6f;
        public int bilateralNN = 10;
        public bool computeDistances;

        public Action<string> progressStageCb;
        public Action<float> progressValueCb;
        public Action onFinishedCb;

        /// <summary>
        /// Returns false for an empty path or a rejected extension, with no importer created;
        /// otherwise returns true with the handle configured.
        /// </summary>
        protected override bool OnStart()
        {
            if(filePath == ""){
                return false;
            }

            if (!Importer.IsValidExtension(filePath))
            {
                Debug.LogError("octopcl bad file extension");
                return false;
            }

            createImporter();

            Importer.InvertYZ(_importer, invertYZ);
            Importer.ComputeNormals(_importer, computeNormals, normalNN);
            Importer.BilateralFilter(_importer, bilateralFilter, bilateralRadius, bilateralSigmaColor, bilateralNN);
            Importer.ComputeDistances(_importer, computeDistances);

            return true;
        }

        protected override void OnUpdate()
        {
            // Only OctreeDB reports progress here, and progressStageCb and progressValueCb are
            // called without a null check, so both must be set for that type.
            if (type == PointCloudType.OctreeDB)
            {
                // The native call writes the stage name into this 256-character buffer, whose
                // capacity is passed as the limit.
                StringBuilder stageName = new StringBuilder(256);
                float progressValue = Importer.CreateDBProgress(_importer, stageName, stageName.Capacity);
                progressStageCb(stageName.ToString());
                progressValueCb(progressValue);
            }
        }

        protected override void ThreadFunction()
        {
            switch (type)
            {
                // InMemory and Octree use the same call; the kind of importer handle made in
                // createImporter determines the representation.
                case PointCloudType.InMemory: Importer.ImportFilePath(_importer, manager, filePath); break;
                case PointCloudType.Octree: Importer.ImportFilePath(_importer, manager, filePath); break;
                case PointCloudType.OctreeDB: Importer.CreateDBFilePath(_importer, filePath, dBFilePath); break;
            }
        }

        protected override void OnFinished()
        {
            // The callback runs before the importer handle is deleted.
            onFinishedCb?.Invoke();

            destroyImporter();
        }

        private void destroyImporter()
        {
            if (validImporter())
            {
                Importer.Delete(_importer);

                // Reset only after a delete, so a second call does nothing.
                _importer = IntPtr.Zero;
            }
        }

        private bool validImporter()
        {
            return (_importer != IntPtr.Zero);
        }

        private void createImporter()
        {
            if (validImporter())
                destroyImporter();

            switch (type)
            {
                case PointCloudType.InMemory: _importer = Importer.Create(); break;
                case PointCloudType.Octree: _importer = Importer.CreateOctree(); break;
                case PointCloudType.OctreeDB: _importer = Importer.CreateOctreeDB(); break;
            }
        }
    }
}
