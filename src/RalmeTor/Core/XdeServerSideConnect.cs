/*
 * Links a source behaviour's publication to a target's subscription through an injected component
 * and tracks the requested connection state. ConnectAsync acts at once when a client component
 * exists; otherwise it only records connectOnStart. Register copies connectOnStart into connected
 * at injection, and state loading can also set connectOnStart from a bool.
 */
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Server Side Connect")]
    public class XdeServerSideConnect : XdeBehaviour, IXdeStateLoader
    {
        [Inject]
        private UCServerSideConnect m_component;

        public XdeBehaviour source;
        public string sourcePublish;
        public XdeBehaviour target;
        public string targetSubscribe;
        public bool connectOnStart = true;
        private bool connected = false;

        [Inject]
        private void Register()
        {
            if (EnabledInHierarchy(this))
                m_component.RegisterBehaviour(this);

            // connected only reflects the start setting here; no connect call is made at this
            // point.
            connected = connectOnStart;
        }

        public UCServerSideConnect Component => m_component;

        public override IUnityComponent UnityComponent => m_component;

        public bool Connected => connected;

        public async void Connect(bool value)
        {
            await ConnectAsync(value);
        }

        public async Task ConnectAsync(bool value)
        {
            if (m_component != null && m_component.ClientComponent != null)
            {
                // connected is set before the await, so it shows the requested state while the
                // call is still running.
                connected = value;
                if (value)
                    await m_component.ConnectAsync();
                else
                    await m_component.DisconnectAsync();
            }
            else
            {
                connectOnStart = value;
            }
        }

        public bool ApplyState(object o, bool apply_velocity = false)
        {
            // Only a boxed bool is accepted; any other type returns false and changes nothing.
            if (o.GetType() == typeof(bool))
            {
                connectOnStart = (bool)o;
                return true;
            }
            return false;
        }
        
        public int ApplySerializedState(byte[] src, int offset, bool apply_velocity = false)
        {
            bool value = false;
            // The count of consumed bytes is returned so the caller can move its offset;
            // ApplyState's result is not used.
            int consumed = xde_types.xde_bool.deserialize(src, ref value, offset);
            ApplyState(value, apply_velocity);
            return consumed;
        }
    }
}
