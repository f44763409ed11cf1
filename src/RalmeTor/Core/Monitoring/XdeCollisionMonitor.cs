using System;
using UnityEngine;
using RalmeTor.Core.Collision.Monitoring;

namespace RalmeTor.Core.Monitoring
{
    /// <summary>
    /// The former name of the collider monitor, which the deprecated collision viewer reads.
    /// </summary>
    [Obsolete("Deprecated: you should use XdeColliderMonitor instead.")]
    [AddComponentMenu("")]
    public class XdeCollisionMonitor : XdeColliderMonitor
    {
    }
}
