using System;

namespace XRTwin
{
    /// <summary>The tools of the scene view; a set of them (such as the tools showing a tooltip) is a combination of flags.</summary>
    [Flags]
    public enum InteractiveTool
    {
        SELECTION = 0,
        MANIPULATION = 1 << 0,
        MOVEORIGIN = 1 << 1,
        MEASURE = 1 << 2,
        OBJECTSNAPPING = 1 << 3,
        PICKSHAPE = 1 << 4,
        PICKCOLOR = 1 << 5,
        SCREENSHOT = 1 << 6
    }

    /// <summary>A tool that follows the application's design and simulation modes.</summary>
    public interface IInteractiveTool
    {
        InteractiveTool Tool { get; }
        void OnDesignEntered();
        void OnDesignExited();
        void OnSimulationEntered();
        void OnSimulationExited();
    }
}
