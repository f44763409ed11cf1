/*
 * Holds parsed tabulated data as lines of levels, each level being a vertical distance plus a list
 * of three-component points.
 */
using UnityEngine;
using System.Collections.Generic;

namespace RalmeTor.Core
{
    public class TabulatedRaw
    {
        public List<TabulatedLine> lines = new List<TabulatedLine>();

        public class TabulatedLine
        {
            public int number;
            /// <summary>
            /// Filled in only by the parser's validity check, from the first level's count.
            /// </summary>
            public int nbHorizPoints;
            public List<TabulatedLevel> levels = new List<TabulatedLevel>();
        }
        public class TabulatedLevel
        {
            /// <summary>
            /// Count read from the level's header row; the parser stops adding points to this level
            /// once pointData reaches it.
            /// </summary>
            public int nbHorizPoints;
            public float verticalDistance;
            public List<Vector3> pointData = new List<Vector3>();
        }
    }
}
