using System;
using UnityEngine;

// RalmeTor namespace
namespace RalmeTor.Core
{
    /// <summary>
    /// XDE layer reference.
    /// </summary>
    [Serializable]
    public struct XdeLayerRef
    {
        /// <summary>
        /// matrix : XDE layer reference matrix. Layers are distributed on a 2D matrix to handle more layers.
        /// </summary>
        public XdeLayers matrix;
        /// <summary>
        /// layer : Layer index object.
        /// </summary>
        public int layer;
    }
}
