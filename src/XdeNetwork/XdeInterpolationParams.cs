/*
 * Links a scene component's interpolation mode to the injected XdeInterpolation: after injection,
 * an enabled and active component registers itself with its time monitor and resets the
 * interpolation reference whenever the simulation starts.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Monitoring;
using Zenject;

namespace XdeNetwork
{
[RequireComponent(typeof(XdePhysicalTimeMonitor))]
public class XdeInterpolationParams : MonoBehaviour
{
    public XdeInterpolation.Mode mode;

    [Inject] XdeInterpolation interpolation;
    [Inject] XsmSceneManager sceneManager;
    [Inject]
    void Register()
    {
        // Disabled or inactive objects never register, so they leave the interpolation's current
        // settings untouched.
        if (enabled && gameObject.activeInHierarchy)
        {
            var monitor = GetComponent<XdePhysicalTimeMonitor>();
            if (monitor != null)
                interpolation.RegisterParams(this, monitor);
            sceneManager.SimulationStarted += ResetReference;
        }
    }

    Task ResetReference()
    {
        interpolation.ResetReference();
        return Task.FromResult(0);
    }
}
}
