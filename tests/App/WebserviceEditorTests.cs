/*
 * Each test grants the IOT feature, opens a webservice dialog through scripted command lines, and
 * checks that the values typed into the inspector reach the handlers of the part or of a scenario
 * target. The part is built by Joint from two names before any dialog is opened, and the same
 * Entity lookup is then used to read back the handlers.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using XRTwin;
using XRTwin.AppLogic;
using XRTwin.Data;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.App
{
    /// <summary>The inspector's editors of the components that the webservice's dialogs add to a part, and of a scenario's target.</summary>
    public partial class PhysicsTests
    {
        [Fact]
        public void The_gripper_and_the_conveyor_that_the_subscribers_dialog_adds_are_set_in_the_inspector()
        {
            Grant(FeatureRegistry.Feature.IOT);
            Joint("Ram", "Mobile");
            foreach (string line in new[] { "webservicesubscriber", "dialog", "press Gripper", "press OK", "type gripperPointer /gripper", "type gripperTolerance 0.02" })
                Command(line);
            NetworkSubscriberHandler handler = Entity("Ram").NetworkSubscriberHandler;
            Assert.NotNull(Object.FindObjectOfType<WSGripperComponent>());
            // Both values are checked in one tuple comparison, so the typed text "0.02" must come
            // back as exactly the float 0.02f.
            Assert.Equal(("/gripper", 0.02f), (handler.GripperPointer, handler.GripperTolerance));

            // a conveyor takes the gripper's place
            foreach (string line in new[] { "webservicesubscriber", "press Conveyor", "press OK", "type conveyorVelocity 0.5", "type conveyorDirectionY 1" })
                Command(line);
            // The second run of the dialog leaves no WSGripperComponent in the scene, yet the
            // handler fetched before it is expected to hold the conveyor values. Typing only
            // conveyorDirectionY 1 must yield Vector3.up, so the X and Z components are expected
            // to stay at 0.
            Assert.Null(Object.FindObjectOfType<WSGripperComponent>());
            Assert.Equal((0.5f, Vector3.up), (handler.ConveyorVelocity, handler.ConveyorDirection));
        }

        [Fact]
        public void The_part_source_of_the_misc_dialog_and_a_placing_target_are_set_in_the_inspector()
        {
            Grant(FeatureRegistry.Feature.IOT);
            Joint("Ram", "Weldable");
            // Here the misc dialog is confirmed without any button choice, and the copy count
            // typed afterwards must land on the part source handler.
            foreach (string line in new[] { "webservicemisc", "press OK", "type duplicateNumCopies 3" })
                Command(line);
            Assert.Equal(3, Entity("Ram").PartSourceHandler.DuplicateNumCopies);

            Command("scenario");
            Command("press Placing");
            // Validating the Placing scenario and then cancelling is expected to leave an entity
            // named after the part plus "_Target". That entity is cast to TargetEntity and
            // selected so that the typed lines reach its inspector.
            Command("press Validate");
            Command("press Cancel");
            var target = (TargetEntity)Entity("Ram_Target");
            Select("Ram_Target");
            foreach (string line in new[] { "type distance 0.1", "type orientation XZ", "type zAngle 30" })
                Command(line);
            // The typed orientation is read back from MainAxis and zAngle from Angle2, compared
            // with Distance in one tuple.
            Assert.Equal((0.1f, TargetPointHandler.Orientation.XZ, 30f), (target.TargetPointHandler.Distance, target.TargetPointHandler.MainAxis, target.TargetPointHandler.Angle2));
        }
    }
}
