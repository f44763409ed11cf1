/*
 * Asset that holds the meshes, materials, colour palette and tick density used to draw a record
 * timeline, exposed through read-only properties. The active and inactive activity material arrays
 * and the note material dictionary are not serialized. They stay null until GenerateMaterialArrays
 * builds them from the serialized fields, which RecordToTimeline's constructor does.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Lets the asset be created from the editor's Assets &gt; Create menu under XRTwin/Timeline.
    /// </summary>
    [CreateAssetMenu(fileName = "RecordToTimelineOption", menuName = "XRTwin/Timeline/Record to Timeline Option")]
    public class RecordToTimelineOption : ScriptableObject
    {
        [SerializeField] private Mesh     m_defaultTimelineObjectShape;
        public Mesh DefaultTimelineObjectShape 
        {
            get => m_defaultTimelineObjectShape;
        }

        [SerializeField] private Material m_emptyTimelineMaterial;
        public Material EmptyTimelineMaterial
        {
            get => m_emptyTimelineMaterial;
        }

        [SerializeField] private Material m_inactiveTimelineMaterial;
        public Material InactiveTimelineMaterial
        {
            get => m_inactiveTimelineMaterial;
        }

        [SerializeField] private Material m_defaultActivityMaterial;
        public Material DefaultActivityMaterial
        {
            get => m_defaultActivityMaterial;
        }

        /// <summary>
        /// Each derived activity material array gets one material per colour, in this order, so
        /// colour i and material i share an index, and the palette length sets how many colour
        /// slots InsertActivity cycles through.
        /// </summary>
        [SerializeField] private Color[]  m_defaultActivityColors = new Color[] { new Color(0.64f, 0.75f, 0.96f), new Color(0.64f, 0.96f, 0.75f), new Color(0.96f, 0.95f, 0.64f),
                                                                                 new Color(0.84f, 0.64f, 0.96f), new Color(0.96f, 0.83f, 0.64f), new Color(0.96f, 0.64f, 0.64f),
                                                                                 new Color(0.64f, 0.91f, 0.96f), new Color(0.64f, 0.65f, 0.96f), new Color(0.96f, 0.64f, 0.95f) };
        public Color[] DefaultActivityColors
        {
            get => m_defaultActivityColors;
        }

        [SerializeField] private Mesh             m_transitionMesh;
        public Mesh TransitionMesh
        {
            get => m_transitionMesh;
        }

        /// <summary>
        /// Number of tick intervals per thick; with 5, GetTicks spaces ticks a fifth of a thick
        /// apart.
        /// </summary>
        [SerializeField] private float            m_tickPerThick = 5;
        public float TickPerThick
        {
            get => m_tickPerThick;
        }

        [SerializeField] private Mesh             m_tickMesh;
        public Mesh TickMesh
        {
            get => m_tickMesh;
        }

        [SerializeField] private Material         m_tickMaterial;
        public Material TickMaterial
        {
            get => m_tickMaterial;
        }

        [SerializeField] private Mesh             m_noteMesh;
        public Mesh NoteMesh
        {
            get => m_noteMesh;
        }

        [SerializeField] private Material[]       m_noteMaterials;
        public Material[] NoteMaterials
        {
            get => m_noteMaterials;
        }

        private Dictionary<RecordNote.NoteType, Material> m_noteMaterialsDictionary;

        private Material[] m_defaultActivityMaterials;
        public Material[] DefaultActivityMaterials
        {
            get => m_defaultActivityMaterials;
        }

        private Material[] m_inactiveActivityMaterials;
        public Material[] InactiveActivityMaterials
        {
            get => m_inactiveActivityMaterials;
        }

        public Dictionary<RecordNote.NoteType, Material> NoteMaterialsDictionary
        {
            get => m_noteMaterialsDictionary;
        }

        /// <summary>
        /// Each call creates new Material instances and replaces all three collections.
        /// </summary>
        public void GenerateMaterialArrays()
        {
            m_defaultActivityMaterials = GenerateActivityMaterials();
            m_inactiveActivityMaterials = GenerateInactivityMaterials();
            m_noteMaterialsDictionary = GenerateNoteMaterialsDictionary();
        }

        private Material[] GenerateActivityMaterials()
        {
            // new Material(source) copies the source material's shader and properties; only the
            // main colour is then set, so the active and inactive arrays follow the same palette
            // order.
            return           m_defaultActivityColors.Select(p_color => new Material(m_defaultActivityMaterial) { color = p_color })
                                                    .ToArray();
        }

        private Material[] GenerateInactivityMaterials()
        {
            return m_defaultActivityColors.Select(p_color => new Material(m_inactiveTimelineMaterial) { color = p_color })
                                          .ToArray();
        }

        /// <summary>
        /// Array index i is cast to the note type, so the type whose underlying value is i maps to
        /// material i, and entries past the last declared type still become keys. A null array
        /// yields an empty dictionary.
        /// </summary>
        private Dictionary<RecordNote.NoteType, Material> GenerateNoteMaterialsDictionary()
        {
            Dictionary<RecordNote.NoteType, Material> l_noteMaterialsDictionary = new Dictionary<RecordNote.NoteType, Material>();

            if (m_noteMaterials == null)
            {
                return l_noteMaterialsDictionary;
            }

            for (int i = 0; i < m_noteMaterials.Length; i++)
            {

                l_noteMaterialsDictionary.Add((RecordNote.NoteType)i, m_noteMaterials[i]);
            }

            return l_noteMaterialsDictionary;
        }
    }
}
