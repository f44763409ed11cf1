using UnityEngine;
using xde.unity.math;

namespace XdeStereo
{
	/// <summary>
	/// Off-axis screen rectangle (left, right, top, bottom) in screen-plane units, plus depth
	/// limits, used to build an asymmetric projection.
	/// </summary>
	public class Portal
	{
		public float r = 0.0f;
		public float l = 0.0f;
		public float t = 0.0f;
		public float b = 0.0f;
		
		/// <summary>
		/// Setting the width recentres it on zero. For example, w = 2 gives l = -1 and r = 1.
		/// </summary>
		public float w
		{
			get { return r - l; }
			set
			{
				l = -0.5f * value;
				r = 0.5f * value;
			}
		}
		public float h
		{
			get { return t - b; }
			set 
			{ 
				t = 0.5f * value; 
				b = -0.5f * value; 
			}
		}
		public float zNear = 0.01f;
		public float zFar = 100f;
		public float zPortal = 0f; // near emergence plane
		public bool legacyClipping = true;

		public Portal Add(Vector3 offset)
		{
			Portal result = new Portal();
			result.l = offset.x + this.l;
			result.r = offset.x + this.r;
			result.t = offset.y + this.t;
			result.b = offset.y + this.b;
			// Adds the offset to result.zPortal, which is still 0 in the new object, not to
			// this.zPortal; the source portal's depth is not carried over.
			result.zPortal = offset.z + result.zPortal;
			result.legacyClipping = this.legacyClipping;
            result.zFar = this.zFar;
            result.zNear = this.zNear;

			return result;
		}
		/// <summary>
		/// Compute Portal matrix, on emergence plane at z=0, portal.zFar and portal.zNear are distances to it
		/// </summary>
		/// <param name="aspect"></param>
		/// <returns></returns>
		public Matrix4x4 GetD3DProj(float aspect)
		{
			// OpenGL-style layout despite the method name: clip z runs from -1 to 1 and w = -z.
			Matrix4x4 mat = Matrix4x4.zero;

			float n, d, f;
			// Legacy mode measures near and far from the camera; otherwise they are offsets from
			// the emergence plane at zPortal.
			if (legacyClipping)
			{
				n = Mathf.Abs(zNear);
				f = Mathf.Abs(zFar);
			}
			else
			{
				n = Mathf.Abs(zNear+zPortal);
				f = Mathf.Abs(-zFar+zPortal);
			}
			d = Mathf.Abs(zPortal);

			// n=zNear and f=zFar computed from zero emergence
			mat[0, 0] = (aspect * (2f * d / (r - l)));
			mat[0, 2] = aspect * (r + l) / (l - r);
			mat[1, 1] = (2f * d / (t - b));
			mat[1, 2] = (t + b) / (b - t);
			// If n equals f, these divide by zero.
			mat[2, 2] = (n + f) / (n - f);
			mat[2, 3] = (2f * n * f) / (n - f);
			mat[3, 2] = -1f;

			return mat;
		}
		public override string ToString()
		{
			return string.Format("(l {0:F2},r {1:F2},t {2:F2},b {3:F2})\n(zp {4:F2}, zn {5:F2}, zf {6:F2})",
					l,
					r,
					t,
					b,
					zPortal,
					zNear,
					zFar);
		}
	}
/// <summary>
/// Attach to a gameobject in world space to define a quad with sides parallel to x and y,
/// When overloading the older automatic option, use this script instead of the older XdePortal
/// </summary>
	[AddComponentMenu("XDE/Stereo/Screen Portal")]
	public class XdeScreenPortal : MonoBehaviour
	{
		/// <summary>
		/// screen width
		/// </summary>
		[UnityEngine.Tooltip("screen width")]
        public float w = 2.5f;
		[UnityEngine.Tooltip("screen height")]
        public float h = 1.9f;

        public Displacement center
        {
            get { return Displacement.FromTransformWorld(transform); }
        }

        public bool legacyClipping = true;

        /// <summary>
        /// Only refreshed when UpdatePortal is called; changing w, h or legacyClipping alone does
        /// not update it.
        /// </summary>
        Portal mportal = new Portal();
        public Portal portal
        {
            get { return mportal; }
        }


        public void UpdatePortal()
        {
            mportal.h = h;
            mportal.w = w;
            mportal.legacyClipping = legacyClipping;
        }

        // Just for visual debug
        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
			// vertices
			Vector3 tl = center * new Vector3(-w / 2, h / 2, 0);
			Vector3 tr = center * new Vector3(w / 2, h / 2, 0);
			Vector3 bl = center * new Vector3(-w / 2, -h / 2, 0);
			Vector3 br = center * new Vector3(w / 2, -h / 2, 0);

            // sample camera pos
            Vector3 eye = center * new Vector3(-0.45f * w, 0.45f*h, 0);
			Vector3 eyeprev = center * new Vector3(-0.45f * w, 0.45f * h, w /5);


			Gizmos.color = Color.green;

			//Draw edges
			Gizmos.DrawLine(tl, bl);
			Gizmos.DrawLine(tl, tr);
			Gizmos.DrawLine(bl, br);
			Gizmos.DrawLine(tr, br);

            // camera
            
            Gizmos.color = Color.red;
            Gizmos.DrawLine(eyeprev, eye);
            Gizmos.DrawSphere(eye, 0.02f);
        }
    }
}
