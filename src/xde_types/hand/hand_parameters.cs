using xde.unity.math;

namespace xde_types.hand
{
    /// <summary>
    /// Morphology of a parametric hand, in the field order of xde_hand_parameters: palm frame in
    /// the hand root, palm radius and mass, then one entry per finger.
    /// </summary>
    public class hand_parameters
    {
        public Displacementd H_palm_root;
        public double palm_radius;
        public double palm_mass;
        public XSMList<finger_parameters> fingers;
    }

    /// <summary>
    /// One finger: its base frame in the palm, then its bones from the palm outwards.
    /// </summary>
    public class finger_parameters
    {
        public Displacementd H_finger_palm;
        public XSMList<finger_bone_parameters> finger_bones;
    }

    public class finger_bone_parameters
    {
        public double length;
        public double radius;
        public double mass;
    }
}
