/*
 * Exposes a space mouse as a velocity device by delegating to the injected m_sm component, which
 * serves as both UnityComponent and DeviceComponent. After injection, Register hands this
 * behaviour to m_sm only if it is enabled in the hierarchy, and Update then asks m_sm to read once
 * per frame. Speed and mode settings are kept in public fields and pushed to m_sm when it exists,
 * so values set before injection stay only local. Each async void setter just awaits its Task
 * version, for callers that cannot await.
 */
using System;
using System.Threading.Tasks;
using Zenject;
using RalmeTor.Core.Utils;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [UnityEngine.AddComponentMenu("XDE/Device/Xde Space Mouse")]
    public class XdeSpaceMouse : XdeVelocityDevice
    {
        /// <summary>
        /// Filled by Zenject; most members below test it for null before using it.
        /// </summary>
        [Inject]
        RalmeTor.Core.Component.UCSpaceMouse m_sm;

        public bool dominatingModeOn = false;

        public override RalmeTor.Core.Component.IUnityComponent UnityComponent { get { return m_sm; } }

        public override RalmeTor.Core.Component.IVelocityDeviceComponent DeviceComponent { get { return m_sm; } }

        /// <summary>
        /// Yields -1 when m_sm or its ClientComponent is missing, so an unconnected device gets a
        /// distinct id.
        /// </summary>
        public override long DeviceId { get { return m_sm?.ClientComponent != null ? m_sm.GetDeviceId() : -1; } }

        /// <summary>
        /// Identifiants des boutons de la spacemouse (boutons physiques, T->Alt, L->Shift, R->Ctrl, F->Escape)
        /// </summary>
        public enum Button
        {
            Button1,
            Button2,
            Button3,
            Button4,
            Button5,
            Button6,
            ButtonT,
            ButtonL,
            ButtonR,
            ButtonF,
            Esc,
            Alt,
            Shift,
            Ctrl,
            Fit
        }

        #region velocity

        public double linearSpeed = 1;
        public double angularSpeed = (float)Math.PI;

        public bool rotationOn = true;
        public bool translationOn = true;

        xde_types.vector_bool previousButtons = new xde_types.vector_bool();

        #endregion

        #region device
        /// <summary>
        /// Zenject runs injected methods after field injection, so m_sm is already set when this
        /// runs.
        /// </summary>
        [Inject]
        void Register()
        {
            if (EnabledInHierarchy(this))
                m_sm.RegisterBehaviour(this);
        }

        public int DeviceIndex { get { return m_sm?.ClientComponent != null ? m_sm.GetIndex() : -1; } }

        public async Task<string> GetSpacemouseTypeAsync()
        {
            string type = "";

            // Without m_sm the result is the empty string, the same value returned when no device
            // is found, so only the log tells the two cases apart.
            if (m_sm == null)
            {
                UnityEngine.Debug.LogWarning("Spacemouse type cannot be determined before the simulations starts");
                return type;
            }

            await m_sm.RefreshSpacemouseType();
            type = m_sm.GetSpacemouseType();

            // As the logged messages state, null means the type is not yet known while the empty
            // string means no matching device; both are returned as they are after logging.
            if (type == null)
            {
                UnityEngine.Debug.LogWarning("Spacemouse type cannot be determined before the simulations starts");
                return type;
            }
            else if (type == "")
            {
                UnityEngine.Debug.LogError("Spacemouse cannot be found (not enough spacemouse plugged to the computer ?)");
                return type;
            }

            return type;
        }

        #region spacemouse spec

        public double LinearSpeed { get { return linearSpeed; } }

        public async void SetLinearSpeed(double value) { await SetLinearSpeedAsync(value); }
        /// <summary>
        /// Stores the value before forwarding, so LinearSpeed reports it even when m_sm is missing
        /// or the forward throws.
        /// </summary>
        public async Task SetLinearSpeedAsync(double value)
        {
            linearSpeed = value;
            if (m_sm != null)
            {
                await m_sm.SetLinearSpeed(linearSpeed);
            }
        }

        public double AngularSpeed { get { return angularSpeed; } }

        public async void SetAngularSpeed(double value) { await SetAngularSpeedAsync(value); }
        public async Task SetAngularSpeedAsync(double value)
        {
            angularSpeed = value;
            if (m_sm != null)
            {
                await m_sm.SetAngularSpeed(angularSpeed);
            }
        }

        public async void EnableDominatingMode(bool value) { await EnableDominatingModeAsync(value); }
        /// <summary>
        /// Unlike the speed setters, the flag is updated only after m_sm completes, so an exception
        /// from it leaves dominatingModeOn unchanged; translation and rotation follow the same
        /// order.
        /// </summary>
        public async Task EnableDominatingModeAsync(bool value)
        {
            if (m_sm != null)
            {
                await m_sm.EnableDominatingMode(value);
            }
            dominatingModeOn = value;
        }

        public async void EnableTranslation(bool value) { await EnableTranslationAsync(value); }
        public async Task EnableTranslationAsync(bool value)
        {
            if (m_sm != null)
            {
                await m_sm.EnableTranslation(value);
            }
            translationOn = value;
        }

        public async void EnableRotation(bool value) { await EnableRotationAsync(value); }
        public async Task EnableRotationAsync(bool value)
        {
            if (m_sm != null)
            {
                await m_sm.EnableRotation(value);
            }
            rotationOn = value;
        }
        #endregion

        #endregion

        /// <summary>
        /// Polls the device once per frame; nothing is read while m_sm is unset.
        /// </summary>
        void Update()
        {
            if (m_sm != null)
                m_sm.Read();
        }
    }
}
