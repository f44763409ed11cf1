using System.Collections.Generic; // for list
using UnityEngine;

using System.Runtime.ExceptionServices;


namespace RalmeTor.Hand.Device {
  [AddComponentMenu("XDE/Leap Motion/Leap Motion Transforms")]
  public class LeapMotionTransforms : MonoBehaviour {
    public int deviceId = 0;
    public bool absolute = false; // must match the server settings
    public Transform baseFrame = null;

    // The list of generated game objects
    private List<GameObject> leapMotionNodesList = new List<GameObject>();

    public void GenerateLeapMotionNodes() {
      // Not allowed in player mode
      if (Application.isPlaying) {
        Debug.Log("Leap Motion: you cannot create nodes at runtime.");
        return;
      }
      // Destroy the existing internal list
      ClearLeapMotionNodes();
      // Recreate nodes
      for (int i = 0; i < 2; ++i) {
        // 2 hands times 23 bones gives 46 nodes per call, each named by hand then bone.
        for (int j = 0; j < 23; ++j) {
          // Create a new go
          GameObject go = new GameObject(((xde_types.leap_hands)i).ToString() + ((xde_types.leap_bones)j).ToString());
          // Ensure its a child of this transform, and reset all transforms (maintains consistency)
          go.transform.parent = transform;
          go.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
          go.transform.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
          go.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
          // Add the component to this node
          LeapMotionTransform lmt = go.AddComponent<LeapMotionTransform>();
          // Set the public values (do not necessarily want same as the 'parent')
          lmt.deviceId = deviceId;
          // The loop indices are cast straight to the enums, so both enums must cover 0 to 1 and 0
          // to 22.
          lmt.handSide = (xde_types.leap_hands)i;
          lmt.boneId = (xde_types.leap_bones)j;
          lmt.absolute = absolute;
          lmt.baseFrame = baseFrame;
          // Give them visual representation so you can see them moving
          GameObject visualCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
          visualCube.transform.parent = go.transform;
          visualCube.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
          visualCube.transform.localRotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);
          // A 0.01 scale makes each marker cube one centimetre across in Unity units.
          visualCube.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
          // Remove the colliders on these nodes
          BoxCollider box = visualCube.GetComponent<BoxCollider>();
          if (box) {
            // Only the collider on the cube is removed, so the small visual marker never takes
            // part in physics or collision with the scene.
            DestroyImmediate(box);
          }
          // Add the completed node to the list of nodes
          leapMotionNodesList.Add(go);
        }
      }
    } // GenerateLeapMotionNodes()

    // Clear the existing Leap Motion nodes
    private void ClearLeapMotionNodes() {
      // Nodes made before this component was reloaded are not in the list, so they are not removed
      // here.
      List<GameObject> deleteList = new List<GameObject>();
      foreach (GameObject go in leapMotionNodesList) {
        deleteList.Add(go);
      }
      // Each node is destroyed from a copy, and the tracked list is emptied afterwards, so no
      // destroyed object is left in it.
      foreach (GameObject go in deleteList) {
        DestroyImmediate(go);
      }
      leapMotionNodesList.Clear();
    } // ClearLeapMotionNodes()
  } // class LeapMotionTransforms()
} // namespace RalmeTor.Hand.Device
