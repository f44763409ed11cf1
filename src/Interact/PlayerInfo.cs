/*
 * Marks one player avatar and pushes its id, collision group and colour onto the child components
 * that carry them. Awake finds the avatar renderers under a device-dependent path and finds or
 * creates a billboard label. Configure then makes sure a label exists, names it after the
 * GameObject, applies the id and collision group, and points the child contacts monitors at the
 * physics manager's group monitor. The id becomes a "player_N" string shared by child identities
 * and network cullers, and setting PlayerColor recolours the renderers.
 */
using Interact.Server;
using Interact.Simulation;
using UnityEngine;
using Interact.Actors;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using XdeNetwork;
using Zenject;

namespace Interact
{
    /// <summary>
    /// Scene-view clicks on child meshes select this root object instead.
    /// </summary>
    [SelectionBase]
    public class PlayerInfo : MonoBehaviour
    {
        /// <summary>
        /// The device and tracking fields are set only in the inspector; nothing here writes them,
        /// and DESKTOP versus any other device picks RendererPath and ShaderColorParameter.
        /// </summary>
        [ReadOnly]
        [SerializeField] private DisplayDevice m_displayDevice = DisplayDevice.DESKTOP;
        [ReadOnly]
        [SerializeField] private HandTracking m_handTracking = HandTracking.NONE;
        [ReadOnly]
        [SerializeField] private BodyTracking m_bodyTracking = BodyTracking.NONE;

        /// <summary>
        /// Replaced by SetCollisionGroup, which also pushes the group onto every child rigid body.
        /// </summary>
        [SerializeField] private XdeCollisionGroup m_collisionGroup;

        [SerializeField] private Transform m_parentLabel;
        [SerializeField] private GameObject m_labelPrefab;

        /// <summary>
        /// Overwritten by SetPlayerId during Configure.
        /// </summary>
        [SerializeField] private int m_playerId = 1;
        /// <summary>
        /// A colour set in the inspector is not applied by itself; only the PlayerColor setter
        /// calls SetColor.
        /// </summary>
        [SerializeField] private Color m_playerColor;

        private Material m_instanceMaterial;
        private Renderer[] m_renderers;
        private string m_shaderParameter;

        private LabelBillboard m_label;

        public int PlayerId => m_playerId;
        public LabelBillboard PlayerLabel => m_label;

        public Color PlayerColor
        {
            get => m_playerColor;
            // The value is stored before recolouring, so the getter matches what the renderers
            // show.
            set
            {
                m_playerColor = value;
                this.SetColor(m_playerColor);
            }
        }
        /// <summary>
        /// Desktop and headset avatars use different renderer roots and shader colour properties.
        /// </summary>
        public string RendererPath => m_displayDevice == DisplayDevice.DESKTOP ? "Avatar/Identity" : "Avatar/Armature";
        public string ShaderColorParameter => m_displayDevice == DisplayDevice.DESKTOP ? "_EmissionColor" : "_MaskColor";

        public XdeCollisionGroup CollisionGroup { get => m_collisionGroup; }
        public DisplayDevice DisplayDevice { get => m_displayDevice; }
        public HandTracking HandTracking { get => m_handTracking; }
        public BodyTracking BodyTracking { get => m_bodyTracking; }

        protected void Awake()
        {
            // This stays null when the path is missing, and SetColor then only logs a warning.
            this.m_renderers = this.transform.Find(this.RendererPath)?.GetComponentsInChildren<Renderer>();
            // An existing label under the player is reused, and only a missing one is created from
            // the prefab.
            this.m_label = GetComponentInChildren<LabelBillboard>();

            // A label is created here only when a parent is set; Configure can still create one
            // without a parent.
            if (m_parentLabel != null)
            {
                if (m_label == null && m_labelPrefab != null)
                {
                    GameObject labelObject = GameObject.Instantiate(m_labelPrefab, m_parentLabel);
                    m_label = labelObject.GetComponent<LabelBillboard>();
                }
            }
        }

        protected void OnDestroy()
        {
            if (m_instanceMaterial != null)
            {
                // Removes a material instance so it is not left behind when the player is
                // destroyed.
                DestroyImmediate(this.m_instanceMaterial);
            }
        }

        /// <summary>
        /// The label has to exist before SetPlayerId runs, because SetPlayerId writes
        /// PlayerLabel.Text.
        /// </summary>
        public virtual void Configure(int p_playerID, XdeCollisionGroup p_collisionGroup)
        {
            if (m_label == null)
            {
                if (m_labelPrefab != null)
                {
                    GameObject labelObject = GameObject.Instantiate(m_labelPrefab, m_parentLabel);
                    m_label = labelObject.GetComponent<LabelBillboard>();
                }
            }
            // Throws if no label exists and no prefab is set.
            m_label.Text = this.gameObject.name;

            this.SetPlayerId(p_playerID);
            this.SetCollisionGroup(p_collisionGroup);

            // InteractPhysicsManager.Instance must already exist when Configure is called.
            XdeCollisionGroupsMonitor monitor = InteractPhysicsManager.Instance.CollisionGroupsMonitor;
            XdeContactsMonitor[] contactsMonitors = this.GetComponentsInChildren<XdeContactsMonitor>();
            foreach (XdeContactsMonitor contactsMonitor in contactsMonitors)
            {
                contactsMonitor.monitor = monitor;
            }
        }

        /// <summary>
        /// After this call, each child rigid body holds exactly this one collision group and none
        /// of its earlier ones.
        /// </summary>
        public virtual void SetCollisionGroup(XdeCollisionGroup p_collisionGroup)
        {
            this.m_collisionGroup = p_collisionGroup;

            XdeRigidBody[] rigidBodies = this.GetComponentsInChildren<XdeRigidBody>();
            foreach (XdeBody rigidBody in rigidBodies)
            {
                rigidBody.collisionGroups.Clear();
                rigidBody.collisionGroups.Add(this.m_collisionGroup);
            }
        }

        /// <summary>
        /// For example, p_id 3 gives the client id "player_3".
        /// </summary>
        public virtual void SetPlayerId(int p_id)
        {
            this.m_playerId = p_id;
            this.PlayerLabel.Text = this.gameObject.name;
            // The same client id goes on the identities and the network culler filters, so these
            // stay matched to one player.
            string clientId = ($"player_{p_id}");

            XdeIdentity[] xdeIdentities = this.GetComponentsInChildren<XdeIdentity>();
            foreach (XdeIdentity identity in xdeIdentities)
            {
                identity.ResetId();
                identity.clientId = clientId;
            }

            XdeNetworkCuller[] xdeCullers = this.GetComponentsInChildren<XdeNetworkCuller>();
            foreach (XdeNetworkCuller culler in xdeCullers)
            {
                culler.filter = clientId;
            }
        }

        /// <summary>
        /// On desktop this writes "_EmissionColor"; on other devices it writes "_MaskColor".
        /// </summary>
        protected virtual void SetColor(Color p_color)
        {
            if (m_renderers == null || m_renderers.Length == 0)
            {
                Debug.LogWarning("Color change feature is not available on this player.");
                return;
            }

            for (int i = 0; i < m_renderers.Length; i++)
            {
                // Renderer.material creates a per-renderer material instance on first access.
                m_renderers[i].material.SetColor(Shader.PropertyToID(this.ShaderColorParameter), p_color);
            }
        }
    }
}
