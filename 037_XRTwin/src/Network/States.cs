using System.Threading.Tasks;
using Unity.Services.Bellelia;
using UnityEngine;

namespace XRTwin.Network
{
    public class InitializingState : BelleliaState
    {

        public event System.Action Initialized;

        public InitializingState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {

        }

        /// <summary>
        /// Initialized is raised only after InitializeAsync completes. If that call throws, the
        /// exception leaves this method and Initialized is not raised.
        /// </summary>
        public override async Task OnEnterAsync()
        {
            await Unity.Services.Bellelia.BelleliaService.Instance.InitializeAsync();
            base.OnEnterAsync();

            Initialized?.Invoke();
        }


    }
    public class LoggingOutState : BelleliaState
    {

        public event System.Action LogoutFailed;

        public LoggingOutState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

        public override async Task OnEnterAsync()
        {
            Logout();
            base.OnEnterAsync();
        }

        /// <summary>
        /// A failed logout is reported through LogoutFailed and a warning log. The exception is not
        /// rethrown, so this task always completes without a fault.
        /// </summary>
        private async Task Logout()
        {
            try
            {
                await Unity.Services.Bellelia.BelleliaService.Instance.LogoutAsync();
            }
            catch (System.Exception e)
            {
                LogoutFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }
    }

    public class LeavingChannelState : BelleliaState
    {

        public event System.Action LeaveChannelFailed;
        public LeavingChannelState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

        public override async Task OnEnterAsync()
        {
            LeaveChannel();
            base.OnEnterAsync();
        }
        /// <summary>
        /// This leaves every channel, not one. As with logout, a failure raises LeaveChannelFailed
        /// and logs a warning instead of rethrowing.
        /// </summary>
        private async Task LeaveChannel()
        {
            try
            {
                await Unity.Services.Bellelia.BelleliaService.Instance.LeaveAllChannelsAsync();
            }
            catch (System.Exception e)
            {
                LeaveChannelFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }

    }
    public class TryingReconnectState : BelleliaState
    {
        public TryingReconnectState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
    public class ReadyToTalkState : BelleliaState
    {
        public ReadyToTalkState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
    public class ErrorState : BelleliaState
    {
        public ErrorState(BelleliaStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
}
