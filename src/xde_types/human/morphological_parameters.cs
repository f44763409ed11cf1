namespace xde_types.human
{
    /// <summary>
    /// Body measurements (m) and segment masses (kg) of a manikin, in the field order of
    /// xde_morphological_parameters.
    /// </summary>
    public class morphological_parameters
    {
        public double topHead;
        public double footLength;
        public double armSpan;
        public double ankleHeight;
        public double kneeHeight;
        public double hipHeight;
        public double hipWidth;
        public double shoulderHeight;
        public double upperArmLength;
        public double forearmLength;
        public double handLength;
        public double headMass;
        public double handMass;
        public double forearmMass;
        public double upperArmMass;
        public double footMass;
        public double shankMass;
        public double thighMass;
        public double upperTrunkMass;
        public double middleTrunkMass;
        public double lowerTrunkMass;
    }
}
