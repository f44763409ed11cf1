/*
 * Marks a GameObject whose rotation the injected TelvinixManager drives from sensor sensorId. It
 * registers after injection only if enabled in the hierarchy and unregisters on destroy, while
 * UpdateSensorId moves it to another id.
 */
using UnityEngine;
using Zenject;


namespace RalmeTor.Core.Device {

[AddComponentMenu("XDE/Device/Telvinix Transform")]
public class TelvinixTransform: MonoBehaviour
{
    [Inject]
    private TelvinixManager m_manager;

    public int sensorId;
    public Transform baseFrame = null;

    [Inject]
    private void PostInject()
    {
        if(XdeBehaviour.EnabledInHierarchy(this))
        {
            m_manager.Register(this);
        }
    }

    void OnDestroy()
    {
        if(m_manager != null)
        {
            m_manager.Unregister(this);
        }
    }

    public void UpdateSensorId(int newSensorId)
    {
        // Unregistering while sensorId still holds the old id removes the component from the right
        // list. Register then files it under the new id, even if the component is disabled.
        m_manager.Unregister(this);
        sensorId = newSensorId;
        m_manager.Register(this);
    }
}
}
