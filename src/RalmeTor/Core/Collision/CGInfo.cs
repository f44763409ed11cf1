using System;
using UnityEngine;
using xde;
using xde_types;
using xde_types.core;
using almedor;

namespace RalmeTor.Core.Collision
{
    /// <summary>
    /// Serializable so lists of rules can be edited and saved in the inspector.
    /// </summary>
    [System.Serializable]
    /// Helper structure to stock collision rules infos
    public class CGInfo
    {
        /// Collision mode
        public collision_mode mode;
        /// Collision group A
        public XdeCollisionGroup groupA;
        /// Collision group B
        public XdeCollisionGroup groupB;

        public CGInfo() { }

        public CGInfo(collision_mode m, XdeCollisionGroup g1, XdeCollisionGroup g2)
        { mode = m; groupA = g1; groupB = g2; }

        /// <summary>
        /// Shallow copy: both copies share the same group assets.
        /// </summary>
        public CGInfo(CGInfo info) 
        { mode = info.mode; groupA = info.groupA; groupB = info.groupB; }
        
    }
}
