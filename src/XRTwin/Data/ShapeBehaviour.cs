/*
 * Holds the face data computed for a mesh: a face id for each triangle, and the list of faces,
 * serialized as binary fields 0 and 1. Copies and clones share the id array but each gets its own
 * face list holding the same elements.
 */
using System.Collections.Generic;
using ModestTree;
using UnityEngine;

namespace XRTwin.Data
{
    [System.Serializable]
    public class ShapeBehaviour : Behaviour
    {
        #region Attributes
        [BinaryField(0), SerializeField]
        public int[] triangleFaceIds;

        [BinaryField(1), SerializeField]
        public List<Face> faces;
        #endregion

        #region Constructor
        public ShapeBehaviour(Feature p_feature) : base(p_feature)
        {
            triangleFaceIds = new int[] { };
            faces = new List<Face>();
        }

        public ShapeBehaviour(ShapeBehaviour p_behaviour) : base(p_behaviour)
        {
            triangleFaceIds = p_behaviour.triangleFaceIds;
            faces = new List<Face>(p_behaviour.faces);
        }
        #endregion

        #region Methods
        /// <summary>
        /// True once either the face list or the triangle id array holds something; both empty
        /// means nothing was computed for the mesh.
        /// </summary>
        public bool IsComputedForMesh()
        {
            return !faces.IsEmpty() || !triangleFaceIds.IsEmpty();
        }
        #endregion

        #region Copy
        /// <summary>
        /// A behaviour of another type is ignored. Only the two data fields are taken over, not the
        /// base behaviour's state.
        /// </summary>
        public override void Copy(Behaviour p_behaviour)
        {
            ShapeBehaviour l_behaviour = p_behaviour as ShapeBehaviour;
            if(l_behaviour == null) { return; }
            triangleFaceIds = l_behaviour.triangleFaceIds;
            faces = new List<Face>(l_behaviour.faces);
        }

        public override Behaviour Clone()
        {
            ShapeBehaviour l_clone = new ShapeBehaviour(Feature);
            l_clone.Copy(this);
            return l_clone;
        }
        #endregion
    }
}
