/*
 * Scans every XdeRobot in the scene, reports problems in each robot's body list as Issue entries,
 * and can repair some of them. The options are exposed as an integer-keyed table built from the
 * private enum, and GetOption and SetOption map those integers onto the two public flags. The
 * list-taking CheckScene swaps in the caller's issue and modified-object lists before running, so
 * all results land there. Only the joint welded-state pass runs. It flags null bodies, bodies
 * without an XdeJoint, and robot-level welded flags; for prismatic and hinge joints it moves those
 * flags onto the joint unless dryrun is true.
 */
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots.Component;

namespace RalmeTor.Robots
{
    public class RobotChecker : ISceneChecker
    {
        /// <summary>
        /// The enum values double as the integer indices used by GetOptions, GetOption and
        /// SetOption, so renumbering them changes what callers' indices mean.
        /// </summary>
        private enum Options
        {
            CHECK_ROBOT_INITIAL_POSITION = 0,
            CHECK_ROBOT_JOINT_WELDED_STATE = 1,
        }

        public Dictionary<int, string> GetOptions()
        {
            Dictionary<int, string> options = new Dictionary<int, string>();
            // Keys come from the enum's underlying values and labels from its member names, so 1
            // maps to "CHECK_ROBOT_JOINT_WELDED_STATE".
            foreach (var item in System.Enum.GetValues(typeof(Options)))
            {
                options.Add((int)item, item.ToString());
            }
            return options;
        }

        public bool GetOption(int index)
        {
            switch (index)
            {
                case (int)Options.CHECK_ROBOT_INITIAL_POSITION:
                    return checkRobotInitialPosition;
                case (int)Options.CHECK_ROBOT_JOINT_WELDED_STATE:
                    return checkRobotJointWeldedState;
                // An unknown index reads as disabled rather than throwing.
                default:
                    return false;
            }
        }

        public void SetOption(int index, bool value)
        {
            // An unknown index is ignored and both flags stay unchanged.
            switch (index)
            {
                case (int)Options.CHECK_ROBOT_INITIAL_POSITION:
                    checkRobotInitialPosition = value;
                    break;
                case (int)Options.CHECK_ROBOT_JOINT_WELDED_STATE:
                    checkRobotJointWeldedState = value;
                    break;
            }
        }

        [SerializeField]
        public bool checkRobotInitialPosition = true;

        [SerializeField]
        public bool checkRobotJointWeldedState = true;

        public string ModuleName { get { return "robot"; } }

        /// <summary>
        /// The three-argument CheckScene replaces these with the caller's lists. The parameterless
        /// overload then writes into whichever lists were set last, or into these initial empty
        /// ones.
        /// </summary>
        private List<Issue> issues = new List<Issue>();
        private List<GameObject> modifiedGameObjects = new List<GameObject>();

        public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects)
        {
            // These assignments must come before the call, because the checks append to the fields
            // and not to any parameter.
            this.issues = issues;
            this.modifiedGameObjects = modifiedGameObjects;
            CheckScene(dryrun);
        }

        public void CheckScene(bool dryrun)
        {
            // With both flags off, the scene is not searched for robots at all.
            if (!checkRobotInitialPosition
                && !checkRobotJointWeldedState)
            {
                return;
            }

            XdeRobot[] robots = GameObject.FindObjectsOfType<XdeRobot>();
            CheckRobotJointWeldedState(robots, dryrun);
        }

        private void CheckRobotJointWeldedState(XdeRobot[] robots, bool dryrun = true)
        {
            // Checked again here because CheckScene goes on when either flag is set.
            if (!checkRobotJointWeldedState)
            {
                return;
            }

            foreach (var robot in robots)
            {
                // Starts at -1 and is incremented before any check, so the first slot reports as
                // 0. Null slots are counted too, which keeps the index equal to the slot's
                // position in robotBodies.
                var robotJointIx = -1;
                foreach (XdeRobot.XdeRobotBody body in robot.robotBodies)
                {
                    robotJointIx++;
                    if (body.body == null)
                    {
                        // The message and the proposed solution share the same text, so two null slots
                        // on the same robot differ only by their index.
                        string message = string.Format("'{0}' robot: body {1} is null", robot.name, robotJointIx);
                        issues.Add(new Issue(message, robot.gameObject, Issue.LEVEL.ERROR, string.Format("'{0}' robot: body {1} is null", robot.name, robotJointIx)));
                        continue;
                    }

                    // A body without an XdeJoint is reported and skipped, since the welded check
                    // below needs a joint to compare against.
                    var joint = body.body.GetComponent<XdeJoint>();
                    if (joint == null)
                    {
                        var label = "'" + robot.name + "' robot: body " + body.body.name + " has no joint";
                        issues.Add(new Issue(label, robot.gameObject, Issue.LEVEL.ERROR, "'" + robot.name + "' robot: body " + body.body.name + " has no joint"));
                        continue;
                    }

                    // Only bodies whose robot-level flag is set are examined; a false flag raises
                    // nothing.
                    if (body.weldedJoint)
                    {
                        var prismaticJoint = joint as XdePrismaticJoint;
                        if (prismaticJoint != null)
                        {
                            // body.weldedJoint is true here, so a mismatch means the joint is not
                            // welded. For example, weldedAtStart False and robot flag True gives
                            // an ERROR. Outside dryrun, the joint becomes welded, the robot flag
                            // is cleared, and both objects are recorded as modified.
                            if (prismaticJoint.weldedAtStart != body.weldedJoint)
                            {
                                string message = string.Format("'{0}/{1}' The welded status of a joint (currently {2}) should now be indicated on the joint and not in the robot (currently {3}).", robot.name, prismaticJoint.name, prismaticJoint.weldedAtStart, body.weldedJoint);
                                issues.Add(new Issue(message, robot.gameObject, Issue.LEVEL.ERROR, "The welded status will be stored in the joint and the flag on the robot will be reset to false"));
                                if (!dryrun)
                                {
                                    // The robot's object is added once per repaired body, so it
                                    // can appear several times in the list.
                                    modifiedGameObjects.Add(robot.gameObject);
                                    modifiedGameObjects.Add(prismaticJoint.gameObject);
                                    body.weldedJoint = false;
                                    prismaticJoint.weldedAtStart = true;
                                }
                            }
                            else
                            {
                                // Both flags already agree, so this is only a WARNING. Only the
                                // redundant robot flag is cleared, and only the robot's object is
                                // recorded.
                                string message = string.Format("'{0}/{1}' The welded status of a joint (currently {2}) should now be indicated on the joint and not in the robot (currently {3}).", robot.name, prismaticJoint.name, prismaticJoint.weldedAtStart, body.weldedJoint);
                                issues.Add(new Issue(message, robot.gameObject, Issue.LEVEL.WARNING, "The associated welded joint status on the robot will be reset to false"));
                                if (!dryrun)
                                {
                                    modifiedGameObjects.Add(robot.gameObject);
                                    body.weldedJoint = false;
                                }
                            }
                        }
                        else
                        {
                            // Joints that are neither prismatic nor hinge fall through with no
                            // issue, and their robot flag stays set.
                            var hingeJoint = joint as XdeHingeJoint;
                            if (hingeJoint != null)
                            {
                                // Same rules as the prismatic branch above, applied to hinge
                                // joints.
                                if (hingeJoint.weldedAtStart != body.weldedJoint)
                                {
                                    string message = string.Format("'{0}/{1}' The welded status of a joint (currently {2}) should now be indicated on the joint and not in the robot (currently {3}).", robot.name, hingeJoint.name, hingeJoint.weldedAtStart, body.weldedJoint);
                                    issues.Add(new Issue(message, robot.gameObject, Issue.LEVEL.ERROR, "The welded status will be stored in the joint and the flag on the robot will be reset to false"));
                                    if (!dryrun)
                                    {
                                        modifiedGameObjects.Add(robot.gameObject);
                                        modifiedGameObjects.Add(hingeJoint.gameObject);
                                        body.weldedJoint = false;
                                        hingeJoint.weldedAtStart = true;
                                    }
                                }
                                else
                                {
                                    string message = string.Format("'{0}/{1}' The welded status of a joint (currently {2}) should now be indicated on the joint and not in the robot (currently {3}).", robot.name, hingeJoint.name, hingeJoint.weldedAtStart, body.weldedJoint);
                                    issues.Add(new Issue(message, robot.gameObject, Issue.LEVEL.WARNING, "The associated welded joint status on the robot will be reset to false"));
                                    if (!dryrun)
                                    {
                                        modifiedGameObjects.Add(robot.gameObject);
                                        body.weldedJoint = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
