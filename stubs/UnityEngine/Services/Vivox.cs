// Stand-in for the Unity Services voice and text chat package Unity.Services.Vivox (its public API; src/Unity/Services/Vivox holds only
// the native wrappers). There is no voice server: the service logs the local user in and out and lets it join and
// leave channels alone, raising the same events in the same order; as the service's answers come back from its server,
// each of these calls completes (and raises its events) on a later frame, not within the call. It carries no audio and
// offers the system's default microphone and speaker as its only devices.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Unity.Services.Vivox
{
    public enum ChatCapability { TextOnly, AudioOnly, TextAndAudio }

    public class LoginOptions
    {
        public string DisplayName { get; set; }
        public bool EnableTTS { get; set; }
    }

    public class ChannelOptions { }

    public class VivoxInputDevice { public string DeviceName { get; internal set; } public string DeviceID { get; internal set; } }
    public class VivoxOutputDevice { public string DeviceName { get; internal set; } public string DeviceID { get; internal set; } }

    public class VivoxParticipant
    {
        public string PlayerId { get; internal set; }
        public string DisplayName { get; internal set; }
        public string ChannelName { get; internal set; }
        public bool IsSelf { get; internal set; }
        public bool IsMuted { get; private set; }
        /// <summary>
        /// These are always false and 0 here, where the real service reports them from the audio it
        /// receives; the two matching participant events are never raised.
        /// </summary>
        public bool SpeechDetected { get { return false; } }
        public double AudioEnergy { get { return 0; } }

        public event Action ParticipantMuteStateChanged;
        public event Action ParticipantSpeechDetected;
        public event Action ParticipantAudioEnergyChanged;

        public void MutePlayerLocally() { if (IsMuted) return; IsMuted = true; ParticipantMuteStateChanged?.Invoke(); }
        public void UnmutePlayerLocally() { if (!IsMuted) return; IsMuted = false; ParticipantMuteStateChanged?.Invoke(); }
    }

    public class VivoxService
    {
        static VivoxService s_Instance;
        public static VivoxService Instance { get { return s_Instance ?? (s_Instance = new VivoxService()); } }

        readonly Dictionary<string, List<VivoxParticipant>> m_Channels = new Dictionary<string, List<VivoxParticipant>>();
        string m_PlayerId;
        string m_DisplayName;

        VivoxService()
        {
            AvailableInputDevices = new ReadOnlyCollection<VivoxInputDevice>(new[] { new VivoxInputDevice { DeviceName = "Default microphone", DeviceID = "default" } });
            AvailableOutputDevices = new ReadOnlyCollection<VivoxOutputDevice>(new[] { new VivoxOutputDevice { DeviceName = "Default speaker", DeviceID = "default" } });
            ActiveInputDevice = AvailableInputDevices[0];
            ActiveOutputDevice = AvailableOutputDevices[0];
        }

        public bool IsInitialized { get; private set; }
        public bool IsLoggedIn { get { return m_PlayerId != null; } }
        public ReadOnlyCollection<VivoxInputDevice> AvailableInputDevices { get; }
        public ReadOnlyCollection<VivoxOutputDevice> AvailableOutputDevices { get; }
        public VivoxInputDevice ActiveInputDevice { get; private set; }
        public VivoxOutputDevice ActiveOutputDevice { get; private set; }

        public event Action LoggedIn;
        public event Action LoggedOut;
        public event Action<VivoxParticipant> ParticipantAddedToChannel;
        public event Action<VivoxParticipant> ParticipantRemovedFromChannel;
        /// <summary>
        /// None of these five events is raised here: there is no connection to lose, and the device
        /// lists never change.
        /// </summary>
        public event Action ConnectionRecovering;
        public event Action ConnectionRecovered;
        public event Action ConnectionFailedToRecover;
        public event Action AvailableInputDevicesChanged;
        public event Action AvailableOutputDevicesChanged;

        public Task InitializeAsync() { IsInitialized = true; return Task.CompletedTask; }

        public async Task LoginAsync(LoginOptions options = null)
        {
            if (!IsInitialized) throw new InvalidOperationException("The voice service is not initialized.");
            await Task.Yield();
            if (IsLoggedIn) return;
            m_DisplayName = options?.DisplayName ?? string.Empty;
            m_PlayerId = Guid.NewGuid().ToString("N");
            LoggedIn?.Invoke();
        }

        public async Task LogoutAsync()
        {
            await Task.Yield();
            if (!IsLoggedIn) return;
            await LeaveAllChannelsAsync();
            m_PlayerId = null;
            LoggedOut?.Invoke();
        }

        public async Task JoinGroupChannelAsync(string channelName, ChatCapability chatCapability, ChannelOptions channelOptions = null)
        {
            if (!IsLoggedIn) throw new InvalidOperationException("Log in before joining a channel.");
            if (string.IsNullOrEmpty(channelName)) throw new ArgumentException("A channel needs a name.", nameof(channelName));
            await Task.Yield();
            if (m_Channels.ContainsKey(channelName)) return;
            var l_self = new VivoxParticipant { PlayerId = m_PlayerId, DisplayName = m_DisplayName, ChannelName = channelName, IsSelf = true };
            m_Channels[channelName] = new List<VivoxParticipant> { l_self };
            ParticipantAddedToChannel?.Invoke(l_self);
        }

        public async Task LeaveAllChannelsAsync()
        {
            await Task.Yield();
            var l_channels = new List<List<VivoxParticipant>>(m_Channels.Values);
            m_Channels.Clear();
            foreach (List<VivoxParticipant> l_participants in l_channels)
                foreach (VivoxParticipant l_participant in l_participants) ParticipantRemovedFromChannel?.Invoke(l_participant);
        }

        public Task SetActiveInputDeviceAsync(VivoxInputDevice device)
        {
            if (!AvailableInputDevices.Contains(device)) throw new ArgumentException("Unknown input device.", nameof(device));
            ActiveInputDevice = device;
            return Task.CompletedTask;
        }

        public Task SetActiveOutputDeviceAsync(VivoxOutputDevice device)
        {
            if (!AvailableOutputDevices.Contains(device)) throw new ArgumentException("Unknown output device.", nameof(device));
            ActiveOutputDevice = device;
            return Task.CompletedTask;
        }
    }
}
