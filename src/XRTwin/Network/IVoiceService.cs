/*
 * Declares a voice service contract with Init and Reset calls, a session started from a username
 * and channel and then stopped, and input and output device lists with selection by index. Each
 * device change event hands subscribers the whole list together with the selected device. A
 * separate enum names the states of a voice connection, from idle through login and channel join
 * to ready, reconnecting and error.
 */
using System.Collections.Generic;

namespace XRTwin.Network
{
    /// <summary>
    /// Argument to StartVoiceSession, carrying a username and a channel name.
    /// </summary>
    public struct CommsData
    {
        public string username;
        public string channel;
    }

    public interface IVoiceService
    {
        event OnInputDevicesChangedHandler OnInputDevicesChanged;
        public delegate void OnInputDevicesChangedHandler(List<CommsInputDevice> p_devices, CommsInputDevice p_selectedDevice);
        event OnOutputDevicesChangedHandler OnOutputDevicesChanged;
        public delegate void OnOutputDevicesChangedHandler(List<CommsOutputDevice> p_devices, CommsOutputDevice p_selectedDevice);

        CommsInputDevice SelectedInputDevice { get; }
        List<CommsInputDevice> InputDevices { get; }

        CommsOutputDevice SelectedOutputDevice { get; }
        List<CommsOutputDevice> OutputDevices { get; }

        void Init();
        void Reset();
        void StartVoiceSession(CommsData p_data);
        void StopVoiceSession();

        void SelectMicrophone(int p_index);
        void SelectSpeaker(int p_index);
    }

    public enum VivoxStateName
    {
        IDLE,
        INITIALIZING,
        LOGGING_IN,
        LOGGING_OUT,
        JOINING_CHANNEL,
        LEAVING_CHANNEL,
        READY_TO_TALK,
        TRY_RECONNECTING,
        ERROR,
        WAIT_AFTER_LOGIN,
        WAIT_AFTER_LOGOUT
    }
}
