/*
 * Switches a player between an ergonomic manikin (the XdeFullBody and hand meshes) and a separate
 * human avatar GameObject. Toggle, show-only and hide requests go through the required XdeIdentity
 * as RPCs to all clients, and each client runs the matching Show or Hide method on its own copy.
 * The identity is fetched in Awake, so the RPC paths rely on Awake having run.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Hand;
using RalmeTor.Human;
using XdeNetwork;

namespace Interact.Ergonomics
{
    /// <summary>
    /// This class manages the behaviour of the manikin/human avatar. 
    /// </summary>
    [RequireComponent(typeof(XdeIdentity))]
    public class ManikinManager : MonoBehaviour
    {
        /// <summary>
        /// ERGO leaves the body and hand meshes visible; HUMAN leaves the m_avatar GameObject
        /// visible.
        /// </summary>
        public enum AvatarModes
        {
            [InspectorName("Ergonomic manikin")]
            ERGO,
            [InspectorName("Human avatar")]
            HUMAN
        }

        [SerializeField]
        private GameObject m_avatar;
        private XdeIdentity m_xdeIdentity;

        [SerializeField, Tooltip("Default avatar displayed")]
        private AvatarModes m_defaultAvatar;

        /// <summary>
        /// Assigning this property also applies the mode at once through ShowOnly; assigning the
        /// backing field directly does not.
        /// </summary>
        public AvatarModes DefaultAvatar
        {
            get => m_defaultAvatar;
            set
            {
                m_defaultAvatar = value;
                ShowOnly(value);
            }
        }

        [SerializeField]
        private XdeFullBody m_body;
        [SerializeField]
        private XdeParametricHand m_leftHand;
        [SerializeField]
        private XdeParametricHand m_rightHand;

        void Awake()
        {
            m_xdeIdentity = GetComponent<XdeIdentity>();
        }

        [XdeRPC]
        public void ToggleAvatar()
        {
            // The choice is made from this client's own avatar state: if the avatar is inactive,
            // all clients show it and hide the manikin meshes, otherwise the reverse.
            if (!m_avatar.activeSelf)
            {
                m_xdeIdentity.CallRPC(ShowAvatar, XdeRPCMode.All);
                m_xdeIdentity.CallRPC(HideErgo, XdeRPCMode.All);
            }
            else
            {
                m_xdeIdentity.CallRPC(HideAvatar, XdeRPCMode.All);
                m_xdeIdentity.CallRPC(ShowErgo, XdeRPCMode.All);
            }
        }
        
        [XdeRPC]
        public void HideAvatar()
        {
            m_avatar.SetActive(false);
        }

        [XdeRPC]
        public void ShowAvatar()
        {
            m_avatar.SetActive(true);
        }

        [XdeRPC]
        public void ShowErgo()
        {
            // The body is always dereferenced, while either hand may be left unassigned and is
            // then skipped.
            m_body.ShowMesh(true);
            m_leftHand?.ShowMesh(true);
            m_rightHand?.ShowMesh(true);
        }

        [XdeRPC]
        public void HideErgo()
        {
            m_body.ShowMesh(false);
            m_leftHand?.ShowMesh(false);
            m_rightHand?.ShowMesh(false);
        }

        public void HidePlayer()
        {
            m_xdeIdentity.CallRPC(HideErgo, XdeRPCMode.All);
            m_xdeIdentity.CallRPC(HideAvatar, XdeRPCMode.All);
        }

        public void ShowOnly(AvatarModes p_mode)
        {
            // In play mode the change is sent as RPCs to all clients; otherwise the same methods
            // run directly on this instance and nothing is sent.
            if (Application.isPlaying)
            {
                switch (p_mode)
                {
                    case AvatarModes.ERGO:
                        m_xdeIdentity.CallRPC(HideAvatar, XdeRPCMode.All);
                        m_xdeIdentity.CallRPC(ShowErgo, XdeRPCMode.All);
                        break;
                    case AvatarModes.HUMAN:
                        m_xdeIdentity.CallRPC(HideErgo, XdeRPCMode.All);
                        m_xdeIdentity.CallRPC(ShowAvatar, XdeRPCMode.All);
                        break;
                }
            }
            else
            {
                switch (p_mode)
                {
                    case AvatarModes.ERGO:
                        HideAvatar();
                        ShowErgo();
                        break;
                    case AvatarModes.HUMAN:
                        HideErgo();
                        ShowAvatar();
                        break;
                }
            }
        }

        /// <summary>
        /// Lets a remote call reapply the stored default mode, which in play mode sends its own
        /// RPCs in turn.
        /// </summary>
        [XdeRPC]
        public void ShowOnlyRPC()
        {
            ShowOnly(DefaultAvatar);
        }
    }
}
