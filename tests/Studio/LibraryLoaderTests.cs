/*
 * Round-trips scene objects through files and loads them back with LibraryLoader. The first test
 * saves one target object with its child and loads it into a second serializer. The loaded part
 * must carry over its name, parent, mass, local position and subtree, and leave out the sibling
 * that was not targeted. The second test checks that a missing file raises no loading events. It
 * also checks that a multi-object scene file saved by SceneLoader loads as one group named after
 * the file.
 */
using System.IO;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    public class LibraryLoaderTests : StudioScene
    {
        [Fact]
        public void A_library_part_saved_from_an_object_loads_back_as_that_object_with_its_subtree()
        {
            var saver = Serializer<LibraryLoader>("saver");
            var pump = Add<XdeRigidBody>("pump", saver.sceneObjects);
            pump.mass = 3;
            pump.transform.localPosition = new Vector3(0, 1, 0);
            Add<XdeRigidBody>("shaft", pump.gameObject);
            // The sibling "other" lies outside libraryTarget, so it must not appear in the loaded
            // scene objects (checked further down).
            Add<XdeRigidBody>("other", saver.sceneObjects);
            saver.libraryTarget = pump.gameObject;
            saver.scenePath = Path.Combine(dir, "pump.xrlib");
            bool? saved = null;
            saver.SavingEnded += ok => saved = ok;

            // SaveLibraryPart raises SavingEnded before it returns, since the result is checked
            // without running any frames.
            saver.SaveLibraryPart();

            Assert.True(saved);
            var loader = Serializer<LibraryLoader>("loader");
            loader.scenePath = saver.scenePath;
            int started = 0, ended = 0;
            loader.LoadingStarted += () => started++;
            loader.PostLoadingEnded += () => ended++;
            loader.LoadLibraryPart();

            // Both events must fire exactly once for a single load.
            Assert.Equal((1, 1), (started, ended));
            GameObject part = loader.LoadedScenePart;
            Assert.Equal("pump", part.name);
            Assert.Same(loader.sceneObjects.transform, part.transform.parent);
            // Only the saved part ends up under the loader's scene objects.
            Assert.Equal(new[] { "pump" }, loader.sceneObjects.transform.Cast<Transform>().Select(t => t.name));
            Assert.Equal(3, part.GetComponent<XdeRigidBody>().mass);
            Assert.Equal(new Vector3(0, 1, 0), part.transform.localPosition);
            Assert.NotNull(part.transform.Find("shaft").GetComponent<XdeRigidBody>());
        }

        [Fact]
        public void A_scene_of_several_objects_loads_grouped_under_its_file_name_and_a_missing_file_raises_nothing()
        {
            var scene = Serializer<SceneLoader>("scene");
            Add<XdeRigidBody>("a", scene.sceneObjects);
            Add<XdeRigidBody>("b", scene.sceneObjects);
            scene.scenePath = Path.Combine(dir, "cell.xbf");
            bool? saved = null;
            scene.SavingEnded += ok => saved = ok;
            // This save is asynchronous, so frames run until SavingEnded reports a result.
            scene.SaveSceneObjectsAsync();
            Assert.True(Frames(() => saved.HasValue));

            var loader = Serializer<LibraryLoader>("loader");
            int started = 0;
            loader.LoadingStarted += () => started++;
            loader.scenePath = Path.Combine(dir, "missing.xrlib");
            loader.LoadLibraryPart();
            // A missing file stops the load before LoadingStarted is raised.
            Assert.Equal(0, started);
            Assert.Null(loader.LoadedScenePart);

            loader.scenePath = scene.scenePath;
            loader.LoadLibraryPart();
            // The group takes the file name without its extension: "cell.xbf" gives "cell", with
            // the two saved objects as its children.
            Assert.Equal("cell", loader.LoadedScenePart.name);
            Assert.Equal(new[] { "a", "b" }, loader.LoadedScenePart.transform.Cast<Transform>().Select(t => t.name));
        }
    }
}
