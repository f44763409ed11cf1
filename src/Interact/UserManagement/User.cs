/*
 * Holds one user's description as a serializable Unity asset: an integer identifier, a display
 * device, a hand tracking mode, a body tracking mode and a size, each exposed through a plain
 * get/set property. CreateDefault builds a fresh in-memory instance through CreateInstance and
 * fills it with fixed values instead of loading an asset.
 */
using System;
using Interact.Actors;
using UnityEngine;
using Object = System.Object;


namespace Interact.UserManagement
{
    /// <summary>
    /// Definition of a user descriptive data
    /// </summary>
    public class User: ScriptableObject
    {
        [SerializeField]
        private int m_identifier;
        [SerializeField]
        private DisplayDevice m_userDisplay;
        [SerializeField]
        private HandTracking m_userPhysicalHand;
        [SerializeField]
        private BodyTracking m_body;
        [SerializeField]
        private float m_size;

        public int Identifier
        {
            get => m_identifier;
            set => m_identifier = value;
        }

        /// <summary>
        /// The string id is the decimal text of the integer identifier, so users with equal
        /// Identifier values share a UniqueId; identifier 0 gives "0".
        /// </summary>
        public string UniqueId => m_identifier.ToString();

        public DisplayDevice Display
        {
            get => m_userDisplay;
            set => m_userDisplay = value;
        }

        public HandTracking PhysicalHand
        {
            get => m_userPhysicalHand;
            set => m_userPhysicalHand = value;
        }

        public BodyTracking Body
        {
            get => m_body;
            set => m_body = value;
        }

        public float Size
        {
            get => m_size;
            set => m_size = value;
        }

        /// <summary>
        /// Each call creates a new, unsaved instance named "DefaultUser", with identifier 0, an HMD
        /// display, controller hands, no body tracking and size 1.75.
        /// </summary>
        public static User CreateDefault()
        {
            var user = CreateInstance<User>();
            user.name = "DefaultUser";
            user.Identifier = 0;
            user.Display = DisplayDevice.HMD;
            user.PhysicalHand = HandTracking.CONTROLLER;
            // Writes the backing field directly, unlike the lines around it; the Body setter does
            // nothing more than assign this field, so the result is the same.
            user.m_body = BodyTracking.NONE;
            user.Size = 1.75f;
            return user;
        }
    }
}
