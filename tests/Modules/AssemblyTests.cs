using System.Linq;
using System.Threading.Tasks;
using RalmeTor.Assembly;
using RalmeTor.Core;
using UnityEngine;
using xde.unity.math;
using Xunit;

namespace Tests.Modules
{
    public class AssemblyTests : ModuleScene
    {
        XdeAsbManager manager;
        XdeAsbScenario scenario;

        /// <summary>A free part on the floor, with its interest point.</summary>
        XdeAsbPart Part(string name, Vector3 at)
        {
            var body = Add<XdeRigidBody>(name);
            body.transform.position = at;
            body.gameObject.AddComponent<XdeFreeJoint>();
            var part = body.gameObject.AddComponent<XdeAsbPart>();
            body.gameObject.AddComponent<XdeAsbInterestPoint>();
            return part;
        }

        /// <summary>A placing step of the scenario that puts the part on a keypoint at the given place.</summary>
        XdeAsbPlacing Placing(string name, XdeAsbPart part, Vector3 key, params XdeAsbStep[] after)
        {
            var placing = Add<XdeAsbPlacing>(name, scenario.transform);
            var keypoint = Add<XdeAsbKeypoint>(name + " keypoint", placing.transform);
            keypoint.transform.position = key;
            keypoint.welding = XdeAsbKeypoint.Welding.None;
            placing.keypoints.Add(keypoint);
            placing.interestPoints.Add(part.GetComponent<XdeAsbInterestPoint>());
            placing.dependencies.AddRange(after);
            return placing;
        }

        [Fact]
        public void The_manager_runs_a_scenario_of_placing_steps_to_its_end()
        {
            Serve();
            Add<XdeScene>("World");
            // the assembly is enabled once built, as a loaded scene's objects are
            var assembly = new GameObject("Assembly");
            assembly.SetActive(false);
            manager = assembly.AddComponent<XdeAsbManager>();
            scenario = Add<XdeAsbScenario>("Scenario", manager.transform);
            var plate = Part("Plate", new Vector3(2, 0, 0));
            var screw = Part("Screw", new Vector3(3, 0, 0));
            var first = Placing("Place the plate", plate, new Vector3(0, 1, 0));
            var second = Placing("Place the screw", screw, new Vector3(0, 1.1f, 0), first);
            // then a robot gripper, open as a gripper is before grasping, closes
            var gripper = Add<XdeAsbRobotGripper>("Gripper");
            gripper.jointControllers = new XdeAsbRobotGripper.JointControl[0];
            var grasp = Add<XdeAsbRobotGrasp>("Close the gripper", scenario.transform);
            grasp.gripper = gripper;
            grasp.gripperAction = XdeAsbRobotGrasp.GripperAction.Close;
            grasp.dependencies.Add(second);
            bool completed = false;
            manager.completedEvent = new UnityEngine.Events.UnityEvent();
            manager.completedEvent.AddListener(() => completed = true);
            assembly.SetActive(true);
            Start();

            Assert.True(Frames(() => first.IsActive));
            Assert.False(second.IsActive);
            // the plate brought within the keypoint's tolerance is placed on it exactly
            Await(plate.RigidBody.SetPositionAsync(new Displacement(new Vector3(0.01f, 1.02f, 0))));
            Assert.True(Frames(() => first.IsCompleted));
            Assert.True(Frames(() => plate.transform.position == new Vector3(0, 1, 0)));
            Assert.True(Frames(() => second.IsActive));
            Assert.False(completed);

            // the next step is solved by the manager
            manager.GoToNextStep();
            Assert.True(Frames(() => completed));
            Assert.True(second.IsCompleted);
            Assert.True(grasp.IsCompleted);
            Assert.True(scenario.IsCompleted);
            Assert.True(Frames(() => (screw.transform.position - new Vector3(0, 1.1f, 0)).magnitude < 1e-4f));
        }

        [Fact]
        public void The_assistant_makes_a_part_with_a_sliding_joint_on_its_support_and_its_assembly_steps()
        {
            var product = new GameObject("Product");
            var support = Add<XdeRigidBody>("Support", product.transform);
            var pin = new GameObject("Pin");
            pin.transform.SetParent(product.transform, false);
            pin.transform.position = new Vector3(0, 1, 0);
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.SetParent(pin.transform, false);
            var creator = pin.AddComponent<XdeAsbJointAndStepCreator>();
            creator.jointType = XdeAsbJointAndStepCreator.JointType.PRISMATIC;
            creator.stepType = XdeAsbJointAndStepCreator.StepType.ASSEMBLING;
            creator.slidingAxis = XdeAsbJointAndStepCreator.Axis.Y;
            creator.slidingLength = 0.05f;
            creator.support = support;

            creator.Create();

            // the part is made a weldable body with a collider on its mesh
            Assert.NotNull(pin.GetComponent<XdeRigidBody>());
            Assert.NotNull(pin.GetComponent<XdeWeldableJoint>());
            Assert.NotNull(pin.GetComponentInChildren<XdeMeshCollider>());
            // a sliding joint along its axis, from the support, 0 to 5 cm, with its monitor
            var slide = support.transform.Find("Pin Prismatic").GetComponent<XdePrismaticJoint>();
            Assert.Same(support, slide.parentBody);
            Assert.Equal(Vector3.up, slide.axis);
            Assert.Same(slide, slide.GetComponent<RalmeTor.Core.Monitoring.XdeUnitJointMonitor>().targetJoint);
            // the insertion keypoint 5 cm back on the slide, then the joint pushed to its end
            var steps = pin.GetComponentsInChildren<XdeAsbPlacing>();
            Assert.Equal(new[] { "Sliding fit Pin on Pin Prismatic (step 1)", "Sliding fit Pin on Support (step 2)" }, steps.Select(x => x.name));
            var insert = steps[0].keypoints.Single();
            Assert.Same(slide.transform, insert.transform.parent);
            Assert.Equal(0.95f, insert.transform.position.y, 4);
            var push = steps[1].keypoints.Single();
            Assert.Equal(XdeAsbKeypoint.ValidationTarget.JointState, push.validationTarget);
            Assert.Equal(0.05f, push.jointPositionTarget, 6);
            Assert.Same(slide.GetComponent<XdeAsbPart>(), steps[1].interestPoints.Single());
            Assert.Contains(steps[0], steps[1].dependencies);
            // the part starts at its storage place; its assembled place was kept
            Assert.Equal(XdeAsbJointAndStepCreator.PositionAtStart.StoragePosition, creator.positionAtStart);
            Assert.True(creator.IsAssembledPositionSaved);

            // a part at the scene root with no support gets its sliding joint beside it
            var loose = new GameObject("Loose");
            GameObject.CreatePrimitive(PrimitiveType.Cube).transform.SetParent(loose.transform, false);
            var looseCreator = loose.AddComponent<XdeAsbJointAndStepCreator>();
            looseCreator.jointType = XdeAsbJointAndStepCreator.JointType.PRISMATIC;
            looseCreator.Create();
            var looseSlide = GameObject.Find("Loose Prismatic").GetComponent<XdePrismaticJoint>();
            Assert.Null(looseSlide.transform.parent);
            Assert.Equal(2, loose.GetComponentsInChildren<XdeAsbPlacing>().Length);
        }
    }
}
