/*
 * Bridges a Unity haptic-device behaviour to its client component. Create and Configure copy the
 * scene timestep, the address, the gains and the speed-control and force settings into the client,
 * and Destroy clears the cached index, the connection flag and the button and alarm history. Each
 * Read polls buttons, alarms, force, the speed-sphere centre, the state and the physical position
 * into the behaviour. It compares buttons and alarms with the previous poll to fire press, release
 * and alarm raise or clear callbacks, and Write pushes the observation frame back. The async
 * methods forward one-off queries and settings to the client, and most of them return a neutral
 * value or do nothing when there is no client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Component;

using xde.client.core;
using xde.client.haptic;
using xde.unity.math;

using xde_types;

namespace RalmeTor.Haptic.Component {
public class UCVirtuose :
    UnityComponent<VirtuoseCartesian, XdeVirtuose>, IDeviceComponent {

    /// <summary>
    /// Cached device index, where -1 means not fetched yet; the button and alarm callbacks receive
    /// this field as it stands, so they get -1 until GetVirtuoseIndex has been awaited while the
    /// simulation is active.
    /// </summary>
    private int virtuoseIndex = -1;

    private vector_int buttons         = new vector_int();
    /// <summary>
    /// Button values as of the last reported change, compared with buttons to detect edges; while
    /// it has no data list, the next poll only seeds it.
    /// </summary>
    private vector_int previousButtons = new vector_int();
    /// <summary>
    /// Shared alarm buffer, filled by both Read and UpdateAlarms.
    /// </summary>
    private vector_int alarms          = new vector_int();
    private pair_Displacementd_Twistd state =
        new pair_Displacementd_Twistd();

    /// <summary>
    /// Filled only while readExtraData is set; Read converts the joint values to degrees.
    /// </summary>
    private vector_double articularData = new vector_double();
    private vector_double additionalData = new vector_double();
    private vector_double analogicData = new vector_double();
    private vector_double adcData = new vector_double();

    private bool isConnected = false;

    /// <summary>
    /// Alarm codes seen on the previous poll; SendAlarms compares against it and then replaces its
    /// contents.
    /// </summary>
    private List<int> previousAlarms = new List<int> ();

    // data logging options
    public bool readExtraData = false;

    // ~~~~~ IDeviceComponent //////////////////////////////////////////////
    public long GetDeviceId() {
        // Returns -1 unless a manager exists and the simulation is active, so the id is only ever
        // asked of a running client.
        if ( m_manager == null ||
            m_manager.SimulationState != SIMULATION_STATE.ACTIVE) {
            return -1;
        }
        return m_icc.getId();
    }

    // ~~~~~ UnityComponent ////////////////////////////////////////////////
    public override void Create() {
        base.Create();

        XdeScene scene = UnityEngine.Object.FindObjectOfType<XdeScene>();
        m_icc.p_timestep = scene.timeStep;
        m_icc.p_address  = m_behaviour.address;

        isConnected = false;
    }

    public override void Configure() {
        // Appending the instance id keeps client names distinct for objects with the same name,
        // e.g. object Arm with id 1234 gives Arm_virt_1234.
        m_icc.p_name =
            (this.m_behaviour.name) + "_virt" +
            "_" + this.m_behaviour.GetInstanceID ();

        // The base frame has no translation; its rotation comes from baseFrame read as Euler
        // angles in degrees.
        m_icc.p_baseframe = new Displacementd (new Vector3d (),
            Quaterniond.CastAndNormalize (
                Quaternion.Euler (this.m_behaviour.baseFrame)));

        m_icc.p_button_mode = m_behaviour.buttonMode;

        m_icc.p_kr = m_behaviour.kr;
        m_icc.p_kt = m_behaviour.kt;
        m_icc.p_br = m_behaviour.br;
        m_icc.p_bt = m_behaviour.bt;

        m_icc.p_wait_for_feedback = m_behaviour.waitForFeedback;

        m_icc.p_force_factor = m_behaviour.forceFactor;
        m_icc.p_speed_factor = m_behaviour.speedFactor;
        m_icc.p_speed_control_translation_active =
                    m_behaviour.speedControlTranslationActive;
        m_icc.p_speed_control_rotation_active =
                    m_behaviour.speedControlRotationActive;
        // The inspector angle is in degrees and the client takes radians: 30 degrees becomes about
        // 0.524.
        m_icc.p_speed_control_angle =
                    m_behaviour.speedControlAngle *
                    Mathf.Deg2Rad;
        m_icc.p_speed_control_factor = m_behaviour.speedControlFactor;
        m_icc.p_speed_control_radius = m_behaviour.speedControlRadius;

        m_icc.master = m_behaviour.master != null ?
            (m_behaviour.master.UnityComponent as
             UCVirtuose).ClientComponent : null;
    }

    public override void Destroy() {
        // Resetting the history makes the next run start fresh: the first button poll only
        // reseeds, and every alarm on the first poll is reported as new.
        virtuoseIndex = -1;
        previousAlarms = new List<int> ();
        previousButtons = new vector_int ();
        isConnected = false;

        base.Destroy ();
    }


    // ~~~~~ Client methods ////////////////////////////////////////////////
    public async Task<int> GetVirtuoseIndex() {
        // The index is fetched once and cached, so later calls skip the round trip.
        if (virtuoseIndex == -1 && m_icc != null && m_manager != null &&
            m_manager.SimulationState == SIMULATION_STATE.ACTIVE) {

            virtuoseIndex = await m_icc.call_get_indexAsync();
        }
        return virtuoseIndex;
    }

    public async Task<bool> IsConnected() {
        // Only a false result is queried again, so once a connection is reported the flag stays
        // true until Destroy.
        if (isConnected == false) {
            isConnected = m_icc != null && await m_icc.call_is_connectedAsync();
        }

        return isConnected;
    }

    public async Task ConfigureSpeedControl() {
        if ( m_icc == null) {
            return;
        }

        await m_icc.call_set_speed_controlAsync (
            m_behaviour.speedControlTranslationActive,
            m_behaviour.speedControlRotationActive,
            m_behaviour.speedControlRadius,
            m_behaviour.speedControlAngle * Mathf.Deg2Rad,
            m_behaviour.speedControlFactor);
    }


    public async Task SetForceFactor (double forceFactor) {
        if ( m_icc == null) {
            return;
        }
        await m_icc.call_set_force_factorAsync (forceFactor);
    }

    public async Task SetSpeedFactor (double speedFactor) {
        if ( m_icc == null) {
            return;
        }
        await m_icc.call_set_speed_factorAsync (speedFactor);
    }

    public override void Read() {
        if ( m_icc == null) {
            return;
        }

        // Buttons and alarms are compared only when the client filled a data list; otherwise the
        // stored history stays as it was and no callback fires.
        m_icc.read_buttons (ref buttons);

        if ( buttons.data != null) {
            UpdateButtons (ref buttons);
        }

        m_icc.read_alarms (ref alarms);
        if ( alarms.data != null) {
            SendAlarms (ref alarms);
        }

        m_icc.read_force (ref m_behaviour.force);

        Displacementd dTmp = Displacementd.identity;
        m_icc.read_sphere_position (ref dTmp);

        m_behaviour.speedSphereCenter = dTmp;

        m_icc.read_state (ref state);

        // Only the displacement half of the state reaches the behaviour; the twist stays in state.
        m_behaviour.virtuosePosition = state.first;

        m_icc.read_physical_position (ref dTmp);

        m_behaviour.physicalPosition = dTmp;

        // The optional joint, additional, analog and ADC reads are skipped unless readExtraData is
        // set, so their getters keep the last values read while it was on.
        if (readExtraData == false) {
            return;
        }
        m_icc.read_q_articular (ref articularData);
        // Joint angles arrive in radians and are stored in degrees, e.g. 1.5708 becomes 90.
        for (int i = 0; i < articularData.data.Count; ++i) {
            articularData.data[i] = articularData.data[i] * Mathf.Rad2Deg;
        }
        m_icc.read_q_additional (ref additionalData);
        m_icc.read_q_analogic (ref analogicData);
        m_icc.read_q_adc (ref adcData);
    }

    public override void Write() {
        if (m_icc != null && m_behaviour.observationFrame != null) {
            m_icc.write_observation_frame (Displacementd.FromTransformWorld
                (m_behaviour.observationFrame), false);
        }
    }

    /// <summary>
    /// The first poll with data only copies the values into previousButtons, so buttons held at
    /// startup raise no Pressed event.
    /// </summary>
    void UpdateButtons (ref vector_int buttons) {
        if (buttons.data == null || buttons.data.Capacity == 0) {
            return;
        }

        //the first time
        if (previousButtons.data == null) {
            if (buttons.data.Capacity > 0) {
                previousButtons.data = new XSMList<int> (buttons.data.Capacity);
                for (int i = 0; i < buttons.data.Count; ++i) {
                    previousButtons.data.Add (buttons.data[i]);
                }
            }
            return;
        }
        // At most 16 buttons are tracked. Pressed fires on a positive value after a non-positive
        // one, Released fires on zero after a non-zero value, and previousButtons changes only
        // when an event fires. For example, previous 0 and current 1 fires Pressed and stores 1,
        // while a negative value fires nothing.
        int min = Mathf.Min (16, buttons.data.Count);
        for (int i = 0; i < min; ++i) {
            if ( buttons.data[i] > 0 && previousButtons.data[i] <= 0) {
                previousButtons.data[i] = buttons.data[i];
                m_behaviour.OnButtonChanged (XdeDevice.DeviceType.VIRTUOSE,
                    virtuoseIndex, i, XdeDevice.ButtonState.Pressed);
            }
            if ( buttons.data[i] == 0 && previousButtons.data[i] != 0) {
                previousButtons.data[i] = buttons.data[i];
                m_behaviour.OnButtonChanged (XdeDevice.DeviceType.VIRTUOSE,
                    virtuoseIndex, i, XdeDevice.ButtonState.Released);
            }
        }
    }

    /// <summary>
    /// notFound is the previousAlarms list itself, so matched codes are removed as the loop goes
    /// and whatever remains has cleared. For example, with previous [3, 5] and current [5, 7], 7 is
    /// raised, 5 is removed, 3 is reported cleared, and the history becomes [5, 7].
    /// </summary>
    void SendAlarms (ref vector_int alarms_) {
        List<int> notFound = previousAlarms;
        foreach (int alarm in alarms_.data) {
            if (previousAlarms.Contains (alarm) == false) {
                m_behaviour.OnAlarmRaised (
                    XdeDevice.DeviceType.VIRTUOSE,
                    virtuoseIndex, alarm, true);
            }
            else {
                notFound.Remove (alarm);
            }
        }

        foreach (int prevAlarm in notFound) {
            m_behaviour.OnAlarmRaised (
                    XdeDevice.DeviceType.VIRTUOSE,
                    virtuoseIndex, prevAlarm, false);
        }

        previousAlarms.Clear ();
        foreach ( int alarm in alarms_.data) {
            previousAlarms.Add (alarm);
        }
    }

    /// <summary>
    /// Hands back the shared alarm buffer that Read also fills; returns false, leaving alarms_
    /// unchanged, when there is no client or no data list.
    /// </summary>
    public bool UpdateAlarms (ref vector_int alarms_) {
        if ( m_icc == null) {
            return false;
        }

        m_icc.read_alarms (ref alarms);
        if ( alarms.data != null) {
            alarms_ = alarms;
            return true;
        }
        return false;
    }

    public void GetButtons (ref vector_int buttons) {
        // shallow copy is ok
        buttons = this.buttons;
    }

    public async Task<string> GetVersion() {
        return await m_icc.call_get_versionAsync ();
    }

    public async Task<string> GetControllerVersion() {
        return await m_icc.call_get_controller_versionAsync ();
    }

    public async Task<string> GetDeviceInfo() {
        return await m_icc.call_get_device_infoAsync ();
    }

    public async Task SetGains (double kt, double kr, double bt, double br) {
        if ( m_icc == null ) {
            return;
        }
        await m_icc.call_set_gainsAsync (kt, kr, bt, br);
    }

    /// <summary>
    /// Without a client an empty gain list is returned rather than null.
    /// </summary>
    public async Task<vector_double> GetGains() {
        if ( m_icc != null ) {
            return await m_icc.call_get_gainsAsync ();
        }
        return new vector_double {
            data = new XSMList<double> ()
        };
    }

    public async Task<int> GetNBAxes() {
        if ( m_icc != null ) {
            return await m_icc.call_get_nb_axesAsync ();
        }
        // Without a client, zero axes are reported.
        return 0;
    }

    public async Task ForceShiftButton (bool value) {
        if ( m_icc != null ) {
            await m_icc.call_force_shift_buttonAsync (value);
        }
    }

    public async Task<int> GetIndexingMode() {
        if ( m_icc != null ) {
            return await m_icc.call_get_indexing_modeAsync ();
        }
        // Without a client, indexing mode -1 is reported.
        return -1;
    }

    public async Task SetIndexingMode (int value) {
        if ( m_icc != null ) {
            await m_icc.call_set_indexing_modeAsync (value);
        }
    }

    /// <summary>
    /// These getters hand out the buffers that Read fills, which are refreshed only while
    /// readExtraData is set.
    /// </summary>
    public void GetArticularPosition (ref vector_double values) {
        values = articularData;
    }

    public void GetAdditionalData (ref vector_double values) {
        values = additionalData;
    }

    public void GetAnalogicData (ref vector_double values) {
        values = analogicData;
    }

    public void GetADCData (ref vector_double values) {
        values = adcData;
    }
} // class UCVirtuose
} // namespace RalmeTor.Haptic.Component
