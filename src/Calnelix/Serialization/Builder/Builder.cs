/*
 * Plain mutable classes hold a scene tree with no logic of their own. BView points to a root
 * BNode, and each BNode holds child nodes and a list of BObjectModel entries. BNode and
 * BObjectModel both implement IIdent, so code can read or set their TrackBase through the
 * interface.
 */
using Calnelix.Serialization.Core;
using System;
using System.Collections.Generic;

namespace Calnelix.Serialization.Builder
{
    public interface IIdent
    {
        TrackBase Track { get; set; }
    }

    // B for Builder's classes

    public class BObjectModel : IIdent
    {
        public ObjectModel Object { get; set; }

        public MaterialBase Material { get; set; }

        public TrackAlpha TrackAlpha { get; set; }

        public TrackColor TrackColor { get; set; }

        public TrackBase Track { get; set; }
    }

    public class BView
    {
        public BNode Root { get; set; }
    }

    public class BNode : IIdent
    {
        public string BomId;

        /// <summary>
        /// Each new BNode gets a fresh random Guid unless a caller assigns one.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public TransformationQuaternionScale Frame { get; set; }

        /// <summary>
        /// Childs and Objects have no initializer, so they stay null until assigned.
        /// </summary>
        public List<BNode> Childs { get; set; }

        public List<BObjectModel> Objects { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string ExternalId { get; set; }

        public TrackBase Track { get; set; }

        /// <summary>
        /// Returns Name, which is null if it was never set.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
