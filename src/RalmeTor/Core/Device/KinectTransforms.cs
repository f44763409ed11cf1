/*
 * Editor-only generator that fills this GameObject with one child node per user and joint. Each
 * node holds a KinectTransform for that body and joint, plus a small cube marker colored per user.
 * Regenerating first destroys the nodes made by the previous generation.
 */
namespace RalmeTor.Core.Device
{
	using UnityEngine;
	using System.Collections.Generic;

	[AddComponentMenu("XDE/Kinect/Kinect Transforms")]
	public class KinectTransforms : MonoBehaviour
	{
		public int numUsers = 6;
		public int numJoints = 21;
		public bool absolute = false;
		public Transform baseFrame;

		public List<Color> colors = new List<Color> {
			Color.blue, Color.red, Color.yellow, Color.green, Color.gray, Color.magenta };

		List<GameObject> kinectNodesList = new List<GameObject>();

		public void GenerateKinectNodes()
		{
			if (Application.isPlaying) {
				Debug.Log("Kinect: you cannot create nodes at runtime.");
				return;
			}

			ClearKinectNodes();
			for (int i = 0; i < numUsers; ++i) {
				for (int j = 0; j < numJoints; ++j) {
					GameObject root = new GameObject("User " + i.ToString() + " - Joint " + j.ToString());
					root.transform.parent = this.transform;

					root.transform.localPosition = new Vector3(0, 0, 0);
					root.transform.localRotation = new Quaternion(0, 0, 0, 1);
					root.transform.localScale = new Vector3(1, 1, 1);

					KinectTransform kt = root.AddComponent<KinectTransform>();
					// deviceId is left at its default of 0, so every generated node follows device
					// 0.
					kt.bodyId = i;
					kt.jointId = j;
					kt.absolute = absolute;
					kt.baseFrame = baseFrame;

					GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Cube);
					marker.transform.parent = root.transform;

					marker.transform.localPosition = new Vector3(0, 0, 0);
					marker.transform.localRotation = new Quaternion(0, 0, 0, 1);
					marker.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
					// The marker keeps its mesh but loses the collider that CreatePrimitive adds.
					var box = marker.GetComponent<BoxCollider>();
					if (box) {
						DestroyImmediate(box);
					}

					Material mat = new Material(Shader.Find("Diffuse"));
					// colors needs at least numUsers entries; the default six colors cover the
					// default six users, and a seventh user throws.
					mat.SetColor("_Color", colors[i]);
					marker.GetComponent<MeshRenderer>().material = mat;

					kinectNodesList.Add(root);
				}
			}
		}

		void ClearKinectNodes()
		{
			List<GameObject> nodes = new List<GameObject>();
			foreach (var node in kinectNodesList) {
				nodes.Add(node);
			}

			foreach (var node in nodes) {
				DestroyImmediate(node);
			}
			kinectNodesList.Clear();

		}

	}
}
