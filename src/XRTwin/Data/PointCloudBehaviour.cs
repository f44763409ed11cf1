namespace XRTwin.Data
{
    /// <summary>
    /// PointCloudBehaviour stores the file a point cloud is read from and how many points it may
    /// show at once (POINTCLOUD feature).
    /// </summary>
    [System.Serializable]
    public class PointCloudBehaviour : Behaviour
    {
        [BinaryField(0)] public string path = "";
        [BinaryField(1)] public uint pointBudjet;

        public PointCloudBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override void Copy(Behaviour p_behaviour)
        {
            if (p_behaviour is not PointCloudBehaviour l_behaviour)
                return;

            path = l_behaviour.path;
            pointBudjet = l_behaviour.pointBudjet;
        }

        public override Behaviour Clone()
        {
            PointCloudBehaviour l_result = new PointCloudBehaviour(Feature);
            l_result.Copy(this);
            return l_result;
        }
    }
}
