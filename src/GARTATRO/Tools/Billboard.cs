/*
 * Turns the object toward whichever camera is about to render it, and can also rescale it with
 * distance. On each render the alignment type is picked. The default is used when there are no
 * per-camera entries or when none matches the current camera. AlignTo then applies the optional
 * scale first and the rotation second.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GARTATRO.Tools
{
	public class Billboard : MonoBehaviour
	{
		[Header("Type")]
		[SerializeField]
		private BillboardType m_defaultType;

		[Header("Cameras")]
		[SerializeField]
		private List<CameraBillboard> m_otherCameras;

		[Header("Resizer")]
		[SerializeField]
		private bool  m_keepSameSize;

		[SerializeField]
		private float m_sizeScale;

		[SerializeField]
		private float m_minScale;

		[SerializeField]
		private float m_maxScale;


		public BillboardType DefaultType
		{
			get { return m_defaultType; }
			set { m_defaultType = value; }
		}
		public List<CameraBillboard> OtherCameras
		{
			get { return m_otherCameras; }
		}


		private void Awake()
		{
			// Guarantees a non-null list so the Count check during rendering never runs on null.
			if (m_otherCameras == null) m_otherCameras = new List<CameraBillboard>();
		}

		private void OnWillRenderObject()
		{
			if (m_otherCameras.Count == 0)
			{
				AlignTo(m_defaultType);
			}
			else
			{
				CameraBillboard cameraBillboard = m_otherCameras.Find(p_c => p_c.camera == Camera.current);
				// A found entry with a non-null camera supplies its own type; otherwise the
				// default type is used.
				AlignTo(cameraBillboard.camera != null ? cameraBillboard.type : m_defaultType);
			}
		}

		private void AlignTo(BillboardType p_billboardType)
		{
			if (m_keepSameSize)
			{
				float scale = (Camera.current.transform.position - transform.position).magnitude * m_sizeScale;
				// Clamping applies only when max exceeds min, so leaving both at zero leaves the
				// scale unclamped; e.g. distance 20 with size scale 0.05 gives a uniform scale of
				// 1.
				if (m_maxScale > m_minScale) scale = Mathf.Clamp(scale, m_minScale, m_maxScale);
				transform.localScale = new Vector3(scale, scale, scale);
			}

			switch (p_billboardType)
			{
				case BillboardType.SCREENALIGN:
				{
					transform.LookAt(transform.position + Camera.current.transform.forward, Vector3.up);
				} break;
				case BillboardType.FACECAMERA:
				{
					// Looks at the point mirrored through the object from the camera, so the
					// forward axis points away from the camera.
					transform.LookAt(transform.position - (Camera.current.transform.position - transform.position), Vector3.up);
				} break;
			}
		}
	}
}
