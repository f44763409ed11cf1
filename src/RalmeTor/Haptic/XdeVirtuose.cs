/*
 * Unity behaviour for a haptic device. Its settings are kept in serialized fields and pushed to,
 * or read from, an injected UCVirtuose component: gains, force and speed factors, the
 * speed-control sphere and the indexing mode. Zenject injects the component and the client config,
 * then calls Register, which hands this behaviour to the component. Setters store the value
 * locally before forwarding it, so the field changes even when nothing is sent. Paired async void
 * methods wrap the Task methods for callers that do not await. Once per frame, Update asks the
 * component to write. Gizmo drawing shows the speed-control sphere and the feedback force.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using xde.client.haptic;
using xde_types.haptic;
using Zenject;
using XdeNetwork;

namespace RalmeTor.Haptic
{
    public class XdeVirtuose : RalmeTor.Core.XdeDevice
    {
        /// <summary>
        /// The component does all the communication. Most members return a default (-1, 0, an empty
        /// string or UNKNOWN), or do nothing, when it is null.
        /// </summary>
        [Inject]
        private RalmeTor.Haptic.Component.UCVirtuose m_virt = null;

        [Inject]
        private XdeNetwork.ClientConfig m_config = null;

        public string address = "127.0.0.1:9012";
        [SerializeField,HideInInspector]
        public Vector3 baseFrame = new Vector3(270,90,0);
        
        /// <summary>
        /// Reference to the virtuose controlling this device if any
        /// </summary>
        public XdeVirtuose master = null;

        /// <summary>
        /// Do we have to wait for a feedback before synchronising with the Virtuose ?
        /// </summary>
        public bool waitForFeedback = false;

        /// <summary>
        /// The four gains mirror the device. SetGainsAsync writes them before sending, and
        /// GetGainsAsync overwrites them from the component in the order kt, kr, bt, br.
        /// </summary>
        [SerializeField] [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double kt = 1500;
        [SerializeField] [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double kr = 20;
        [SerializeField] [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double bt = 3;
        [SerializeField] [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double br = 0.25;

        /// <summary>
        /// Kept in step by SetForceFactorAsync and SetSpeedFactorAsync, which assign them before
        /// forwarding.
        /// </summary>
        public double forceFactor = 1;
        public double speedFactor = 1;

        /// <summary>
        /// Radius used by Draw. The device marker turns red once it is farther than this from
        /// speedSphereCenter. The marker's size is a tenth of this value capped at 0.05, so 0.2
        /// gives 0.02.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double speedControlRadius = 0.2;
        [SerializeField]
        [HideInInspector]
        [RalmeTor.Core.Bounds(0)]
        public double speedControlAngle = 30;
        [SerializeField]
        [HideInInspector]
        public double speedControlFactor = 1;
        [SerializeField,HideInInspector]
        public bool speedControlTranslationActive = false;
        [SerializeField,HideInInspector]
        public bool speedControlRotationActive = false;

        public xde_types.haptic.button_mode buttonMode = xde_types.haptic.button_mode.DEFAULT;

        public Transform observationFrame;

        [RalmeTor.Core.ReadOnly]
        public xde.unity.math.Displacement speedSphereCenter = xde.unity.math.Displacement.identity;
        [RalmeTor.Core.ReadOnly]
        public xde.unity.math.Displacement virtuosePosition = xde.unity.math.Displacement.identity;
        [RalmeTor.Core.ReadOnly]
        public xde.unity.math.Displacement physicalPosition = xde.unity.math.Displacement.identity;

        /// <summary>
        /// Changed by RefreshIndexingMode and by SetIndexingModeAsync once its component call
        /// completes. UNKNOWN is the value when nothing has been read or no component exists.
        /// </summary>
        public VIRT_INDEXING_MODE indexingMode = VIRT_INDEXING_MODE.UNKNOWN;

        /// <summary>
        /// Draw uses its force part as a cyan line starting at the sphere center.
        /// </summary>
        [RalmeTor.Core.ReadOnly] [HideInInspector]
        public xde.unity.math.Wrench force;

        /// <summary>
        /// Define if Gizmos must be always drawned
        /// </summary>
        [SerializeField] [HideInInspector]
        public bool alwaysDrawGizmos;

        /// <summary>
        /// Values are cast directly to and from the integer the component uses, so renumbering a
        /// member changes what is sent and read; 5 has no member.
        /// </summary>
        public enum VIRT_INDEXING_MODE
        {
            UNKNOWN = -1,
            INDEXING_ALL = 0,
            INDEXING_TRANS = 1,
            INDEXING_NONE = 2,
            INDEXING_ALL_FORCE_FEEDBACK_INHIBITION = 3,
            INDEXING_TRANS_FORCE_FEEDBACK_INHIBITION = 4,
            INDEXING_ROT_FORCE_FEEDBACK_INHIBITION = 6,
            INDEXING_ROT = 7,
        };

        /// <summary>
        /// Called by Zenject after injection. A behaviour that is not enabled in the hierarchy at
        /// that moment is never registered with the component.
        /// </summary>
        [Inject]
        void Register()
        {
            if (RalmeTor.Core.XdeBehaviour.EnabledInHierarchy(this))
                m_virt.RegisterBehaviour(this);
        }

        public VirtuoseCartesian Component
        {
            get
            {
                return m_virt?.ClientComponent;
            }
        }

        public override  RalmeTor.Core.Component.IUnityComponent UnityComponent
        {
            get
            {
                return m_virt;
            }
        }

        /// <summary>
        /// -1 until the component has a client component.
        /// </summary>
        public override Int64 DeviceId
        {
            get
            {
                if (m_virt?.ClientComponent != null)
                    return m_virt.GetDeviceId();

                return -1;
            }
        }

        public delegate void AlarmHandler(RalmeTor.Core.XdeDevice.DeviceType type, int deviceId, int errorCode, bool raised);

        /// <summary>
        /// Static, so a single subscription receives alarms raised through any instance's
        /// OnAlarmRaised.
        /// </summary>
        public static event AlarmHandler AlarmRaised;
        
        public virtual void OnAlarmRaised(RalmeTor.Core.XdeDevice.DeviceType type, int deviceId, int errorCode, bool raised)
        {
            AlarmRaised?.Invoke(type, deviceId, errorCode, raised);
        }

        /// <summary>
        /// Sixteen buttons, numbered 0 to 15.
        /// </summary>
        public enum Button
        {
            Button0 = 0,
            Button1,
            Button2,
            Button3,
            Button4,
            Button5,
            Button6,
            Button7,
            Button8,
            Button9,
            Button10,
            Button11,
            Button12,
            Button13,
            Button14,
            Button15
        }

        /// <summary>
        /// Returns -1 when there is no component or client component; XdeVirtuoseMatcher treats -1
        /// as an index not yet known.
        /// </summary>
        public async Task<int> GetDeviceIndexAsync()
        {
            if (m_virt == null || m_virt.ClientComponent == null)
                return -1;

            return await m_virt.GetVirtuoseIndex();
        }

        public async Task<bool> IsConnectedAsync()
        {
            bool connected = m_virt != null && m_virt.ClientComponent != null;

            if(connected)
                connected = await m_virt.IsConnected();

            return connected;
        }

        /// <summary>
        /// async void wrapper: the caller cannot wait for completion, and exceptions are not
        /// returned to it.
        /// </summary>
        public async void ConfigureSpeedControl()
        {
            await ConfigureSpeedControlAsync();
        }

        public async Task ConfigureSpeedControlAsync()
        {
            if (m_virt != null)
                await m_virt.ConfigureSpeedControl();
        }

        public async void SetForceFactor(double forceFactor)
        {
            await SetForceFactorAsync(forceFactor);
        }

        public async Task SetForceFactorAsync(double forceFactor)
        {
            // Assigned before the null check, so the field changes even when nothing is forwarded.
            this.forceFactor = forceFactor;
            if (m_virt != null)
                await m_virt.SetForceFactor(forceFactor);
        }

        public async void SetSpeedFactor(double speedFactor)
        {
            await SetSpeedFactorAsync(speedFactor);
        }

        public async Task SetSpeedFactorAsync(double speedFactor)
        {
            this.speedFactor = speedFactor;
            if (m_virt != null)
                await m_virt.SetSpeedFactor(speedFactor);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. It defaults the
        /// observation frame to the main camera, or null if there is none.
        /// </summary>
        void Reset()
        {
            observationFrame = Camera.main?.transform;
        }

        void Update()
        {
            // Writes only on the primary client and only once an observation frame is set;
            // otherwise nothing is sent this frame.
            if(m_virt != null && m_config.isPrimary && observationFrame != null)
            {
                m_virt.Write();
            }
        }

        /// <summary>
        /// These version and info getters return an empty string when no component is injected.
        /// </summary>
        public async Task<string> GetVersionAsync()
        {
            return m_virt != null ? await m_virt.GetVersion() : "";
        }

        public async Task<string> GetControllerVersionAsync()
        {
            return m_virt != null ? await m_virt.GetControllerVersion() : "";
        }

        public async Task<string> GetDeviceInfoAsync()
        {
            return m_virt != null ? await m_virt.GetDeviceInfo() : "";
        }

        /// <summary>
        /// The buttons vector passed by ref is left untouched when there is no component.
        /// </summary>
        public void GetButtons(ref xde_types.vector_int buttons)
        {
            if(m_virt != null)
                m_virt.GetButtons(ref buttons);
        }

        public async void SetGains(double kt, double kr, double bt, double br)
        {
            await SetGainsAsync(kt, kr, bt, br);
        }

        public async Task SetGainsAsync(double kt, double kr, double bt, double br)
        {
            this.kt = kt;
            this.kr = kr;
            this.bt = bt;
            this.br = br;
            if (m_virt != null)
                await m_virt.SetGains(kt, kr, bt, br);
        }

        public async void GetGains()
        {
            await GetGainsAsync();
        }

        /// <summary>
        /// Reads the first four entries of the returned gains, in the order kt, kr, bt, br.
        /// </summary>
        public async Task GetGainsAsync()
        {
            if (m_virt == null)
                return;

            xde_types.vector_double gains = await m_virt.GetGains();
            kt = gains.data[0];
            kr = gains.data[1];
            bt = gains.data[2];
            br = gains.data[3];
        }

        /// <summary>
        /// Logs the axis count, which is 0 when no component is injected.
        /// </summary>
        public async void GetNBAxes()
        {
            int result = await GetNBAxesAsync();
            UnityEngine.Debug.Log("GetNBAxes " + result);
        }

        public async Task<int> GetNBAxesAsync()
        {
            return m_virt != null ? await m_virt.GetNBAxes() : 0;
        }

        public async void ForceShiftButton(bool value)
        {
            await ForceShiftButtonAsync(value);
        }

        public async Task ForceShiftButtonAsync(bool value)
        {
            if (m_virt != null)
                await m_virt.ForceShiftButton(value);
        }

        public async void RefreshIndexingMode()
        {
            indexingMode = await GetIndexingModeAsync();
        }

        public async Task<VIRT_INDEXING_MODE> GetIndexingModeAsync()
        {
            // The component's integer is cast without a range check, so a number outside the enum
            // yields an unnamed value.
            return m_virt != null ? (VIRT_INDEXING_MODE)await m_virt.GetIndexingMode() : VIRT_INDEXING_MODE.UNKNOWN;
        }

        public async void SetIndexingMode(VIRT_INDEXING_MODE value)
        {
            await SetIndexingModeAsync(value);
        }

        public async Task SetIndexingModeAsync(VIRT_INDEXING_MODE value)
        {
            // Rejects UNKNOWN and any number outside the enum, such as 5, by logging an error and
            // returning. The field is not changed in that case.
            if(value == VIRT_INDEXING_MODE.UNKNOWN || !Enum.IsDefined(typeof(VIRT_INDEXING_MODE), value))
            {
                Debug.LogError("Invalid value");
                return;
            }

            if (m_virt != null)
            {
                await m_virt.SetIndexingMode((int)value);
                indexingMode = value;
            }
        }

        /// <summary>
        /// Maps alarm codes to names: 0 to 4 for general alarms, 100 to 113 for axis bounds and 200
        /// to 207 for motors. Any other value gives an empty string.
        /// </summary>
        public static string GetAlarmMessage(int value)
        {
            switch (value)
            {
                case 0:
                    return "VIRT_ALARM_OVERHEAT";
                case 1:
                    return "VIRT_ALARM_SATURATE";
                case 2:
                    return "VIRT_ALARM_CALLBACK_OVERRUN";
                case 3:
                    return "VIRT_ALARM_ERROR_POSITION";
                case 4:
                    return "VIRT_ALARM_LOW_BATTERY";
                case 100:
                    return "VIRT_BOUND_LEFT_AXE_1";
                case 101:
                    return "VIRT_BOUND_RIGHT_AXE_1";
                case 102:
                    return "VIRT_BOUND_SUP_AXE_2";
                case 103:
                    return "VIRT_BOUND_INF_AXE_2";
                case 104:
                    return "VIRT_BOUND_SUP_AXE_3";
                case 105:
                    return "VIRT_BOUND_INF_AXE_3";
                case 106:
                    return "VIRT_BOUND_LEFT_AXE_4";
                case 107:
                    return "VIRT_BOUND_RIGHT_AXE_4";
                case 108:
                    return "VIRT_BOUND_SUP_AXE_5";
                case 109:
                    return "VIRT_BOUND_INF_AXE_5";
                case 110:
                    return "VIRT_BOUND_LEFT_AXE_6";
                case 111:
                    return "VIRT_BOUND_RIGHT_AXE_6";
                case 112:
                    return "VIRT_BOUND_INF_AXE_2_3";
                case 113:
                    return "VIRT_BOUND_SUP_AXE_2_3";
                case 200:
                    return "VIRT_BREAKDOWN_MOTOR_1";
                case 201:
                    return "VIRT_BREAKDOWN_MOTOR_2";
                case 202:
                    return "VIRT_BREAKDOWN_MOTOR_3";
                case 203:
                    return "VIRT_BREAKDOWN_MOTOR_4";
                case 204:
                    return "VIRT_BREAKDOWN_MOTOR_5";
                case 205:
                    return "VIRT_BREAKDOWN_MOTOR_6";
                case 206:
                    return "VIRT_BREAKDOWN_MOTOR_7";
                case 207:
                    return "VIRT_BREAKDOWN_MOTOR_8";
            }

            return "";
        }

        /// <summary>
        /// With alwaysDrawGizmos set, gizmos are drawn even when the object is not selected. The
        /// two callbacks test opposite conditions, so Draw never runs twice when Unity calls both
        /// for a selected object.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (alwaysDrawGizmos)
                Draw();
        }

        public void OnDrawGizmosSelected()
        {
            if (!alwaysDrawGizmos)
                Draw();
        }

        /// <summary>
        /// Saves and restores Gizmos.color. Only the translation flag adds the wire sphere at
        /// speedSphereCenter and the marker at virtuosePosition; the rotation flag on its own adds
        /// nothing.
        /// </summary>
        private void Draw()
        {
            var color = Gizmos.color;

            var virtuoseSphereCenter = speedSphereCenter.position;

            if (speedControlTranslationActive || speedControlRotationActive)
            {
                var pos = virtuosePosition.position;
                if (speedControlTranslationActive)
                {
                    Gizmos.color = Color.yellow;
                    Gizmos.DrawWireSphere(virtuoseSphereCenter, (float)speedControlRadius);
                    // Example: with radius 0.2, a device 0.25 from the center is drawn red, and
                    // one 0.1 away is drawn green.
                    Gizmos.color = (virtuoseSphereCenter - pos).magnitude > speedControlRadius ? Color.red : Color.green;
                    Gizmos.DrawSphere(virtuosePosition.position, Math.Min(0.05f, (float)speedControlRadius / 10));
                }
            }

            Gizmos.color = Color.cyan;
            // The force line starts at the sphere center, not at the device position, and is drawn
            // whatever the speed-control flags are.
            Gizmos.DrawLine(virtuoseSphereCenter, virtuoseSphereCenter + force.force);

            Gizmos.color = color;
        }
    }
}
