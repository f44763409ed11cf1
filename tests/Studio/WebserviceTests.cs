/*
 * Exercises WebserviceManager on three things. The first is gripper links on a part and the parts
 * they hold. The second is duplicated part sources that are created and removed around a run. The
 * third is commands sent to the webservice as HTTP GET requests. The last test stands up a local
 * HttpListener as the webservice, so the manager's request and its reading of the status code can
 * be checked.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RalmeTor.Core;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    public class WebserviceTests : StudioScene
    {
        [Fact]
        public void A_link_needs_what_it_drives_and_is_added_once()
        {
            var part = new GameObject("gripper").transform;
            Assert.False(WebserviceManager.AddWSGripperToTarget(part, null));   // no body yet
            Assert.False(WebserviceManager.IsPartValid<XdeWSToGraspManipulator>(part));
            Assert.False(WebserviceManager.AddWSSPToTarget(part, null));         // positions need a weldable joint
            Assert.False(WebserviceManager.AddWSControllerToTarget(part, null));  // a controller needs a PD controller

            XdeRigidBody body = part.gameObject.AddComponent<XdeRigidBody>();
            // Once the part has a body, the gripper link is added and takes that body as its
            // gripper. A second add is refused.
            Assert.True(WebserviceManager.AddWSGripperToTarget(part, null));
            Assert.False(WebserviceManager.AddWSGripperToTarget(part, null));
            Assert.True(WebserviceManager.IsPartValid(part, out XdeWSToGraspManipulator grasper));
            Assert.Same(body, grasper.gripper);

            var held = new GameObject("held");
            held.AddComponent<XdeRigidBody>();
            // The repeat and the object without a rigid body are ignored, which leaves one held
            // part.
            WebserviceManager.AddTargetWSGripperPart(part, held.transform);
            WebserviceManager.AddTargetWSGripperPart(part, held.transform);
            WebserviceManager.AddTargetWSGripperPart(part, new GameObject("no body").transform);
            Assert.Equal(new[] { "held" }, WebserviceManager.GetPartWSGripperParts(part).Select(b => b.name));
            WebserviceManager.SetTargetWSGripperScale(part, 0.5f);
            Assert.Equal(0.5, grasper.gripperScale);

            // Removing succeeds once. Afterwards the part has no link and no held parts.
            Assert.True(WebserviceManager.RemoveWSGripperFromTarget(part));
            Assert.False(WebserviceManager.RemoveWSGripperFromTarget(part));
            Assert.Empty(WebserviceManager.GetPartWSGripperParts(part));
        }

        [Fact]
        public void A_part_source_stands_its_copies_during_a_run_and_loses_them_after()
        {
            var line = new GameObject("line");
            var source = new GameObject("box");
            source.transform.SetParent(line.transform, false);
            source.AddComponent<XdeWeldableJoint>();
            Assert.True(WebserviceManager.AddWSDuplicateToTarget(source.transform));
            // Two copies are asked for, and this setting stays on the source after the copies are
            // deleted.
            WebserviceManager.SetTargetWSDuplicateNumCopies(source.transform, 2);

            WebserviceManager.CreateAllWsDuplicates();
            var copies = line.transform.Cast<Transform>().Where(t => t != source.transform).ToList();
            Assert.Equal(new[] { "box_1", "box_2" }, copies.Select(t => t.name));
            // Each copy keeps the weldable joint, carries a SerializerCuller and drops the
            // duplicate marker, so a copy is not itself a source.
            Assert.All(copies, t => Assert.True(t.GetComponent<SerializerCuller>() != null && t.GetComponent<XdeWeldableJoint>() != null && t.GetComponent<XdeWSTargetDuplicate>() == null));

            WebserviceManager.DeleteAllWsDuplicates();
            // Once the copies are deleted, only the source remains under the line.
            Assert.Equal(new[] { source.transform }, line.transform.Cast<Transform>());
            Assert.Equal(2, WebserviceManager.GetPartWSDuplicateNumCopies(source.transform));
        }
    
        [Fact]
        public void A_command_is_sent_as_a_get_on_the_webservice_and_reports_the_answer()
        {
            // Binding to port 0 lets the system pick a free port, which is then released and given
            // to the HttpListener.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            try
            {
                var manager = new GameObject("webservice").AddComponent<WebserviceManager>();
                manager.webservice = manager.gameObject.AddComponent<XdeWebService>();
                manager.webservice.url = $"http://127.0.0.1:{port}";
                string asked = null;
                // The server handles exactly two requests, one for each call below. It remembers
                // the first path and query, and answers 200 for /start and 404 for anything else.
                var server = Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        asked = asked ?? context.Request.Url.PathAndQuery;
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/start" ? 200 : 404;
                        context.Response.Close();
                    }
                });
                // A 200 answer reports true, and the path and query reach the server as given. The
                // 404 for an unknown path reports false.
                Assert.True(manager.SendHttpGetAsync("/start?line=2").Result);
                Assert.Equal("/start?line=2", asked);
                Assert.False(manager.SendHttpGetAsync("/unknown").Result);
                // The wait is bounded, so a server stuck in GetContext cannot hang the test.
                server.Wait(5000);
            }
            finally { listener.Close(); }
        }
    }
}
