/*
 * Runs the Vivox voice-chat state machine, whose transitions fire from flags held in one VivoxData
 * instance rather than from direct commands. Vivox service events, wired up by AddListeners, and
 * the states' init and failure events feed those flags. DataChanged and the end of the post-login
 * and post-logout waits trigger VFSMEvaluateAsync. That method evaluates the transitions, raises
 * StateChanged when the state moves and evaluates again while the new state is transitory.
 * StartVoiceSession passes the username and channel to the states that use them, and Init must run
 * before service events reach the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Vivox;
using UnityEngine;

namespace XRTwin.Network
{
    public class VivoxStateMachine :
        BaseStateMachine<VivoxState, BaseTransition<VivoxState>>
    {
        /// <summary>
        /// Holds every state built in the constructor so that GetState can find them by type and
        /// name.
        /// </summary>
        readonly List<VivoxState> m_states;
        CommsData m_commsData;
        VivoxData m_vivoxData;

        public CommsData CommsData
        {
            set
            {
                m_commsData = value;
            }
        }
        public VivoxData VivoxData
        {
            get { return m_vivoxData; }
        }

        public event Action<VivoxStateName> StateChanged;

        /// <summary>
        /// Builds the eleven states, registers the guarded transitions, starts in idle and then
        /// subscribes to the state and data events. Evaluation is started only from OnDataChanged
        /// and OnWaitEnd.
        /// </summary>
        public VivoxStateMachine()
        {
            m_states = new List<VivoxState>();
            m_vivoxData = new VivoxData();

            VivoxState l_idleState = new VivoxState (VivoxStateName.IDLE,false);
            InitializingState l_initializingState = new InitializingState(VivoxStateName.INITIALIZING, true);
            LoggingInState l_loggingInState = new LoggingInState(VivoxStateName.LOGGING_IN, m_commsData.username ,false);
            LoggingOutState l_loggingOutState = new LoggingOutState(VivoxStateName.LOGGING_OUT, false);
            JoiningChannelState l_joiningChannelState = new JoiningChannelState(VivoxStateName.JOINING_CHANNEL, m_commsData.username, false);
            LeavingChannelState l_leavingChannelState = new LeavingChannelState(VivoxStateName.LEAVING_CHANNEL, false);
            ReadyToTalkState l_readyToTalkState = new ReadyToTalkState(VivoxStateName.READY_TO_TALK, false);
            TryingReconnectState l_tryingReconnectState = new TryingReconnectState(VivoxStateName.TRY_RECONNECTING, false);
            ErrorState l_errorState = new ErrorState(VivoxStateName.ERROR, true);

            // The two waits are separate instances of the same type that differ only by name, so
            // GetState needs the name as well as the type to tell them apart.
            WaitState l_waitAfterLogin = new WaitState(VivoxStateName.WAIT_AFTER_LOGIN, 10, false);
            WaitState l_waitAfterLogout = new WaitState(VivoxStateName.WAIT_AFTER_LOGOUT, 10, false);


            m_states.Add(l_idleState);
            m_states.Add(l_initializingState);
            m_states.Add(l_loggingInState);
            m_states.Add(l_loggingOutState);
            m_states.Add(l_joiningChannelState);
            m_states.Add(l_leavingChannelState);
            m_states.Add(l_readyToTalkState);
            m_states.Add(l_tryingReconnectState);
            m_states.Add(l_errorState);
            m_states.Add(l_waitAfterLogin);
            m_states.Add(l_waitAfterLogout);

            // Most guards compare VivoxData's five flags in the order its Equals overload defines.
            // Neighbouring steps differ in one position: for example, ToLoggingInState matches
            // (true,true,false,false,false) and ToJoiningChannelState matches
            // (true,true,true,false,false), which differ only in the third flag.
            AddTransition(new BaseTransition<VivoxState>(l_idleState, l_initializingState, ToInitializeState));

            AddTransition(new BaseTransition<VivoxState>(l_initializingState, l_loggingInState, ToLoggingInState));
            AddTransition(new BaseTransition<VivoxState>(l_initializingState, l_errorState, ToErrorState));

            AddTransition(new BaseTransition<VivoxState>(l_idleState, l_loggingInState, ToLoggingInState));
            AddTransition(new BaseTransition<VivoxState>(l_idleState, l_loggingInState, ToLoggingInState));
            AddTransition(new BaseTransition<VivoxState>(l_idleState, l_loggingOutState, ToLoggingOutState));

            // Logging in is left only once IsLoggedIn is set, and the machine then passes through
            // the post-login wait instead of joining the channel directly.
            AddTransition(new BaseTransition<VivoxState>(l_loggingInState, l_waitAfterLogin, (p_from, p_to) => m_vivoxData.IsLoggedIn));
            AddTransition(new BaseTransition<VivoxState>(l_loggingInState, l_errorState, ToErrorState));


            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogin, l_joiningChannelState, ToJoiningChannelState));
            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogin, l_tryingReconnectState, ToTryingReconnectState));
            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogin, l_loggingOutState, ToLoggingOutState));
            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogin, l_errorState, ToErrorState));



            AddTransition(new BaseTransition<VivoxState>(l_joiningChannelState, l_readyToTalkState, ToReadyToTalkState));
            AddTransition(new BaseTransition<VivoxState>(l_joiningChannelState, l_tryingReconnectState, ToTryingReconnectState));
            AddTransition(new BaseTransition<VivoxState>(l_joiningChannelState, l_loggingOutState, ToLoggingOutState));
            AddTransition(new BaseTransition<VivoxState>(l_joiningChannelState, l_errorState, ToErrorState));


            AddTransition(new BaseTransition<VivoxState>(l_readyToTalkState, l_tryingReconnectState, ToTryingReconnectState));
            AddTransition(new BaseTransition<VivoxState>(l_readyToTalkState, l_leavingChannelState, ToLeavingChannelState));
            // Leaving ready-to-talk for logout uses ReadyToTalkToLogoutState, whose pattern is the
            // same as ToJoiningChannelState's, not the ToLoggingOutState pattern used from the
            // other states.
            AddTransition(new BaseTransition<VivoxState>(l_readyToTalkState, l_loggingOutState, ReadyToTalkToLogoutState));
            AddTransition(new BaseTransition<VivoxState>(l_readyToTalkState, l_errorState, ToErrorState));


            AddTransition(new BaseTransition<VivoxState>(l_leavingChannelState, l_readyToTalkState, ToReadyToTalkState));
            AddTransition(new BaseTransition<VivoxState>(l_leavingChannelState, l_tryingReconnectState, ToTryingReconnectState));
            AddTransition(new BaseTransition<VivoxState>(l_leavingChannelState, l_loggingOutState, ToLoggingOutState));
            AddTransition(new BaseTransition<VivoxState>(l_leavingChannelState, l_errorState, ToErrorState));

            AddTransition(new BaseTransition<VivoxState>(l_loggingOutState, l_errorState, ToErrorState));
            // Mirrors the login side: logout moves on only after IsLoggedIn has cleared, then
            // waits before idle or a new login.
            AddTransition(new BaseTransition<VivoxState>(l_loggingOutState, l_waitAfterLogout, (p_from, p_to) => !m_vivoxData.IsLoggedIn));


            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogout, l_idleState, ToIdleState));
            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogout, l_loggingInState, ToLoggingInState));
            // From the post-logout wait, any picture other than a clean logged-out one leads to
            // the error state.
            AddTransition(new BaseTransition<VivoxState>(l_waitAfterLogout, l_errorState, WaitLoggOutToErrorState));



            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_idleState, ToIdleState));
            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_joiningChannelState, ToJoiningChannelState));
            // Going from reconnecting straight to ready-to-talk needs both the ready-to-talk flag
            // pattern and SuccessToReconnect.
            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_readyToTalkState, TryingToReconnectToReadyToTalk));
            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_leavingChannelState, ToLeavingChannelState));
            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_loggingOutState, ToLoggingOutState));
            AddTransition(new BaseTransition<VivoxState>(l_tryingReconnectState, l_errorState, ToErrorState));


            // Error returns to idle only once no un-reset data remains. When the machine is still
            // logged in, ErrorToLogout sends it to log out first.
            AddTransition(new BaseTransition<VivoxState>(l_errorState, l_idleState, (p_to,p_from) => !m_vivoxData.AnyUnResetData()));
            AddTransition(new BaseTransition<VivoxState>(l_errorState, l_loggingOutState, ErrorToLogout));
            StartWithInitialState(l_idleState);


            // Login, logout, join and leave failures all report through the same FlagAFail handler
            // on the shared data.
            l_initializingState.Initialized += m_vivoxData.OnInitialized;
            l_loggingInState.LoginFailed += m_vivoxData.FlagAFail;
            l_loggingOutState.LogoutFailed += m_vivoxData.FlagAFail;
            l_joiningChannelState.JoinChannelFailed += m_vivoxData.FlagAFail;
            l_leavingChannelState.LeaveChannelFailed += m_vivoxData.FlagAFail;
            l_errorState.Entered += OnErrorEnter;
            l_waitAfterLogin.WaitEnded += OnWaitEnd;
            l_waitAfterLogout.WaitEnded += OnWaitEnd;
            m_vivoxData.DataChanged += OnDataChanged;
        }

        #region FSM TRANSITIONS
        /// <summary>
        /// Idle accepts either every flag false or only the first flag true, so a machine that has
        /// already initialized can go back to idle.
        /// </summary>
        private bool ToIdleState(VivoxState p_from, VivoxState p_to)
        => (m_vivoxData.Equals(false, false, false, false, false) || m_vivoxData.Equals(true, false, false, false, false)); 

        private bool ToInitializeState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.Equals(false, true, false, false, false));

        private bool ToLoggingInState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.Equals(true, true, false, false, false));
  
        private bool ToJoiningChannelState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.Equals(true, true, true, false, false)); //from tryingToReconnect also if a disconnection occur before 

   

        private bool ToReadyToTalkState(VivoxState p_from, VivoxState p_to) //also from try to reconnect
            => (m_vivoxData.Equals(true, true, true, true, false));


        private bool ToLeavingChannelState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.Equals(true, false, true, true, false));

        private bool ToLoggingOutState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.Equals(true, false, true, false, false));

        private bool ToTryingReconnectState(VivoxState p_from, VivoxState p_to)
            => (m_vivoxData.TryingToReconnect);

        /// <summary>
        /// Error is taken when a voice session is requested before initialization, when the data
        /// says in channel or reconnecting while not logged in, or when an action has failed. For
        /// example, ActionFailed being true is enough on its own.
        /// </summary>
        private bool ToErrorState(VivoxState p_from, VivoxState p_to) 
            => ((m_vivoxData.RequestVoiceSession && !m_vivoxData.IsInitialized) 
                 || (!m_vivoxData.IsLoggedIn && m_vivoxData.IsInChannel) || 
             (!m_vivoxData.IsLoggedIn && m_vivoxData.TryingToReconnect) || m_vivoxData.ActionFailed);

        /// <summary>
        /// The ternary returns false only for the clean logged-out picture: initialized, not logged
        /// in, not in channel, no failure, no reconnect success and not reconnecting. Any other
        /// combination returns true.
        /// </summary>
        private bool WaitLoggOutToErrorState(VivoxState p_from, VivoxState p_to)
            => m_vivoxData.IsInitialized && !m_vivoxData.IsLoggedIn && !m_vivoxData.IsInChannel && !m_vivoxData.ActionFailed
             && !m_vivoxData.SuccessToReconnect && !m_vivoxData.TryingToReconnect ? false : true;
        public bool ErrorToLogout(VivoxState p_from, VivoxState p_to) => m_vivoxData.IsLoggedIn;
        #endregion
        private bool ReadyToTalkToLogoutState(VivoxState p_from, VivoxState p_to) => m_vivoxData.Equals(true, true, true, false, false);
        private bool TryingToReconnectToReadyToTalk(VivoxState p_from, VivoxState p_to) => ToReadyToTalkState(p_from, p_to) && m_vivoxData.SuccessToReconnect;
        #region FSM LOGIC
        /// <summary>
        /// Data is reset only when the machine is logged out; while it is still logged in the flags
        /// are kept, so ErrorToLogout can fire and log out first.
        /// </summary>
        private void OnErrorEnter()
        {
            if(!m_vivoxData.IsLoggedIn ) m_vivoxData.Reset();
        }



        private void OnWaitEnd() => VFSMEvaluateAsync();

        /// <summary>
        /// Every data change starts a fresh evaluation, and the log line prints the whole data
        /// object.
        /// </summary>
        private void OnDataChanged(VivoxData p_data)
        {
            Debug.Log("DATA CHANGED : " + m_vivoxData);
            VFSMEvaluateAsync();
        }




        /// <summary>
        /// Returns null when no state of type T has that name; for T = WaitState, the name chooses
        /// between WAIT_AFTER_LOGIN and WAIT_AFTER_LOGOUT.
        /// </summary>
        public T GetState<T>(VivoxStateName p_stateName) where T : VivoxState
        {
            return m_states.OfType<T>().FirstOrDefault(s => s.StateName == p_stateName);
        }

        /// <summary>
        /// The state is captured before evaluating, so StateChanged fires only when the state
        /// actually moved. When the new state is transitory, evaluation runs again at once instead
        /// of waiting for the next DataChanged or WaitEnded.
        /// </summary>
        private async Task VFSMEvaluateAsync()
        {
            var l_tempState = CurrentState;

            await EvaluateAsync();

            if (CurrentState != l_tempState)
            {
                StateChanged?.Invoke(CurrentState.StateName);
            }

            if (CurrentState.IsTransitory)
            {
                await VFSMEvaluateAsync();
            }
        }

        /// <summary>
        /// The username and channel are pushed into the login and join states before
        /// OnStartVoiceSession is called, so they are in place for any evaluation that call leads
        /// to.
        /// </summary>
        public void StartVoiceSession(CommsData p_data)
        {
            CommsData = p_data;

            var l_logginInState = GetState<LoggingInState>(VivoxStateName.LOGGING_IN);
            if (l_logginInState != null)
            {
                l_logginInState.UserName = p_data.username;
            }

            var l_joinChannel = GetState<JoiningChannelState>(VivoxStateName.JOINING_CHANNEL);
            if (l_joinChannel != null)
            {

                l_joinChannel.Channel = p_data.channel;
            }

            VivoxData.OnStartVoiceSession();
        }

        /// <summary>
        /// Only notifies the shared data; the machine reacts to it solely through the transition
        /// guards.
        /// </summary>
        public void StopVoiceSession()
        {
            VivoxData.OnStopVoiceSession();
        }


        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Init only subscribes. Calling it again without RemoveListeners subscribes every handler
        /// a second time, because C# events keep duplicate handlers.
        /// </summary>
        public void Init()
        {
            AddListeners();
        }

        /// <summary>
        /// Routes the service's login, logout, participant and connection-recovery events into the
        /// shared VivoxData handlers.
        /// </summary>
        public void AddListeners()
        {
            Unity.Services.Vivox.VivoxService.Instance.LoggedIn += m_vivoxData.OnLoggedIn;
            Unity.Services.Vivox.VivoxService.Instance.LoggedOut += m_vivoxData.OnLoggedOut;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantAddedToChannel += m_vivoxData.OnParticipantAddedToChannel;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantRemovedFromChannel += m_vivoxData.OnParticipantRemovedFromChannel;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionFailedToRecover += m_vivoxData.OnConnectionFailedToRecover;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionRecovered += m_vivoxData.OnConnectionRecovered;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionRecovering += m_vivoxData.OnConnectionRecovering;
        }

        /// <summary>
        /// Mirrors AddListeners handler for handler, so each subscription made there is undone.
        /// </summary>
        public void RemoveListeners()
        {
            Unity.Services.Vivox.VivoxService.Instance.LoggedIn -= m_vivoxData.OnLoggedIn;
            Unity.Services.Vivox.VivoxService.Instance.LoggedOut -= m_vivoxData.OnLoggedOut;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantAddedToChannel -= m_vivoxData.OnParticipantAddedToChannel;
            Unity.Services.Vivox.VivoxService.Instance.ParticipantRemovedFromChannel -= m_vivoxData.OnParticipantRemovedFromChannel;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionFailedToRecover -= m_vivoxData.OnConnectionFailedToRecover;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionRecovered -= m_vivoxData.OnConnectionRecovered;
            Unity.Services.Vivox.VivoxService.Instance.ConnectionRecovering -= m_vivoxData.OnConnectionRecovering;
        }
        #endregion
    }
}
