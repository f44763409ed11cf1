/*
 * Builds assembly scenarios through ScenarioManager. It checks how steps are grouped into series
 * and how dependencies between steps follow from that order. It also checks what becomes of steps
 * taken out, deleted or placed under a culled object. Steps are tempo steps created by a manager
 * component, and any step not placed in a scenario is listed as unused.
 */
using System.Linq;
using RalmeTor.Assembly;
using RalmeTor.Studio;
using UnityEngine;
using Xunit;

namespace Tests.Studio
{
    public class ScenarioTests : StudioScene
    {
        /// <summary>
        /// Each test instance gets its own manager, and the base class destroys every root object
        /// after each test.
        /// </summary>
        readonly ScenarioManager manager = new GameObject("scenario manager").AddComponent<ScenarioManager>();

        [Fact]
        public void Steps_added_to_a_scenario_form_series_that_wait_each_for_the_step_before()
        {
            var scene = new GameObject("scene objects");
            XdeAsbScenario scenario = ScenarioManager.AddAssemblyScenario(scene.transform);
            // The steps are created out of order, so the serie order checked below comes from the
            // insertion calls, not from creation.
            XdeAsbTempo b = manager.CreateTempo(2), c = manager.CreateTempo(3), a = manager.CreateTempo(1), x = manager.CreateTempo(9);
            Assert.Equal(4, manager.GetSceneUnusedSteps().Count);

            ScenarioManager.AddAssemblyStep(scenario, 0, b, false);   // no serie yet: starts one
            ScenarioManager.AddAssemblyStep(scenario, 0, c, false);   // appended
            ScenarioManager.AddAssemblyStep(scenario, 0, a, true);    // inserted at the start
            ScenarioManager.AddAssemblyStep(scenario, 1, x, false);   // a second serie

            var series = ScenarioManager.GetScenarioSeries(scenario);
            Assert.Equal(new[] { a, b, c }, series[0]);
            Assert.Equal(new[] { x }, series[1]);
            Assert.Empty(manager.GetSceneUnusedSteps());
            Assert.Same(scenario, ScenarioManager.GetScenario(c));

            // Reading the hierarchy flattens the series in order, serie 0 first and then serie 1.
            scenario.ReadStepsFromHierarchy();
            Assert.Equal(new XdeAsbStep[] { a, b, c, x }, scenario.steps);
            // The first step of each serie has nothing to wait for. b waits on a, and c waits only
            // on b, so completing a frees b but not c.
            Assert.True(a.CheckDependencies() && x.CheckDependencies());
            Assert.False(b.CheckDependencies());
            a.Complete();
            Assert.True(b.CheckDependencies());
            Assert.False(c.CheckDependencies());
        }

        [Fact]
        public void A_step_taken_out_of_a_serie_joins_its_neighbours_and_is_left_unused_while_a_deleted_one_is_gone()
        {
            var scene = new GameObject("scene objects");
            XdeAsbScenario scenario = ScenarioManager.AddAssemblyScenario(scene.transform);
            var steps = Enumerable.Range(1, 4).Select(i => manager.CreateTempo(i)).ToArray();
            foreach (var step in steps)
                ScenarioManager.AddAssemblyStep(scenario, 0, step, false);

            // Removing the second step links the third straight to the first and clears the
            // removed step's own dependencies.
            ScenarioManager.RemoveAssemblyStep(steps[1]);
            Assert.Equal(new[] { steps[0] }, steps[2].dependencies);
            Assert.Empty(steps[1].dependencies);
            Assert.Equal(new XdeAsbStep[] { steps[1] }, manager.GetSceneUnusedSteps());

            ScenarioManager.DeleteAssemblyStep(steps[2]);
            // Unity's == reports a destroyed object as null, which is why the check uses == here.
            Assert.True(steps[2] == null);
            Assert.Equal(new[] { steps[0], steps[3] }, ScenarioManager.GetScenarioSeries(scenario).Single());

            // A scenario under a culled object (a player, an environment) is not the scene's.
            var player = new GameObject("player");
            player.AddComponent<AssemblyCuller>();
            ScenarioManager.AddAssemblyScenario(player.transform);
            Assert.Equal(new[] { scenario }, manager.GetRelevantScenarios());

            ScenarioManager.RemoveAssemblyScenario(scenario);
            Assert.Empty(manager.GetRelevantScenarios());
            // Removing the scenario frees its remaining steps: four were created and one deleted,
            // which leaves three unused.
            Assert.Equal(3, manager.GetSceneUnusedSteps().Count);
        }
    }
}
