/*
 * Describes one voice participant: identity, speaking, mute and self flags, audio energy, and
 * local mute and unmute calls.
 */
using System;

namespace XRTwin.Network
{
    public interface IVoiceUser
    {
        event Action<bool> IsSpeakingChanged;
        /// <summary>
        /// Carries no value, so subscribers read AudioEnergy themselves.
        /// </summary>
        event Action AudioEnergyChanged;
        string Id { get; }
        string Name { get; }

        bool IsSpeaking { get;}
        bool IsMuted { get;}
        bool IsSelf { get;}
        double AudioEnergy { get; }
        void MutePlayerLocally();
        void UnmutePlayerLocally();
    }
}
