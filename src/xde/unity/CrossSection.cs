/*
 * Drives a shader cutting plane from a child GameObject. Awake finds or creates the child named
 * "xde.unity.plane" and turns on the global _cuttingOn flag. Update turns the child's position and
 * up vector into a plane equation through OctopclCrossSection.getPlane and publishes it as the
 * global _planeEquation. OnDestroy turns the flag off and destroys the child. Because of
 * ExecuteInEditMode, all of this also runs in the editor.
 */
using UnityEngine;
using UnityEngine.Rendering;
using cysario.unity;

namespace xde.unity
{
    [ExecuteInEditMode]
    public class CrossSection : MonoBehaviour
    {
        public GameObject pointcloud;
        [HideInInspector]
        public GameObject plane;

        void Awake()
        {
            // Looking the child up by name first lets an existing plane be reused instead of
            // adding a second one with the same name.
            Transform child = transform.Find("xde.unity.plane");
            if (child == null)
            {
                // create plane as child gameobject
                plane = new GameObject("xde.unity.plane");
                plane.transform.parent = gameObject.transform;
                plane.transform.position = Vector3.zero;
                plane.transform.rotation = Quaternion.identity;
                plane.transform.localScale = Vector3.one;
            }else{
                // reuse existing plane
                plane = child.gameObject;
            }

            // shader function
            Shader.SetGlobalInt("_cuttingOn", 1);
        }

        void OnDestroy()
        {
            // shader function
            Shader.SetGlobalInt("_cuttingOn", 0);

            // delete plane again
            DestroyImmediate(plane);
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // pointcloud only gates the update and nothing else here reads it, so without an
            // assigned point cloud the last published plane stays in effect.
            if(pointcloud == null){
                return;
            }

            Vector4 planeEquation = OctopclCrossSection.getPlane(plane.transform.position, plane.transform.up);
            Shader.SetGlobalVector("_planeEquation", planeEquation);
        }
    }
}
