/*
 * Marks a GameObject to be moved by the injected OptitrackManager from tracked body bodyId. It
 * registers once injection completes and unregisters on destroy, and absolute and baseFrame choose
 * how the pose is written.
 */
using UnityEngine;
using Zenject;

namespace RalmeTor.Core.Device {

[AddComponentMenu("XDE/Optitrack/Optitrack Transform")]
public class OptitrackTransform: MonoBehaviour
{
    [Inject]
    private OptitrackManager m_manager;

    public int bodyId = 1;
    public bool absolute = false;
    public Transform baseFrame = null;

    [Inject]
    private void PostInject()
    {
            m_manager.Register(this);
    }

    void OnDestroy()
    {
        if(m_manager != null)
        {
            m_manager.Unregister(this);
        }
    }
}
}
