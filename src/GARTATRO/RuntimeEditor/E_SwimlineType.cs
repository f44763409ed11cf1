namespace GARTATRO.RuntimeEditor{

    /// <summary>
    /// Which kind of swimline a track shows: single keys or intervals.
    /// </summary>
    public enum E_SwimlineType{
        KEYS,
        INTERVALS,
        // The timeline editor's names: activity keys stand alone, shape keys pair into intervals.
        Activity = KEYS,
        Shape = INTERVALS
    }
}
