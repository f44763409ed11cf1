/*
 * Gates the simulation start on two conditions: the environment has finished loading and the
 * player owner has spawned. Each "started" event clears one flag, and each "finished" event sets
 * it again. Both flags start true, so the locker reports ready until a load or a spawn request
 * begins.
 */
using System;
using UnityEngine;

namespace XRTwin
{
public class SimulationLocker
{
    private EnvironmentController m_environmentController;
    private PlayerController m_playerController;

    private bool m_isEnvironmentReady;
    private bool m_isPlayerReady;

    private event Action m_onSimulationReady;

    public bool IsReady { get => m_isEnvironmentReady && m_isPlayerReady; }

    public SimulationLocker(EnvironmentController p_environmentController, PlayerController p_playerController)
    {
        m_environmentController = p_environmentController;
        m_playerController = p_playerController;

        m_isEnvironmentReady = true;
        m_isPlayerReady = true;

        m_environmentController.EnvironmentLoadingStarted += EnvironmentLock;
        m_environmentController.EnvironmentLoadingEnded += EnvironmentUnlock;

        m_playerController.RequestPlayerOwnerSpawn += PlayerOwnerLock;
        m_playerController.PlayerOwnerSpawned += PlayerOwnerUnlock;
    }

    public void RegisterOnSimulationReady(Action p_method)
    {
        // Callbacks accumulate until the next unlock that leaves both flags true.
        m_onSimulationReady += p_method;
    }

    private void PlayerOwnerLock()
    {
        m_isPlayerReady = false;
    }

    private void PlayerOwnerUnlock()
    {
        m_isPlayerReady = true;
        CheckState();
    }

    private void EnvironmentLock()
    {
        m_isEnvironmentReady = false;
    }

    private void EnvironmentUnlock()
    {
        m_isEnvironmentReady = true;
        CheckState();
    }

    /// <summary>
    /// Runs after each unlock. It fires the queued callbacks once and then clears them, so each
    /// registration runs at most one time. For example, if the environment unlocks while the player
    /// is still spawning, nothing fires; the later player unlock then fires all the callbacks.
    /// </summary>
    private void CheckState()
    {
        if (IsReady)
        {
            m_onSimulationReady?.Invoke();
            m_onSimulationReady = null;
        }
    }
}
}
