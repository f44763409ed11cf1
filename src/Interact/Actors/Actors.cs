namespace Interact.Actors
{
    /// <summary> How a user sees the simulation: a desktop screen or a head-mounted display. </summary>
    public enum DisplayDevice { DESKTOP, HMD }

    /// <summary> What drives a user's hands: nothing, or the XR controllers. </summary>
    public enum HandTracking { NONE, CONTROLLER }

    /// <summary> What tracks a user's body: nothing. </summary>
    public enum BodyTracking { NONE }
}
