using System;

namespace XRTwin.AppLogic.Scene.Cameras
{
    /// <summary>
    /// What a camera shows from: a desktop view, a headset, a tablet, a stereo display, or a view
    /// from first or third person. A user's camera is named by where it looks from: from outside
    /// the user's body is the desktop's view, from within it the headset's (the rules filter
    /// DESKTOP and VR).
    /// </summary>
    public enum ViewType
    {
        DESKTOP,
        VR,
        TABLET,
        STEREO,
        FIRST_PERSON,
        THIRD_PERSON,
        EXTERNAL = DESKTOP,
        WITHIN = VR
    }

    /// <summary>
    /// Application modes a camera serves; flags, so a camera may serve both.
    /// </summary>
    [Flags]
    public enum Mode
    {
        NONE = 0,
        EDITOR = 1 << 0,
        PLAY = 1 << 1
    }

    /// <summary>
    /// Who uses the camera: the acting user, a viewer, or the system.
    /// </summary>
    public enum Role
    {
        ACTOR,
        VIEWER,
        SYSTEM
    }
}
