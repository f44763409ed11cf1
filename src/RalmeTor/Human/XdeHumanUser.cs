/*
 * Serializable per-user record holding a client id, prefab and spawned instance, height and mass,
 * plus the skeleton device, collision group and contact material.
 */
using System;
using UnityEngine;

using RalmeTor.Core;
using RalmeTor.Core.Collision;

namespace RalmeTor.Human
{
	[Serializable]
	public class XdeHumanUser
	{
        public string clientId = "";

		public GameObject prefab;
		public GameObject instance;

        [Bounds(0, true, "x0 must be null or > 0")]
        public double height;
		[Bounds(0, true, "x0 must be null or > 0")]
        public double mass;

		public XdeSkeletonDevice device;
		public XdeCollisionGroup collisionGroup;
		public XdeContactMaterial contactMaterial;
	}
}
