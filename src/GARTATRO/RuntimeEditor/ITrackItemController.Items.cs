/*
 * Declares the item arrays a track exposes: all, unselected and selected.
 */
using System;
using System.Collections.Generic;

namespace GARTATRO.RuntimeEditor
{
    public partial interface ITrackItemController
    {
        TrackItem[] AllItems      { get; }
        TrackItem[] Items         { get; }
        TrackItem[] SelectedItems { get; }

    }
}
