/*
 * Sends one external wrench into the XdeControlEfforts slot numbered extWrenchId on every frame
 * while the XdeScene simulation is active. Before sending, it places that slot's frame at
 * wrenchLocalPos. When the component is disabled, it zeroes the vertical force and sends the
 * wrench once more.
 */
using UnityEngine;
using xde.unity.math;
using RalmeTor.Control;
using RalmeTor.Core;
using System;
using System.Collections.Generic;

namespace RalmeTor.Studio {
    public class MoticonExternalWrench : MonoBehaviour
    {
        public enum MoticonSoleSize
        {
            SIZE_1, // (21.49, 8.02) cm
            SIZE_2, // (22.56, 8.34) cm
            SIZE_3, // (23.68, 8.67) cm
            SIZE_4, // (24.86, 9.02) cm
            SIZE_5, // (26.11, 9.38) cm
            SIZE_6, // (27.42, 9.75) cm
            SIZE_7, // (28.80, 10.14) cm
            SIZE_8, // (30.24, 10.55) cm
            SIZE_9  // (31.75, 10.97) cm
        }

        /// <summary>
        /// Sole length and width in metres for each size, matching the centimetre values listed on
        /// the enum.
        /// </summary>
        private Dictionary<MoticonSoleSize, Tuple<float, float>> soleDimensions = new Dictionary<MoticonSoleSize, Tuple<float, float>>
        {
            { MoticonSoleSize.SIZE_1, Tuple.Create(0.2149f, 0.0802f) },
            { MoticonSoleSize.SIZE_2, Tuple.Create(0.2256f, 0.0834f) },
            { MoticonSoleSize.SIZE_3, Tuple.Create(0.2368f, 0.0867f) },
            { MoticonSoleSize.SIZE_4, Tuple.Create(0.2486f, 0.0902f) },
            { MoticonSoleSize.SIZE_5, Tuple.Create(0.2611f, 0.0938f) },
            { MoticonSoleSize.SIZE_6, Tuple.Create(0.2742f, 0.0975f) },
            { MoticonSoleSize.SIZE_7, Tuple.Create(0.288f, 0.1014f) },
            { MoticonSoleSize.SIZE_8, Tuple.Create(0.3024f, 0.1055f) },
            { MoticonSoleSize.SIZE_9, Tuple.Create(0.3175f, 0.1097f) }
        };


        public MoticonSoleSize soleSize;

        public XdeControlEfforts efforts;

        public int extWrenchId;
        
        /// <summary>
        /// Starts with all six components at zero.
        /// </summary>
        private Wrench wrench = new Wrench(0, 0, 0, 0, 0, 0);

        private Vector3 wrenchLocalPos = Vector3.zero;

        private XdeScene xdeScene;

        private void Awake()
        {
            xdeScene = FindObjectOfType<XdeScene>();
        }

        private void OnDisable()
        {
            // Zeroing the vertical force before the last send keeps the slot from holding the
            // previous load once updates stop.
            wrench.force.y = 0.0f;
            ApplyWrench();
        }

        void Update()
        {
            // Outside an active simulation nothing is sent, so the slot keeps whatever it was last
            // given.
            if (xdeScene.SimulationState != SIMULATION_STATE.ACTIVE)
            {
                return;
            }
            ApplyWrench();
        }

        private void ApplyWrench()
        {
            // The frame is positioned only when the slot index exists in the list, but SetWext is
            // called either way.
            if (extWrenchId < efforts.extWrench.Count)
            {
                efforts.extWrench[extWrenchId].frame.localPosition = wrenchLocalPos;
            }

            efforts.SetWext(extWrenchId, wrench);
        }
    }
}
