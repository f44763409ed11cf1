using System;
using System.Collections.Generic;
using System.Globalization;
using xde.client.robots;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Robots
{
    /// <summary>
    /// Draws one slider panel per PD controller and sends the slider positions to the controllers
    /// every frame.
    /// </summary>
    [AddComponentMenu("XDE/Robots/Xde Robot GUI")]
    public class XdeRobotGUI : MonoBehaviour
    {
        /// <summary>
        /// definitions
        /// </summary>

        // each controller is in charge of the robot associated with it
        public XdeRobotPDController[] robotControllers;

        private List<XdeRobotGUIInternal> robotGUIInternal = new List<XdeRobotGUIInternal>();

        /// <summary>
        /// Class to handle the GUI of one robot
        /// </summary>
        private class XdeRobotGUIInternal
        {
            private XdeRobotPDController robotController;

            private List<XdeUnitJoint> unitJtsList;
            private float[,] minmaxValues;
            private bool isActive = true;

            public XdeRobotGUIInternal(XdeRobotPDController robotController)
            {
                this.robotController = robotController;

                unitJtsList = new List<XdeUnitJoint>();
                // construct a list full of the XdeUnitJoints of the robot
                for (int i = 0; i < robotController.robot.robotBodies.Length; i++)
                {
                    var unitJt = robotController.robot.robotBodies[i].body.GetComponent<XdeUnitJoint>();
                    // Only reducible unit joints get a slider, so slider index i is assumed to
                    // match desiredPosition index i.
                    if (unitJt != null && unitJt.CanBeReduced)
                    {
                        unitJtsList.Add(unitJt);
                    }
                }

                // initialise the array that contains the minimum
                // and maximum values of each joint
                minmaxValues = new float[unitJtsList.Count, 2];
                for (int i = 0; i < unitJtsList.Count; i++)
                {
                    // copy the minimum and maximum values of each joint into the array
                    // one element is a hinge joint
                    if (unitJtsList[i] as XdeHingeJoint)
                    {
                        minmaxValues[i, 0] = ((XdeHingeJoint)unitJtsList[i]).minValue;
                        minmaxValues[i, 1] = ((XdeHingeJoint)unitJtsList[i]).maxValue;
                    }
                    // one element is a prismatic joint
                    else if (unitJtsList[i] as XdePrismaticJoint)
                    {
                        minmaxValues[i, 0] = ((XdePrismaticJoint)unitJtsList[i]).minValue;
                        minmaxValues[i, 1] = ((XdePrismaticJoint)unitJtsList[i]).maxValue;
                    }
                }

            }
            // Update the controller desired position as readings from slider
            public void Update()
            {
                if (isActive)
                {
                    // When the panel toggle is off, nothing is written, so the controller keeps
                    // its last order.
                    robotController.Write(robotController.desiredPosition, robotController.desiredVelocity);
                }
            }

            // method that constructs the graphic interface
            public int OnGUIRobot(int height)
            {
                int width = 380;
                int nbInputs = unitJtsList.Count;
                int depth = 30 + 40 * nbInputs;

                GUI.BeginGroup(new Rect(30, height + 30, width, depth));
                GUI.Box(new Rect(0, 0, width, depth), robotController.robot.gameObject.name);

                isActive = GUI.Toggle(new Rect(300f, 0f, 20f, 20f), isActive, "");

                // looped to assign a label and a slider and a text input to each value
                for (int i = 0; i < unitJtsList.Count; i++)
                {
                    // init the label
                    GUI.Label(new Rect(10, 30 + i * 40, 100, 30), unitJtsList[i].gameObject.name);
                    // inits the slider
                    // update the desired position to allow for every change made in the GUI
                    try
                    {
                        float sliderValue = GUI.HorizontalSlider(new Rect(120f, 35 + i * 40, 200f, 30f),
                            (float)robotController.desiredPosition[i], minmaxValues[i, 0], minmaxValues[i, 1]);
                        // The text field shows the slider value and the parsed text becomes the
                        // desired position, so typing overrides the slider.
                        robotController.desiredPosition[i] = float.Parse(GUI.TextField(new Rect(330, 30 + i * 40, 50, 30),
                            sliderValue.ToString()), NumberStyles.Float);

                    }
                    
                    // TextField raises an exception when the field is left empty
                    catch (FormatException)
                    {
                    }
                    
                }

                GUI.EndGroup();
                // The leading plus is unary and has no effect on the returned value.
                return+ depth;
            }
        }

        /// <summary>
        /// methods of the robot gui
        /// </summary>

        void Reset()
        {
            robotControllers = GetComponentsInChildren<XdeRobotPDController>();
        }

        void Awake()
        {
            if (robotControllers == null)
            {
                robotControllers = GetComponentsInChildren<XdeRobotPDController>();
            }
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        // contains the calls to OnGUIRobot() to get the one gui that handles all the robots
        void OnGUI()
        {
            // if there is least one controller
            // and if all robots are created
            if (enabled && robotControllers.Length != 0 && robotControllers[0].HasComponent)
            {
                int height = 0;
                foreach (var robotGUIInternal in robotGUIInternal)
                {
                    // OnGui returns the height of the newly made group which contains this robot gui components
                    height += robotGUIInternal.OnGUIRobot(height);  
                }

            }
        }

        /// <summary>
        /// Panels are built in Start, so controllers added to the array later get no panel.
        /// </summary>
        void Start()
        {
            // looped to initialise each gui for each robot at the beginning
            foreach (XdeRobotPDController robotController in robotControllers)
            {
                robotGUIInternal.Add(new XdeRobotGUIInternal(robotController));
            }
        }

        void Update()
        {
            // looped to send the desired positions of each robot every frame
            foreach (XdeRobotGUIInternal robotGUIInternal in robotGUIInternal)
            {
                robotGUIInternal.Update();
            }

        }

    }
}
