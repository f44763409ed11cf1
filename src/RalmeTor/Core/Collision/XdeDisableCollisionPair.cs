/*
 * Holds two body references, bodyI and bodyJ; its Start method is empty.
 */
using UnityEngine;

namespace RalmeTor.Core.Collision
{
	[AddComponentMenu("XDE/Collision/Xde Disable Collision Pair")]
	public class XdeDisableCollisionPair : MonoBehaviour
	{
		public XdeBody bodyI;
		public XdeBody bodyJ;
		
		public void Start()
		{		
		}
	}
}
