/*
 * Publishes the poses of a list of tracker transforms, expressed relative to an optional base
 * frame, as a displacement skeleton written once per frame in LateUpdate.
 */
using System.Collections.Generic;
using Zenject;
using UnityEngine;
using RalmeTor.Core.Component;
using xde.unity.math;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Device/Transform Skeleton Device")]
    public class XdeTransformSkeletonDevice : XdeDisplacementSkeletonDevice
    {
        #region device

        public List<Transform> trackers = new List<Transform>();
        public Transform baseFrame;

        List<Displacement> deviceData = new List<Displacement>();
        public override List<Displacement> DeviceData
        {
            get
            {
                // The same list is cleared and refilled on every read, so a reference kept by a
                // caller changes on the next access.
                deviceData.Clear();

                Displacement baseT = Displacement.identity;
                // Each entry is the inverse base pose times the tracker world pose; with no base
                // frame, world poses are returned.
                if (baseFrame != null)
                    baseT = Displacement.FromTransformWorld(baseFrame).inverse;
                for (int i = 0; i < trackers.Count; ++i)
                    deviceData.Add(baseT * Displacement.FromTransformWorld(trackers[i]));
                return deviceData;
            }
        }

        #endregion

        private void LateUpdate()
        {
            if (m_transform != null)
                m_transform.Write();
        }

    }
}
