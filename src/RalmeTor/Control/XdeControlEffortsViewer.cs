using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Control.Component;
using Zenject;
using XdeNetwork;
using System.Threading.Tasks;

/**
 * \file XdeControlEffortsViewer.cs
 * \brief Implementation of the control effort viewer.
 */


namespace RalmeTor.Control
{
    /**
     * \class XdeControlEffortsViewer
     * \brief This class is used to draw the control forces and torques applied to rigid bodies.
     */
    [AddComponentMenu("XDE/Control/Control Efforts Viewer")]
    public class XdeControlEffortsViewer : XdeBehaviour
    {
        // This class is used to avoid a bug that happens while loading count(xde_types.pair_string_double ratios) > 0. At this point the data has size 0, apparently the loader fails to set it to non zero. It causes a crash.
        [System.Serializable]
        public class XdeControlRatio
        {
            /// <summary>
            /// Kept serializable in a list, since Unity cannot serialize the Dictionary used at
            /// runtime.
            /// </summary>
            public XdeRigidBody body;
            public Displacement localDisp;
            public bool show;
            /// <summary>
            /// Expected in the range 0 to 1 to map between minScale and maxScale; it is not clamped
            /// here.
            /// </summary>
            public float ratio;

            public XdeControlRatio(XdeRigidBody b, Displacement d, bool s)
            {
                body = b;
                localDisp = d;
                show = s;
            }
        }

        //Custom serializable class with RB to avoid heavy copying of all the rigid body of the XDE scene
        [System.Serializable]
        public class PairRBDouble
        {
            public XdeRigidBody body;
            public double torque;
            public PairRBDouble(XdeRigidBody b, double t)
            {
                body = b;
                torque = t;
            }
        }
		
		/// <summary>
		/// Reused each frame to avoid reallocating the instance matrix list.
		/// </summary>
		List<Matrix4x4> effortsToDraw  = new List<Matrix4x4>();

		[HideInInspector]public bool usePredefinedMaxTorques = true;            //!< Defines of the predefined max torques should be used
        [HideInInspector] public float defaultMaxTorque = 50;                   //!< Default value for max torque
        [HideInInspector] public List<PairRBDouble> customMaxTorques = new List<PairRBDouble>();    //!< Max torques defined in the editor window

        [HideInInspector] public xde_types.vector_pair_string_double ratios = new xde_types.vector_pair_string_double(); //!< A histotry of the values of the max torques per axis

        public float minScale = 0.05f;   //!< Minimum scale to draw the ratio
        public float maxScale = 0.2f;    //!< Maximum scale to draw the ratio

        //!< The values of the ratios to draw
        
        //!< No other option for serialization than serializing the whole list and reconstructing the dictionary after
        [HideInInspector]
        [SerializeField]
        public List<XdeControlRatio> serializedBodyRatios = new List<XdeControlRatio>();
        public Dictionary<XdeRigidBody, XdeControlRatio> bodyRatios = new Dictionary<XdeRigidBody, XdeControlRatio>();

        public bool showRatios = true;		//!< To draw or not the ratios
        public Material effortsMaterial;	//!< Material used to draw the efforts application points
        private Mesh effortMesh;			//!< Mesh used to draw the efforts application points

        [Inject] private UCControlEffortsViewer m_component = null;

        public override IUnityComponent UnityComponent
        {
            get { return m_component; }
        }

        public UCControlEffortsViewer Component
        {
            get { return m_component; }
        }

        [Inject]
        void Register()
        {
            if(EnabledInHierarchy(this))
            {
                m_component.RegisterBehaviour(this);
            }
        }

        public XdeControlEfforts efforts;   //!< Reference to the efforts control component

        /**
         * \brief Handler for the simulation start event.
         *
         *This event is emitted once the simulator begins its work. The efforts ratios are refreshed to acount for the new dynamic of the model.
         */
        public async Task OnSimulationStarted()
        {
            RefreshBodyRatios();
            await Task.FromResult(0);
        }

        /**
         * \brief Unity initializer.
         *
         * Unitlity function that is called when the component is added to a GameObject.
         */
        void Reset()
        {
            efforts = GetComponent<XdeControlEfforts>();
            // The template must exist before ratios are built so Update has a mesh to draw.
            ResetTemplateRatio();
            ResetBodyRatios();
        }

        /**
         * \brief Unity initializer.
         *
         * Unity function that is called when the simulation starts.
         */
        void Start()
        {
            // Gives the ratios container a non-empty data list before any loader touches it.
            ratios.data = new XSMList<xde_types.pair_string_double>();
            ResetTemplateRatio();
            RefreshBodyRatios();
        }

        /**
         * \brief Initalisation of the efforts template.
         *
         * This function generates the prefab for each efforts application point.
         */
        void ResetTemplateRatio()
        {
            if (effortsMaterial == null)
            {
                // Falls back to a red instanced material only when none was assigned; if the
                // shader is missing the material stays null.
                Shader shader = Resources.Load("ControlEffortsShader") as Shader;
                if (shader != null)
                {
                    effortsMaterial = new Material(shader);
                    effortsMaterial.SetColor("_Color", Color.red);
                    effortsMaterial.enableInstancing = true;
                }
            }

            // A temporary cube is created just to take its shared mesh, then destroyed at once so
            // it never appears in the scene.
            GameObject pObj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            effortMesh = pObj.GetComponent<MeshFilter>().sharedMesh;
            DestroyImmediate(pObj);
        }

        /**
         * \brief Resets the ratios table to 0.
         *
         * This methods is called in order to reset the bodyRatios var.
         */
        public void ResetBodyRatios()
        {
            // Dropping the serialized list discards saved show flags, so every body reverts to
            // shown.
            serializedBodyRatios.Clear();
            RefreshBodyRatios();
        }


        /**
         * \brief Refreshes the body ratios.
         *
         * Refreshes the body ratios in the XdeControlEffortsViewer.bodyRatios dictionary. This method builds a ratio entry for each rigid body of the model. It should be called each time the structure of the simulated robot changes. Note that XdeControlEffortsViewer.OnSimulationStarted already calls this method.
         */
        public void RefreshBodyRatios()
        {
            bodyRatios.Clear();
            // Depends on efforts and its model being set; the chain is rebuilt from the root body
            // first.
            efforts.model.UpdateBodies();

            for (int i = 0; i < efforts.model.Bodies.Count; ++i)
            {
                XdeRigidBody body = efforts.model.Bodies[i];
                RefreshBodyRatio(body);
            }

            // Restores the per-body show flags saved from a previous run; entries for bodies no
            // longer in the chain are lost.
            for(int i = 0; i < serializedBodyRatios.Count; i++)
            {
                if (bodyRatios.ContainsKey(serializedBodyRatios[i].body))
                {
                    bodyRatios[serializedBodyRatios[i].body].show = serializedBodyRatios[i].show;
                }
            }
            // The serialized list is rewritten to mirror the dictionary so it persists the current
            // set.
            serializedBodyRatios.Clear();
            foreach(var r in bodyRatios.Values)
            {
                serializedBodyRatios.Add(r);
            }
        }

        private void RefreshBodyRatio(XdeRigidBody body)
        {
            if (body == null)
            {
                return;
            }

            Displacement d = Displacement.identity;
            // Only hinge joints place the marker at the joint; other joint types and bodies
            // without a joint use the body origin.
            var joint = body.GetComponent<XdeJoint>() as XdeHingeJoint;
            if (joint != null)
            {
                Vector3 jointPos = joint.center;
                // The joint center is taken in the configuration transform if present, else in the
                // parent body's space, else used as world coordinates.
                if (joint.configurationTransform != null)
                {
                    jointPos = joint.configurationTransform.TransformPoint(jointPos);
                }
                else if (joint.parentBody != null)
                {
                    jointPos = joint.parentBody.transform.TransformPoint(jointPos);
                }

                // Converts the world joint position into the joint's transform local frame.
                d.position = Displacement.FromTransformWorld(joint.transform).inverse * jointPos;
            }
            else
            {
                d.position = new Vector3(0, 0, 0);
            }

            d.rotation = new Quaternion(0, 0, 0, 1);

            if (!bodyRatios.ContainsKey(body))
            {
                bodyRatios.Add(body, new XdeControlRatio(body, d, true));
            }
            else
            {
                // Existing entries keep their show flag and ratio; only the placement is updated.
                bodyRatios[body].localDisp = d;
            }
        }

        /**
        * \brief Unity frame update.
        *
        * Draws the efforts application points and the value of the efforts meter if showRatios is set to true.
        */
        void Update()
        {
            if(showRatios)
            {
                effortsToDraw.Clear();
                foreach(XdeControlRatio bodyRatio in bodyRatios.Values)
                {
                    if(!bodyRatio.show)
                    {
                        continue;
                    }
                    var ratio = bodyRatio.ratio;
                    // With minScale 0.05, maxScale 0.2 and ratio 0.5 the cube edge is 0.05 + 0.15
                    // * 0.5 = 0.125.
                    float scale = minScale + (maxScale - minScale) * ratio;

                    Displacement worldDispWrench = Displacement.FromTransformWorld(bodyRatio.body.transform) * bodyRatio.localDisp;

                    effortsToDraw.Add(Matrix4x4.TRS(worldDispWrench.position, worldDispWrench.rotation, scale * Vector3.one));

                }

                //0 is submesh index
                Graphics.DrawMeshInstanced(effortMesh, 0, effortsMaterial, effortsToDraw);
            }
        }

        public async void UpdateMaxTorques()
        {
            await UpdateMaxTorquesAsync();
        }

        public async Task UpdateMaxTorquesAsync()
        {
            if (m_component != null)
            {
                await m_component.UpdateMaxTorquesAsync();
            }
        }
    }
}
