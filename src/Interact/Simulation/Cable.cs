/*
 * Describes a simulated cable: its material constants, radius, color, node count, and whether its
 * given shape is its rest shape. Color and radius read and write through the linked circular beam
 * when one is assigned, and use local fields otherwise. GenerateNodes turns each computed polyline
 * into displacements in the beam's local space. It then passes them to MakeCablePreformed or
 * MakeCableNotPreformed, which set the beam's reference and start configurations. PhysicsMaterial
 * fills any unspecified constant from CableLibrary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using RalmeTor.Core;
using RalmeTor.Core.Collision;
using Interact.XdeExtension;
using Displacement = xde.unity.math.Displacement;
using Twist = xde.unity.math.Twist;

namespace Interact.Simulation
{
    public static class CableLibrary
    {
        /// <summary>
        /// Preset Young's modulus, Poisson ratio and density for each material type. Every entry
        /// passes all three values, so the PhysicsMaterial constructor never reads Library while
        /// Library itself is being built.
        /// </summary>
        public static readonly Dictionary<CableMaterialTypes, Cable.PhysicsMaterial> Library = new Dictionary<CableMaterialTypes, Cable.PhysicsMaterial>()
        {
            { CableMaterialTypes.RUBBER,    new Cable.PhysicsMaterial(CableMaterialTypes.RUBBER   , 0.05, 0.4999, 1140f) },
            { CableMaterialTypes.BRONZE,    new Cable.PhysicsMaterial(CableMaterialTypes.BRONZE   , 110 , 0.35  , 8810f) },
            { CableMaterialTypes.COPPER,    new Cable.PhysicsMaterial(CableMaterialTypes.COPPER   , 117 , 0.33  , 8960f) },
            { CableMaterialTypes.STEEL,     new Cable.PhysicsMaterial(CableMaterialTypes.STEEL    , 200 , 0.285 , 7750f) },
            { CableMaterialTypes.NYLON,     new Cable.PhysicsMaterial(CableMaterialTypes.NYLON    , 3   , 0.4   , 1200f) },
            { CableMaterialTypes.PLASTIC,   new Cable.PhysicsMaterial(CableMaterialTypes.PLASTIC  , 1.5 , 0.3   , 1400f) },
            { CableMaterialTypes.ZINC,      new Cable.PhysicsMaterial(CableMaterialTypes.ZINC     , 90  , 0.249 , 7130f) },
            { CableMaterialTypes.IRON,      new Cable.PhysicsMaterial(CableMaterialTypes.IRON     , 208 , 0.25  , 7850f) },
            { CableMaterialTypes.ALUMINIUM, new Cable.PhysicsMaterial(CableMaterialTypes.ALUMINIUM, 69  , 0.246 , 2800f) }
        };
    }
    
    
    [Serializable]
    public partial class Cable
    {
        /// <summary>
        /// Define the physical parameters of the cable material.
        /// </summary>
        [Serializable]
        public class PhysicsMaterial
        {
            /// <summary>
            /// Mathf.Epsilon is the smallest positive float, so the checks below amount to an exact
            /// comparison with the -1 sentinel.
            /// </summary>
            public static readonly double Tolerance = Mathf.Epsilon;

            public CableMaterialTypes m_type;
            
            [FormerlySerializedAs("Young")]
            public double m_young;
            
            [FormerlySerializedAs("PoissonRatio")]
            public double m_poissonRatio;
            
            [FormerlySerializedAs("Density")]
            public float m_density;
            
            /// <summary>
            /// A value of -1 (the default) means take the constant from CableLibrary, so new
            /// PhysicsMaterial(CableMaterialTypes.STEEL) yields 200, 0.285 and 7750. Any other
            /// value, including other negatives, is kept as given. If a default is needed for a
            /// type that is not in Library, the dictionary lookup throws KeyNotFoundException.
            /// </summary>
            public PhysicsMaterial(CableMaterialTypes p_type, double p_young = -1, double p_poisson = -1, float p_density = -1)
            {
                m_type = p_type;
                m_young = Math.Abs(p_young - (-1)) < Tolerance ? CableLibrary.Library[p_type].m_young : p_young;
                m_poissonRatio = Math.Abs(p_poisson - (-1)) < Tolerance ? CableLibrary.Library[p_type].m_poissonRatio : p_poisson;
                m_density = Math.Abs(p_density - (-1)) < Tolerance ? CableLibrary.Library[p_type].m_density : p_density;
            }
        }
    }

    public partial class Cable
    {
        /// <summary>
        /// Color and Radius read from this beam when it and its material are present, and from
        /// m_color and m_radius otherwise.
        /// </summary>
        [SerializeField] private XdeCircularBeam m_circularBeam;
        [SerializeField] private Color m_color = Color.white;
        [SerializeField] private int m_numberOfNodes = 2;
        [SerializeField] private double m_radius = 0.01;
        [SerializeField] private List<XdeGeometry.BeamDescription> m_computedCables = new List<XdeGeometry.BeamDescription>();
        [SerializeField] private PhysicsMaterial m_material;
        [SerializeField] private bool m_isPreformed = true;
        [SerializeField] private XdeCollisionRule m_collisionRule;
        [SerializeField] private XdeContactMaterial m_contactMaterial;
        
        public XdeCollisionRule CollisionRule { get => m_collisionRule; set => m_collisionRule = value; }
        public XdeContactMaterial ContactMaterial { get => m_contactMaterial; set => m_contactMaterial = value; }
        public List<XdeGeometry.BeamDescription> ComputedCables { get => m_computedCables; set => m_computedCables = value; }
        public XdeCircularBeam CircularBeam { get => m_circularBeam; set => m_circularBeam = value; }
        
        /// <summary>
        /// Values below 2 and unchanged values are ignored. The event fires before the field is
        /// updated, so handlers that read NumberOfNodes still see the old count.
        /// </summary>
        public int NumberOfNodes { 
            get => m_numberOfNodes;
            set {
                if (value > 1 && m_numberOfNodes != value)
                {
                    OnNumberOfNodesChanged?.Invoke();
                    m_numberOfNodes = value;
                }
            } 
        }

        public event Action OnNumberOfNodesChanged;
        
        public Color Color
        {
            get
            {
                // Prefers the color of the beam renderer's shared material, and falls back to
                // m_color when there is no beam or no material.
                return (m_circularBeam != null && m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial != null) ? m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial.color : m_color;
            }
            set
            {
                m_color = value;
                if (m_circularBeam != null)
                {
                    // Writing sharedMaterial changes the material instance itself, so every
                    // renderer that shares it is recolored, not only this cable.
                    m_circularBeam.GetComponent<MeshRenderer>().sharedMaterial.color = m_color;
                }
            }
        }

        public double Radius
        {
            get
            {
                // Only the first composition entry of the beam material is read or written.
                return (m_circularBeam != null && m_circularBeam.beamMaterial != null) ? m_circularBeam.beamMaterial.composition[0].radius : m_radius;
            }
            set
            {
                // Zero and negative radii are ignored, which leaves both m_radius and the beam
                // unchanged.
                if (value > 0)
                {
                    m_radius = value;
                    if (m_circularBeam != null && m_circularBeam.beamMaterial != null)
                    {
                        m_circularBeam.beamMaterial.composition[0].radius = m_radius;
                    }
                }
            }
        }

        public bool IsPreformed
        {
            get => m_isPreformed;
            set => m_isPreformed = value;
        }
        
        /// <summary>
        /// For each computed cable, builds displacements from its positions, converts them from
        /// world space into the beam's local frame, and then sets the beam configuration. The
        /// beam's mesh renderer is disabled during the rebuild and re-enabled after each cable is
        /// processed. Nothing happens when no beam is assigned.
        /// </summary>
        public void GenerateNodes()
        {
            if (CircularBeam != null)
            {
                CircularBeam.GetComponent<XdeBeamMeshRenderer>().enabled = false;
                foreach (var point in ComputedCables)
                {
                    XdeGeometry.Disp[] displacements = XdeGeometry.BeamUtils.GenerateDisplacements(point.positions);
                    
                    for (var index = 0; index < displacements.Length; index++)
                    {
                        // Only positions are converted; the rotations from GenerateDisplacements
                        // are kept as they are.
                        displacements[index].pos = CircularBeam.transform.InverseTransformPoint(displacements[index].pos);
                    }
                    
                    if (IsPreformed)
                    {
                        MakeCablePreformed(displacements);
                    }
                    else
                    {
                        MakeCableNotPreformed(displacements, point.positions);
                    }
                    
                    CircularBeam.GetComponent<XdeBeamMeshRenderer>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Copies the given displacements into the reference configuration, so the cable's current
        /// shape becomes its rest shape, and clears customStartConfiguration.
        /// </summary>
        public void MakeCablePreformed(XdeGeometry.Disp[] p_displacements)
        {
            m_circularBeam.customStartConfiguration = false;
            
            Displacement[] displacements = new Displacement[p_displacements.Length];
            var index = 0;
            foreach (var displacement in p_displacements)
            {
                displacements[index] = new Displacement(displacement.pos,displacement.rot);
                index++;
            }
            
            m_circularBeam.referenceConfiguration = displacements;
        }
        
        /// <summary>
        /// Gives the beam a straight reference configuration laid out along local X from the first
        /// point, with the same segment lengths as the given points. The given displacements become
        /// the start configuration. For example, points (0,0,0), (0,1,0), (1,1,0) have segment
        /// lengths 1 and 1, so the reference points are (0,0,0), (1,0,0), (2,0,0).
        /// </summary>
        public void MakeCableNotPreformed(XdeGeometry.Disp[] p_displacements,Vector3[] p_referencePositions)
        {
            m_circularBeam.customStartConfiguration = true;
            
            // GetUpperBound(0) is Length - 1, which gives one entry per segment between
            // consecutive points.
            float[] restLocalAbscissae = new float[p_referencePositions.GetUpperBound(0)];
            for (int i = 0; i < restLocalAbscissae.Length; i++)
                restLocalAbscissae[i] = (p_referencePositions[i] - p_referencePositions[i + 1]).magnitude;
            
            Vector3 origin = p_referencePositions[0];
            
            XdeGeometry.Disp[] automaticDisplacements = new XdeGeometry.Disp[p_referencePositions.Length];
            automaticDisplacements[0] = new XdeGeometry.Disp(origin, Quaternion.identity);
            
            Vector3 end = origin;
            for (int i = 0; i < restLocalAbscissae.Length; i++)
            {
                end += new Vector3(restLocalAbscissae[i], 0, 0);
                automaticDisplacements[i + 1] = new XdeGeometry.Disp(end, Quaternion.identity);
            }
            
            m_circularBeam.startVelocities = new Twist[]{};
            
            {
                var index = 0;
                Displacement[] referenceConfiguration = new Displacement[automaticDisplacements.Length];
                foreach (var displacement in automaticDisplacements)
                {
                    referenceConfiguration[index] = new Displacement(displacement.pos,displacement.rot);
                    index++;
                }	
                m_circularBeam.referenceConfiguration = referenceConfiguration;
            }

            {
                var index = 0;
                Displacement[] startConfiguration = new Displacement[p_displacements.Length];
                foreach (var displacement in p_displacements)
                {
                    startConfiguration[index] = new Displacement(displacement.pos,displacement.rot);
                    index++;
                }	
                m_circularBeam.startConfiguration = startConfiguration;                    
            }
        }

        /// <summary>
        /// When a beam is assigned, the setter copies Young's modulus, Poisson ratio and density
        /// into the beam's first composition entry. The getter always returns the stored object,
        /// not values read back from the beam.
        /// </summary>
        public PhysicsMaterial Material
        {
            get => m_material;
            set
            {
                m_material = value;
                if (m_circularBeam != null )
                {
                    m_circularBeam.beamMaterial.composition[0].young			    = value.m_young;
                    m_circularBeam.beamMaterial.composition[0].poissonRatio	        = value.m_poissonRatio;
                    m_circularBeam.beamMaterial.composition[0].density		        = value.m_density;
                }
            }
        }     
    }

    public partial class Cable
    {
        /// <summary>
        /// New cables default to rubber, with its constants filled in from CableLibrary.
        /// </summary>
        public Cable()
        {
            m_material = new PhysicsMaterial(CableMaterialTypes.RUBBER);
        }
        /// <summary>
        /// Copies through the public properties, so radius and color come from the source's beam
        /// when it has one. The material is shared by reference, not cloned, so later edits to its
        /// fields affect both cables. The beam, computed cables, collision rule and contact
        /// material are not copied.
        /// </summary>
        public Cable(Cable p_cable)
        {
            m_numberOfNodes = p_cable.NumberOfNodes;
            m_material = p_cable.Material;
            m_radius = p_cable.Radius;
            m_color = p_cable.Color;
            m_isPreformed = p_cable.IsPreformed;
        }
    }   
}
