/*
 * Holds the local user's voice-chat status flags as a serializable object and notifies listeners
 * when they change. Callers report SDK events through the On... methods. Each one sets one or two
 * flags, and most then raise DataChanged with this same instance, so subscribers read the new
 * state from the getters. Reset clears every flag except the initialization one. Equals and
 * AnyUnResetData let callers compare the current flags with an expected snapshot.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

using Unity.Services.Vivox;

namespace XRTwin.Network
{

    #region  Voice DATA
    //=============================================================

    [System.Serializable]
    public class VivoxData
    {
        #region Vars
        //=======================================

        public event Action<VivoxData> DataChanged;

        /// <summary>
        /// Set once by OnInitialized and, unlike the other flags, left untouched by Reset, so it
        /// survives a session teardown.
        /// </summary>
        bool m_isInitialized;
        

        bool m_requestVoiceSession;
        bool m_isLoggedIn;
        bool m_isInChannel;

        /// <summary>
        /// The two reconnect flags move as a pair: recovering sets true/false, recovered sets
        /// false/true, and a failed recovery sets false/false, so both false means either no outage
        /// or a lost connection.
        /// </summary>
        bool m_tryingToReconnect;
        bool m_successToReconnect;

        /// <summary>
        /// Sticky failure marker: FlagAFail sets it and only Reset clears it.
        /// </summary>
        bool m_actionFailed;

        public bool ActionFailed { get { return m_actionFailed; } }
        public bool RequestVoiceSession { get { return m_requestVoiceSession; } }
        public bool IsInitialized { get { return m_isInitialized; } }
        public bool IsLoggedIn { get { return m_isLoggedIn; } }
        public bool IsInChannel { get { return m_isInChannel; } }
        public bool TryingToReconnect { get { return m_tryingToReconnect; } }
        public bool SuccessToReconnect { get { return m_successToReconnect; } }

        #endregion


        #region Functionality
        //=============================================

        public void Reset(){         
            // Clears all session flags but raises no DataChanged, so listeners are not told about
            // a reset.
            m_requestVoiceSession = false;
            m_isLoggedIn = false;
            m_isInChannel = false;

            m_tryingToReconnect = false;
            m_successToReconnect = false;
            
            m_actionFailed = false;
        }

        public void OnStartVoiceSession() {
            Debug.Log("OnStartVoiceSession ");
            m_requestVoiceSession = true;
            FireDataChanged();
        } 
        public void OnStopVoiceSession() {
            Debug.Log("OnStopVoiceSession ");
            m_requestVoiceSession = false;
            FireDataChanged();
        } 

        public void OnConnectionFailedToRecover(){
            Debug.Log("User OnConnectionFailedToRecover ");
            m_tryingToReconnect = false;
            m_successToReconnect = false;
            FireDataChanged();
        }

        public void OnConnectionRecovered(){
            Debug.Log("User OnConnectionRecovered ");
            m_tryingToReconnect = false;
            m_successToReconnect = true;
            FireDataChanged();
        }

        public void OnConnectionRecovering(){
            Debug.Log("User OnConnectionRecovering ");
            m_tryingToReconnect = true;
            m_successToReconnect = false;
            FireDataChanged();
        }

        public void OnInitialized(){
            Debug.Log("Vivox OnInitialized");
            // Raises no DataChanged, unlike the other setters, so listeners only see this flag
            // after the next change that does fire.
            m_isInitialized = true;
        }

        public void OnLoggedIn(){
            Debug.Log("User Login");
            m_isLoggedIn = true;
            FireDataChanged();
        }
        public void OnLoggedOut(){
            Debug.Log("User Logout");
            m_isLoggedIn = false;
            FireDataChanged();
        }

        public void OnParticipantAddedToChannel(VivoxParticipant p_participant){
            Debug.Log("OnParticipantAddedToChannel ");
            // Only the local user's own join counts; other participants joining change no flag and
            // notify no one.
            if (p_participant.IsSelf) {
                m_isInChannel = true;
                FireDataChanged();
            }
        }
        public void OnParticipantRemovedFromChannel(VivoxParticipant p_participant){
            Debug.Log("OnParticipantRemovedFromChannel ");
            if (p_participant.IsSelf){
                m_isInChannel = false;
                FireDataChanged();
            }
        }

        public void FlagAFail(){
            m_actionFailed = true;
            FireDataChanged();
        }

        /// <summary>
        /// Compares five flags against expected values, ignoring SuccessToReconnect and
        /// ActionFailed, so two states that differ only in those compare equal.
        /// </summary>
        public bool Equals(bool p_isInitialized, bool p_requestVoiceSession, bool p_isLoggedin, bool p_isInChannel, bool p_tryingReconnect){
            if (    m_isInitialized == p_isInitialized && 
                    m_requestVoiceSession == p_requestVoiceSession && 
                    m_isInChannel == p_isInChannel && 
                    m_isLoggedIn == p_isLoggedin &&
                    m_tryingToReconnect == p_tryingReconnect){
                return true;
            }
            return false;
        }

        public bool AnyUnResetData() {
            // Returns false only when every flag that Reset clears is false; IsInitialized is not
            // checked. For example, right after Reset it gives false, and after a lone FlagAFail
            // it gives true.
            if (!RequestVoiceSession && !IsLoggedIn && !IsInChannel && !ActionFailed && !SuccessToReconnect && !TryingToReconnect){
                return false;
            }
            return true;
        }

        public string ToString(){
            return string.Format(" Initialized: {0} / Request: {1} / Login: {2}/ InChannel: {3}/ TryReconnect: {4}/ SuccessReconnect: {5}/ Fail: {6}", m_isInitialized, m_requestVoiceSession, m_isLoggedIn, m_isInChannel, m_tryingToReconnect, m_successToReconnect, ActionFailed);
        }

        /// <summary>
        /// Passes this instance so a handler can read all flags, and the null check lets changes
        /// happen with no subscriber.
        /// </summary>
        void FireDataChanged(){
            DataChanged?.Invoke(this);
        }

        #endregion
    }

    #endregion
}
