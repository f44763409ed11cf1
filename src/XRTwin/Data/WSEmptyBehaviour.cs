namespace XRTwin.Data
{
    /// <summary>
    /// WSEmptyBehaviour marks a web-service feature whose settings live only on the part's
    /// components (conveyor, assembly, set position, collider): it stores nothing but the feature.
    /// </summary>
    [System.Serializable]
    public class WSEmptyBehaviour : Behaviour
    {
        public WSEmptyBehaviour(Feature p_feature) : base(p_feature)
        {
        }

        public override Behaviour Clone()
        {
            return new WSEmptyBehaviour(Feature);
        }
    }
}
