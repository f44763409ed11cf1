/*
 * Defines the calibration state contract and the shared set of scene references passed to each
 * state. Calibrate returns the next state, or null to stay. CalibrationManager calls OnEnter and
 * OnExit around each transition.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Interact.Immersion.Avatar;
using UnityEngine;
using UnityEngine.InputSystem;
using RalmeTor;
using RalmeTor.Human;

namespace Interact.Ergonomics
{
    /// <summary>
    /// ErgoCalibration creates one instance per run, and every state of that run shares it. The
    /// finish callback fires from Calibrating.OnExit and the reset callback from
    /// CalibrationManager.
    /// </summary>
    public class CalibrationStateProps
    {
        public ErgoCalibration m_ergoCalibration;
        public ManikinManager m_manikinManager;
        public XdeHumanManager m_humanManager;
        public Transform m_eye;
        public XdeFullBody m_body;
        public GameObject m_avatar;
        public MeshRenderer[] m_models;
        public Action m_onCalibrationFinished;
        public Action m_onCalibrationReset;
        public Transform m_handLeft;
        public Transform m_handRight;
        /// <summary>
        /// Each reference's action stands for one tracker and reads a nonzero float while that
        /// tracker is reported.
        /// </summary>
        public List<InputActionReference> m_trackingStates;
    }

    public interface ICalibrationState
    {
        Task<ICalibrationState> Calibrate();
        void OnEnter();

        void OnExit();
    }

    /// <summary>
    /// Base for states that keep the props; NotCalibrating implements the interface directly
    /// instead.
    /// </summary>
    public abstract class ACalibrationState : ICalibrationState
    {
        protected CalibrationStateProps m_props;

        protected ACalibrationState(CalibrationStateProps p_props)
        {
            m_props = p_props;
        }

        public abstract Task<ICalibrationState> Calibrate();

        public abstract void OnEnter();

        public abstract void OnExit();
    }
}
