/*
 * Adapts the Unity Vivox SDK to the program's voice interfaces: VivoxUser wraps one SDK
 * participant, VivoxService exposes sessions, devices and join/leave notices, and the VivoxState
 * subclasses are the steps the state machine walks through. Init only hooks InitializeVivox to the
 * INITIALIZING state's Entered event. When that state is entered, the machine is initialized and
 * the SDK participant and device events are attached; Reset detaches them again. Login and channel
 * join run inside their states' entry and report errors through events instead of exceptions,
 * while WaitState raises WaitEnded after a fixed delay.
 */
using Unity.Services.Vivox;
using UnityEngine;
using System;
using System.Linq;

namespace XRTwin.Network {

    //=================================================================================
    public class VivoxUser : IVoiceUser
    {
        /// <summary>
        /// Every property reads straight from this participant, so values are live rather than
        /// captured at construction.
        /// </summary>
        readonly VivoxParticipant m_vivoxParticipant;
        public event Action AudioEnergyChanged;
        public event Action<bool> IsSpeakingChanged;

        public string Id => m_vivoxParticipant.PlayerId;
        public string Name => m_vivoxParticipant.DisplayName;
        public bool IsSpeaking => m_vivoxParticipant.SpeechDetected;
        public bool IsMuted => m_vivoxParticipant.IsMuted;
        public bool IsSelf => m_vivoxParticipant.IsSelf;
        public double AudioEnergy => m_vivoxParticipant.AudioEnergy;

        public VivoxUser(VivoxParticipant p_participant)
        {
            m_vivoxParticipant = p_participant;
            // The SDK events are forwarded as this object's own events, and for speech the current
            // SpeechDetected value is passed along.
            m_vivoxParticipant.ParticipantAudioEnergyChanged += OnAudioEnergyChanged;
            m_vivoxParticipant.ParticipantSpeechDetected += OnIsSpeakingChanged;
        }

        public void MutePlayerLocally() {
            m_vivoxParticipant.MutePlayerLocally();
        }

        public void UnmutePlayerLocally() {
            m_vivoxParticipant.UnmutePlayerLocally();
        }

        void OnAudioEnergyChanged(){
            AudioEnergyChanged?.Invoke();
        }

        void OnIsSpeakingChanged() {
            IsSpeakingChanged?.Invoke(IsSpeaking);
        }

        /// <summary>
        /// Detaches the two handlers attached in the constructor when the wrapper is finalized.
        /// </summary>
        ~VivoxUser(){
            m_vivoxParticipant.ParticipantAudioEnergyChanged -= OnAudioEnergyChanged;
            m_vivoxParticipant.ParticipantSpeechDetected -= OnIsSpeakingChanged;
        }
    
    }
    //=================================================================================
    public class VivoxService : IVoiceService
    {  

        /// <summary>
        /// Callbacks supplied at construction; each one receives a new VivoxUser per SDK event.
        /// </summary>
        System.Action<IVoiceUser> m_userJoined;
        System.Action<IVoiceUser> m_userLeft;

        private VivoxStateMachine m_voiceStateMachine;

        /// <summary>
        /// Reads the machine's current state on each access, and the event below forwards add and
        /// remove directly to the machine's StateChanged.
        /// </summary>
        public VivoxStateName VivoxState => m_voiceStateMachine.CurrentState.StateName;
        public event Action<VivoxStateName> VivoxStateChanged{
            add {
                m_voiceStateMachine.StateChanged += value;
            }
            remove {
                m_voiceStateMachine.StateChanged -= value;
            }
        }

        public VivoxService(System.Action<IVoiceUser> p_userJoined, System.Action<IVoiceUser> p_userLeft) {
            m_userJoined = p_userJoined;
            m_userLeft = p_userLeft;
            m_voiceStateMachine = new VivoxStateMachine();
        }

        public event IVoiceService.OnInputDevicesChangedHandler OnInputDevicesChanged;
        public event IVoiceService.OnOutputDevicesChangedHandler OnOutputDevicesChanged;

        /// <summary>
        /// Device properties build new objects on every read and map only device names;
        /// InputDevices keeps the SDK order, which is the order SelectMicrophone indexes into.
        /// </summary>
        public CommsInputDevice SelectedInputDevice => new CommsInputDevice()
        {
            name = Unity.Services.Vivox.VivoxService.Instance.ActiveInputDevice.DeviceName
        };
        public System.Collections.Generic.List<CommsInputDevice> InputDevices => Unity.Services.Vivox.VivoxService.Instance.AvailableInputDevices.Select(p_device => new CommsInputDevice()
        {
            name = p_device.DeviceName
        }).ToList();

        public CommsOutputDevice SelectedOutputDevice => new CommsOutputDevice()
        {
            name = Unity.Services.Vivox.VivoxService.Instance.ActiveOutputDevice.DeviceName
        };
        public System.Collections.Generic.List<CommsOutputDevice> OutputDevices => Unity.Services.Vivox.VivoxService.Instance.AvailableOutputDevices.Select(p_device => new CommsOutputDevice()
        {
            name = p_device.DeviceName
        }).ToList();

        /// <summary>
        /// Only subscribes InitializeVivox to the INITIALIZING state's entry; nothing else happens
        /// until the machine enters that state.
        /// </summary>
        public async void Init()
        {
            m_voiceStateMachine.GetState<InitializingState>(VivoxStateName.INITIALIZING).Entered += InitializeVivox;
        }

        /// <summary>
        /// Runs on each entry into INITIALIZING and attaches the SDK handlers after the machine's
        /// Init.
        /// </summary>
        private async void InitializeVivox() {
            m_voiceStateMachine.Init();
            Unity.Services.Vivox.VivoxService.Instance.ParticipantAddedToChannel += OnParticipantAddedToChannel;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantRemovedFromChannel += OnParticipantRemovedFromChannel;
            Unity.Services.Vivox.VivoxService.Instance.AvailableInputDevicesChanged += NotifyInputDevicesChanged;
            Unity.Services.Vivox.VivoxService.Instance.AvailableOutputDevicesChanged += NotifyOutputDevicesChanged;
        }

        /// <summary>
        /// Undoes what InitializeVivox attached: the machine's listeners and the four SDK handlers.
        /// </summary>
        public void Reset()
        {
            m_voiceStateMachine.RemoveListeners();
            Unity.Services.Vivox.VivoxService.Instance.ParticipantAddedToChannel -= OnParticipantAddedToChannel;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantRemovedFromChannel -= OnParticipantRemovedFromChannel;
            Unity.Services.Vivox.VivoxService.Instance.AvailableInputDevicesChanged -= NotifyInputDevicesChanged;
            Unity.Services.Vivox.VivoxService.Instance.AvailableOutputDevicesChanged -= NotifyOutputDevicesChanged;
        }

        public void StartVoiceSession(CommsData p_data)
        {
            m_voiceStateMachine.StartVoiceSession(p_data);
        }

        public void StopVoiceSession()
        {
            m_voiceStateMachine.StopVoiceSession();
        }

        public void SelectMicrophone(int p_index)
        {
            // p_index must be a valid position in the SDK's current input list, which matches
            // InputDevices; the async switch is not awaited, so the method returns without waiting
            // for it.
            VivoxInputDevice device = Unity.Services.Vivox.VivoxService.Instance.AvailableInputDevices[p_index];
            Unity.Services.Vivox.VivoxService.Instance.SetActiveInputDeviceAsync(device);
        }

        public void SelectSpeaker(int p_index)
        {
            VivoxOutputDevice device = Unity.Services.Vivox.VivoxService.Instance.AvailableOutputDevices[p_index];
            Unity.Services.Vivox.VivoxService.Instance.SetActiveOutputDeviceAsync(device);
        }

        private void OnParticipantAddedToChannel(VivoxParticipant p_participant)
        {
            // A fresh wrapper is made for each event, so the object passed on leave is not the one
            // passed on join, and consumers must match users by Id.
            m_userJoined?.Invoke(new VivoxUser(p_participant));
        }

        private void OnParticipantRemovedFromChannel(VivoxParticipant p_participant)
        {
            m_userLeft?.Invoke(new VivoxUser(p_participant));
        }

        private void NotifyInputDevicesChanged(){
            // Listeners receive a newly built list plus the active device, both read at the moment
            // of the change.
            OnInputDevicesChanged?.Invoke(InputDevices, SelectedInputDevice);
        }

        private void NotifyOutputDevicesChanged(){
            OnOutputDevicesChanged?.Invoke(OutputDevices, SelectedOutputDevice);
        }

        

    }


    //=================================================================================
    public class VivoxState : BaseState
    {
        public VivoxStateName StateName { get; }
        /// <summary>
        /// Set once at construction; this class only stores the flag.
        /// </summary>
        public bool IsTransitory { get; }

        public VivoxState(VivoxStateName p_stateName, bool p_isTransitory = false)
        {
            StateName = p_stateName;
            IsTransitory = p_isTransitory;
        }

        public override async System.Threading.Tasks.Task OnEnterAsync()
        {
            Debug.Log("[XRTwin::VivoxState] " + StateName + " entered.");
            base.OnEnterAsync();
        }

        public override async System.Threading.Tasks.Task OnExitAsync()
        {
            Debug.Log("[XRTwin::VivoxState] " + StateName + " exited.");
            base.OnExitAsync();
        }
    }

    
    //=================================================================================
    public class LoggingInState : VivoxState
    {
        string m_username;

        /// <summary>
        /// Allows changing the name after construction; the new value is used on the next entry.
        /// </summary>
        public string UserName { set { m_username = value; } }

        public event Action LoginFailed;

        public LoggingInState(VivoxStateName p_stateName, string p_username, bool p_isTransitory = false) : base(p_stateName, p_isTransitory) {
            m_username = p_username;
        }

        public override async System.Threading.Tasks.Task OnEnterAsync()
        {
            // Login is started without waiting for it, so the base entry runs while the login may
            // still be pending, and failures arrive later through LoginFailed.
            Login();
            base.OnEnterAsync();
        }

        public async System.Threading.Tasks.Task Login()
        {
            LoginOptions options = new LoginOptions()
            {
                DisplayName = m_username,
                EnableTTS = false
            };
            try {
                await Unity.Services.Vivox.VivoxService.Instance.LoginAsync(options);
            }
            catch (Exception e) {
                // The event fires before the warning is logged, and the exception itself is not
                // passed to listeners.
                LoginFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }
    }

    //=================================================================================

    public class JoiningChannelState : VivoxState
    {
        string m_channel;

        /// <summary>
        /// Lets the channel name change between entries; it is read when the join starts.
        /// </summary>
        public string Channel { set { m_channel = value; } }
        
        public event Action JoinChannelFailed;

        public JoiningChannelState(VivoxStateName p_stateName, string p_channel, bool p_isTransitory = false) : base(p_stateName, p_isTransitory) {
            m_channel = p_channel;
        }

        public override async System.Threading.Tasks.Task OnEnterAsync()
        {
            // Same pattern as login: the join runs unawaited and failures surface through
            // JoinChannelFailed.
            JoinChannel();
            base.OnEnterAsync();
        }

        async System.Threading.Tasks.Task JoinChannel()
        {
            try {
                // Passes ChatCapability.AudioOnly with no channel options.
                await Unity.Services.Vivox.VivoxService.Instance.JoinGroupChannelAsync(m_channel, ChatCapability.AudioOnly, null);
            }
            catch (Exception e){
                JoinChannelFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }
    }

    public class WaitState : VivoxState
    {
        int m_milisecondToWait;

        public event Action WaitEnded;

        public WaitState(VivoxStateName p_stateName, int p_milisecondToWait, bool p_isTransitory = false) : base(p_stateName, p_isTransitory) {
            m_milisecondToWait = p_milisecondToWait;
        }

        public override async System.Threading.Tasks.Task OnEnterAsync()
        {
            // Here the base entry runs first, and the timer is started afterwards without waiting
            // for it.
            base.OnEnterAsync();
            Wait(m_milisecondToWait);
        }

        async System.Threading.Tasks.Task Wait(int milliseconds)
        {
            // WaitEnded fires about m_milisecondToWait ms after entry, so 2000 gives roughly two
            // seconds and 0 fires at once.
            await System.Threading.Tasks.Task.Delay(milliseconds);
            WaitEnded?.Invoke();
        }
    }


}
