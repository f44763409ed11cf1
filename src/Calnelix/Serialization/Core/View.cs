using System;
using System.Collections.Generic;
using Calnelix.Serialization.Core;
using Calnelix.Serialization.Intrefaces.Internal;
using ProtoBuf;


namespace Calnelix.Serialization.Core
{
    /// <summary>
    /// View root class
    /// 
    /// </summary>
    [ProtoContract]
    public class View
    {
        /// <summary>
        /// Not marked required, so a missing id reads back as an empty Guid.
        /// </summary>
        [ProtoMember(1)]
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Scene root node
        /// </summary>
        [ProtoMember(2, IsRequired = true)]
        public Node Root
        {
            get;
            set;
        }

        /// <summary>
        /// List of tracks (view dependant)
        /// </summary>
        [ProtoMember(3)]
        public List<TrackBase> Tracks
        {
            get;
            set;
        } = new List<TrackBase>();

        /// <summary>
        /// List of labels (view dependant)
        /// </summary>
        [ProtoMember(4, IsRequired = false)]
        public LabelsData Labels
        {
            get;
            set;
        }

        /// <summary>
        /// List of view layers
        /// </summary>
        [ProtoMember(5)]
        public Dictionary<string, List<Guid>> Layers { get; set; } = new Dictionary<string, List<Guid>>();

        /// <summary>
        /// 2D dimensions
        /// </summary>
        [ProtoMember(6)]
        public TwoDimDataContainer TwoDimContainer { get; set; }

        /// <summary>
        /// PMI and other smarter
        /// data 
        /// </summary>
        [ProtoMember(7)]
        public MeasuresData Measures { get; set; }

        [ProtoMember(8)]
        public List<Polyligne> Polylignes { get; set; } = new List<Polyligne>();
    }
}
