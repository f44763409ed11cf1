/*
 * Describes a beam's physical properties in one of two ways: as a user-entered diagonal stiffness,
 * radius and linear mass, or as concentric layers from which those values are derived. Layers are
 * read in array order as growing outer radii, and each contributes the ring between the previous
 * radius and its own, for mass and for the six stiffness terms. PreviewStiffnessValues fills a
 * display copy, while CopyStiffnessValues writes the derived values into the fields used as the
 * material.
 */
using UnityEngine;

using xde_types.core;

namespace RalmeTor.Core
{
    [System.Serializable]
    public class BeamLayer
    {
        public BeamLayer() { }
        /// <summary>
        /// Arguments are radius, Young modulus (GPa) and Poisson ratio, in that order; density
        /// keeps its field default.
        /// </summary>
        public BeamLayer(double r, double y, double p)
        {
            young = y;
            poissonRatio = p;
            radius = r;
        }

        [Tooltip("Ratio to compute shear  as Y/(2*(1+ratio)) (no unit)")]
        public double poissonRatio;

        [Tooltip("Young Modulus (GPa)")]
        public double young = 200;

        [Tooltip("Radius (m)")]
        public double radius = 0.01; // meters

        [Tooltip("Density  (Kg/m^3)")]
        public float density = 8050;

        /// <summary>
        /// With the default ratio of 0, a young value of 200 gives a shear modulus of 200 / 2 = 100
        /// GPa.
        /// </summary>
        public double Shear => young / (2 * (1 + poissonRatio));
    }

    [System.Serializable]
    public class DiagonalStiffness
    {
        public double torsionalStiffness;   // Nm^2
        public double bendingStiffnessY;    // Nm^2
        public double bendingStiffnessZ;    // Nm^2
        public double axialStiffness;       // N
        public double transverseShearStiffnessY; // N
        public double transverseShearStiffnessZ; // N
    }


    /// <summary>
    /// specification if composite beam material physical properties 
    /// density is in Kg/m^3
    /// stiffness is in SI units
    /// </summary>
    [CreateAssetMenu(fileName = "BeamMaterial", menuName = "XDE/BeamMaterial")]
    public class BeamMaterial : ScriptableObject
    {
        public beam_stiffness_computation_mode stiffnessComputationMode;
        public string mat_name = "beam material";
        public float linearMass = 1;
        public float damping = 0.1f;

        public float Radius
        {
            get
            {
                // In user-defined mode the entered radius is returned; otherwise the radius of the
                // outermost (last) layer is returned, or 0 when there are no layers.
                if(stiffnessComputationMode == beam_stiffness_computation_mode.user_defined_diagonal)
                {
                    return (float)radius;
                }
                else if(composition.Length > 0)
                {
                    return (float)composition[composition.Length - 1].radius;
                }
                else
                {
                    return 0;
                }
            }
        }

        public float LinearMass
        {
            get
            {
                if (stiffnessComputationMode == beam_stiffness_computation_mode.user_defined_diagonal)
                {
                    return linearMass;
                }
                else
                {
                    float linMass = 0;
                    float lastRadius = 0;
                    for (int i = 0; i < composition.Length; ++i)
                    {
                        float currRadius = (float)composition[i].radius;
                        // This adds the mass per metre of the ring between the previous and
                        // current radius. For one layer of radius 0.01 m and density 8050, π ×
                        // 1e-4 × 8050 ≈ 2.53 kg/m.
                        linMass += Mathf.PI * (currRadius * currRadius - lastRadius * lastRadius) * composition[i].density;
                        lastRadius = currRadius;
                    }
                    return linMass;
                }
            }
        }


        public BeamLayer[] composition = new BeamLayer[] { new BeamLayer()};

        [Header("Stiffness parameters")]

        [Tooltip("Beam radius in meter, cannot be null")]
        public double radius = 0.01;

        [Tooltip("Diagonal stiffness terms in N*m^2 and N")]
        public DiagonalStiffness diagonalStiffness = new DiagonalStiffness();
        
         
        /// <summary>
        /// Filled only by PreviewStiffnessValues; it does not feed Radius, LinearMass or
        /// diagonalStiffness.
        /// </summary>
        public DiagonalStiffness previewStiffness = new DiagonalStiffness();

        /// <summary>
        /// Returns six terms in the order torsion, bending Y, bending Z, axial, shear Y, shear Z,
        /// matching the DiagonalStiffness fields that both callers copy them into.
        /// </summary>
        double[] ComputeStiffnessValues()
        {
            double[] values = new double[6];

            double lastArea = 0;
            double lastSecondOrderArea = 0;
            double lastFourthOrderArea = 0;

            // accumulate all composition layers
            for (int i = 0; i < composition.Length; ++i)
            {
                double currRadius = composition[i].radius;
                double currArea = System.Math.PI * currRadius * currRadius;
                // These are the area πr², polar moment πr⁴/2 and area moment πr⁴/4 of a full disc;
                // subtracting the previous disc's values leaves the ring that belongs to this
                // layer.
                double currSecondOrderArea = currArea * currRadius * currRadius / 2;
                double currFourthOrderArea = currSecondOrderArea / 2;

                double deltaArea = currArea - lastArea;
                double deltaSecondOrderArea = currSecondOrderArea - lastSecondOrderArea;
                double deltaFourthOrderArea = currFourthOrderArea - lastFourthOrderArea;

                // Moduli are entered in GPa, so multiplying by 1e9 converts them to Pa and the
                // results come out in N and N·m².
                double gShear = 1e9 * (double)(composition[i].Shear);
                double gYoung = 1e9 * (double)(composition[i].young);

                // Factors of 1 that leave each term unscaled.
                double kt = 1;

                double ky = 1;
                double kz = 1;

                // Worked example for one layer with r = 0.01 m, young 200 and ratio 0: torsion is
                // 100e9 × 1.571e-8 ≈ 1571 N·m², each bending term is 200e9 × 7.854e-9 ≈ 1571 N·m²,
                // axial is 200e9 × 3.142e-4 ≈ 6.28e7 N, and each shear term is 100e9 × 3.142e-4 ≈
                // 3.14e7 N.
                values[0] += ky * gShear * deltaSecondOrderArea; // ShearTorsion
                values[1] += kt * gYoung * deltaFourthOrderArea; // YoungModuleXZ
                values[2] += kt * gYoung * deltaFourthOrderArea; // YoungModuleXY
                values[3] += gYoung * deltaArea;     // ShearModule
                values[4] += kz * gShear * deltaArea;         // ShearUZ
                values[5] += kz * gShear * deltaArea;         // ShearUY

                lastArea = currArea;
                lastSecondOrderArea = currSecondOrderArea;
                lastFourthOrderArea = currFourthOrderArea;
            }

            return values;
        }

        public void PreviewStiffnessValues()
        {
            double[] values = ComputeStiffnessValues();
            previewStiffness.torsionalStiffness = values[0];
            previewStiffness.bendingStiffnessY  = values[1];
            previewStiffness.bendingStiffnessZ  = values[2];
            previewStiffness.axialStiffness     = values[3];
            previewStiffness.transverseShearStiffnessY = values[4];
            previewStiffness.transverseShearStiffnessZ = values[5];
        }

        public void CopyStiffnessValues()
        {
            double[] values = ComputeStiffnessValues();
            diagonalStiffness.torsionalStiffness = values[0];
            diagonalStiffness.bendingStiffnessY = values[1];
            diagonalStiffness.bendingStiffnessZ = values[2];
            diagonalStiffness.axialStiffness = values[3];
            diagonalStiffness.transverseShearStiffnessY = values[4];
            diagonalStiffness.transverseShearStiffnessZ = values[5];

            // The diagonal stiffness is overwritten from the layers in every mode. In user-defined
            // mode, LinearMass and Radius return the current fields, so these two assignments
            // leave those fields unchanged.
            linearMass = LinearMass;
            radius = Radius;
        }


    }

}
