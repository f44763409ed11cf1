/*
 * Concrete states for a Vivox voice connection, each passing its name and transitory flag to
 * VivoxState. The initializing state awaits Vivox initialization and then raises Initialized. The
 * logging-out and leaving-channel states start their Vivox call and report failures through an
 * event. The reconnecting, ready and error states add nothing beyond the base.
 */
using System.Threading.Tasks;
using Unity.Services.Vivox;
using UnityEngine;

namespace XRTwin.Network
{
    public class InitializingState : VivoxState
    {

        public event System.Action Initialized;

        public InitializingState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {

        }

        public override async Task OnEnterAsync()
        {
            await Unity.Services.Vivox.VivoxService.Instance.InitializeAsync();
            base.OnEnterAsync();

            // Raised only after InitializeAsync completes; if initialization throws, the exception
            // leaves this method and the event is not raised.
            Initialized?.Invoke();
        }


    }
    public class LoggingOutState : VivoxState
    {

        public event System.Action LogoutFailed;

        public LoggingOutState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

        public override async Task OnEnterAsync()
        {
            // The returned task is not awaited, so the base call runs before logout finishes. Any
            // failure arrives later through LogoutFailed and a logged warning.
            Logout();
            base.OnEnterAsync();
        }

        private async Task Logout()
        {
            try
            {
                await Unity.Services.Vivox.VivoxService.Instance.LogoutAsync();
            }
            catch (System.Exception e)
            {
                LogoutFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }
    }

    public class LeavingChannelState : VivoxState
    {

        public event System.Action LeaveChannelFailed;
        public LeavingChannelState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

        public override async Task OnEnterAsync()
        {
            // Started without awaiting, as in LoggingOutState, so failures surface only through
            // LeaveChannelFailed.
            LeaveChannel();
            base.OnEnterAsync();
        }
        private async Task LeaveChannel()
        {
            try
            {
                // Leaves every channel joined, not just one.
                await Unity.Services.Vivox.VivoxService.Instance.LeaveAllChannelsAsync();
            }
            catch (System.Exception e)
            {
                LeaveChannelFailed?.Invoke();
                Debug.LogWarning(e);
            }
        }

    }
    public class TryingReconnectState : VivoxState
    {
        public TryingReconnectState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
    public class ReadyToTalkState : VivoxState
    {
        public ReadyToTalkState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
    public class ErrorState : VivoxState
    {
        public ErrorState(VivoxStateName p_stateName, bool p_isTransitory = false) : base(p_stateName, p_isTransitory)
        {
        }

    }
}
