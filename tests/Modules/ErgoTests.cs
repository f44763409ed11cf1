/*
 * Exercises the ergonomics module on top of the ModuleScene harness. One group of tests checks
 * container bindings, plugin registration and a posture export to CSV through the server. The
 * other group builds a bare XdePosture, writes joint angles straight into its parameters array
 * with Set, and advances frames with PlayerLoop so a cotation or decision tree re-evaluates.
 * Scores are read from cotation.scores by index, and the asserts pin which index moves with which
 * angle, weight or flag. Generic cotations with duration and frequency parameters score time spent
 * in bands, measured through the frame length.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RalmeTor.Core;
using RalmeTor.Ergo;
using RalmeTor.Ergo.Component;
using RalmeTor.Ergo.Device;
using RalmeTor.Human;
using UnityEngine;
using xde_types.ergo;
using Xunit;

namespace Tests.Modules
{
    public class ErgoTests : ModuleScene
    {
        [Fact]
        public void The_core_installer_loads_the_ergo_installer_which_registers_its_plugin_and_binds_its_components()
        {
            // Boot returns the harness state whose Container holds the bindings set up by the
            // installers.
            var container = Boot().Container;

            // Two resolves of UCPosture give different objects, so it is bound per request.
            // MoticonManager resolves to one shared instance.
            Assert.NotSame(container.Resolve<UCPosture>(), container.Resolve<UCPosture>());
            Assert.NotNull(container.Resolve<UCPostureExporter>());
            Assert.Same(container.Resolve<MoticonManager>(), container.Resolve<MoticonManager>());
            // A new client on the plugins folder must find the ergo plugin, by the name its
            // factory publishes, among the plugins it loads.
            var client = new xde.client.XdeClient(new xsm2.XsmClient("plugins"));
            Assert.Contains(xde.client.ergo.PluginFactory.pluginName, client.loadPlugins());
        }

        [Fact]
        public void A_posture_export_begins_into_a_new_csv_file_and_ends()
        {
            Serve();
            var scene = Add<XdeScene>("World");
            // With autoStart off, physics starts only at the explicit StartPhysicAsync call below,
            // after the body's subcomponents have been generated.
            scene.autoStart = false;
            var human = Add<XdeFullBody>("Human");
            human.parameters = human.gameObject.AddComponent<XdeMorphologicalParameters>();
            human.parameters.internalParams = new XdeMorphologicalParameters.UnityMorphoParameters();
            var posture = human.gameObject.AddComponent<XdePosture>();
            posture.humanoid = human;
            var exporter = human.gameObject.AddComponent<XdePostureExporter>();
            exporter.posture = posture;
            exporter.exportFolder = Path.Combine(dir, "postures");
            bool connected = false;
            Boot();
            // The handler is attached after Boot, and Frames then waits until the server
            // connection has fired it.
            scene.OnServerConnection += () => { connected = true; return System.Threading.Tasks.Task.FromResult(0); };
            Assert.True(Frames(() => connected));
            Assert.True(Await(human.GenerateSubComponentsAsync(true, true)));
            Await(scene.StartPhysicAsync());
            Assert.Equal(SIMULATION_STATE.ACTIVE, scene.SimulationState);

            Await(exporter.BeginExportAsync());

            Assert.True(exporter.IsExporting);
            // Single fails the test unless exactly one file appeared in the export folder.
            var file = Directory.GetFiles(exporter.exportFolder).Single();
            // The server log must show setExportFile with that file's name, which ties the local
            // file to the server call.
            Assert.True(ServerLogged("PostureExporter", "setExportFile(", Path.GetFileName(file)));
            // Waits until NewExportTime is past samplingPeriod before ending the export.
            Assert.True(Frames(() => exporter.NewExportTime > exporter.samplingPeriod));
            Await(exporter.EndExportAsync());
            Assert.False(exporter.IsExporting);
        }
    

        /// <summary>A posture of a humanoid with its RULA cotation, active.</summary>
        static XdePostureCotation Cotation(out XdePosture posture)
        {
            posture = Add<XdePosture>("Posture");
            var cotation = posture.gameObject.AddComponent<XdePostureCotation>();
            cotation.posture = posture;
            // StartCotation is called here so each test can go straight to setting angles and
            // stepping frames.
            cotation.StartCotation();
            return cotation;
        }

        /// <summary>
        /// Writes one angle at the enum's index in the posture's parameters array. The tests here
        /// pass degrees.
        /// </summary>
        static void Set(XdePosture posture, posture_parameters p, double value) { posture.parameters[(int)p] = value; }

        [Fact]
        public void The_posture_cotation_scores_body_parts_arms_and_trunk_and_gives_each_side_its_final_score()
        {
            var cotation = Cotation(out var posture);
            // With every angle at zero, the first eight scores and the nine from index 16 already
            // hold the values asserted next.
            PlayerLoop.Step();
            Assert.Equal(new float[] { 1, 2, 1, 1, 2, 0, 0, 2 }, cotation.scores.Take(8));
            Assert.Equal(new float[] { 1, 1, 1, 1, 0, 0, 1, 2, 2 }, cotation.scores.Skip(16));

            // the right arm raised high with its wrist bent, carrying 12 kg; trunk and neck bent
            Set(posture, posture_parameters.right_upperarm_flexion, 100);
            Set(posture, posture_parameters.right_lowerarm_flexion, 30);
            Set(posture, posture_parameters.right_hand_flexion, 20);
            Set(posture, posture_parameters.trunk_flexion, 30);
            Set(posture, posture_parameters.head_flexion, 25);
            cotation.SetRightObjectWeight(12);
            PlayerLoop.Step();

            // The raised right arm, bent wrist and 12 kg take index 0 from 1 to 4 and index 7 from
            // 2 to 7.
            Assert.Equal(new float[] { 4, 2, 3, 1, 4, 0, 3, 7 }, cotation.scores.Take(8));
            Assert.Equal(new float[] { 3, 3, 1, 4, 0, 3, 7, 7, 5 }, cotation.scores.Skip(16));
            // Index 23 is RightFinal; the asserts take it from 2 at rest to 7 under this load.
            Assert.Equal("RightFinal", cotation.ScoreName(23));
        }

        [Fact]
        public void Scores_hold_while_the_cotation_is_stopped_and_reset_to_zero()
        {
            var cotation = Cotation(out var posture);
            PlayerLoop.Step();
            // After stopping, bending the trunk to 70 must leave index 17 at its rest value of 1.
            // In the test above, the trunk bend raised that index.
            cotation.StopCotation();
            Set(posture, posture_parameters.trunk_flexion, 70);
            PlayerLoop.Step();
            Assert.Equal(1, cotation.scores[17]);

            // ResetCotation zeroes every score, even though the cotation is stopped.
            cotation.ResetCotation();
            Assert.All(cotation.scores, s => Assert.Equal(0, s));
        }

        [Fact]
        public void Muscle_use_and_carried_weight_add_to_the_arm_and_body_scores_only_when_counted()
        {
            var cotation = Cotation(out var posture);
            bool? right = null;
            // WeightChanged hands back the side flag of the last weight set.
            cotation.WeightChanged += (isRight, weight) => right = isRight;
            // The first argument is the flag that WeightChanged reports as isRight, so false puts
            // the 5 kg on the left.
            cotation.SetObjectWeight(false, 5);
            Assert.False(right);
            PlayerLoop.Step();
            // On the next step, the 5 kg raises indexes 14 and 21 to 1.
            Assert.Equal(1, cotation.scores[14]);
            Assert.Equal(1, cotation.scores[21]);

            // useMuscle makes index 13 equal 1 and takes index 14 from 1 to 2.
            cotation.useMuscle = true;
            PlayerLoop.Step();
            Assert.Equal(new float[] { 1, 2 }, new[] { cotation.scores[13], cotation.scores[14] });

            // With useForce off, indexes 14 and 21 fall to 0 even though useMuscle stays on.
            cotation.useForce = false;
            PlayerLoop.Step();
            Assert.Equal(0, cotation.scores[14]);
            Assert.Equal(0, cotation.scores[21]);
        }

        [Fact]
        public void The_cotation_grid_is_exported_as_xml_and_imported_into_another_cotation()
        {
            var source = Cotation(out var posture);
            // The first grid gets thresholds 30 and 60, making three bands, so it needs three
            // score rows of two columns each.
            var upperArm = source.parameters[0];
            upperArm.lineThresholds = new float[] { 30, 60 };
            upperArm.scores = new[] { new[] { 1, 2 }, new[] { 3, 4 }, new[] { 5, 6 } }
                .Select(r => new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(r)).ToArray();
            string file = Path.Combine(dir, "grid", "rula.xml");
            XdePostureCotationGridParser.ExportCotationGrid(source, file);

            var target = Add<XdePostureCotation>("Other");
            // The import goes into a fresh cotation. Every parameter's thresholds and score rows
            // are then compared with the source.
            XdePostureCotationGridParser.ImportCotationGrid(target, file);

            for (int i = 0; i < source.ParameterMax; i++)
            {
                Assert.Equal(source.parameters[i].lineThresholds, target.parameters[i].lineThresholds);
                Assert.Equal(source.parameters[i].columnThresholds, target.parameters[i].columnThresholds);
                Assert.Equal(source.parameters[i].scores.Select(r => r.data), target.parameters[i].scores.Select(r => r.data));
            }
            // The imported first parameter has lineScores of three zeros, one for each band its
            // two thresholds make.
            Assert.Equal(new int[3], target.parameters[0].lineScores);

            // the imported grid scores the posture: 70 degrees is the third band
            target.posture = posture;
            target.StartCotation();
            Set(posture, posture_parameters.right_upperarm_flexion, 70);
            PlayerLoop.Step();
            // 70 is above 60, so the posture falls in the third row, whose first column gives 5.
            Assert.Equal(5, target.scores[0]);
        }

        [Fact]
        public void A_grid_whose_score_count_does_not_match_its_bands_keeps_the_scores_it_had()
        {
            var cotation = Add<XdePostureCotation>("Cotation");
            // Copies the second parameter's score rows so they can be compared after the import.
            var before = cotation.parameters[1].scores.Select(r => r.data).ToList();
            string file = Path.Combine(dir, "grid.xml");
            // The file gives one threshold, which makes two bands, but it lists three scores.
            File.WriteAllText(file, "<XdePostureCotationGrid><RightLowerArm><Thresholds><Threshold0 value=\"80\"/></Thresholds>" +
                "<Scores><Score0 value=\"1\"/><Score1 value=\"2\"/><Score2 value=\"3\"/></Scores></RightLowerArm></XdePostureCotationGrid>");

            XdePostureCotationGridParser.ImportCotationGrid(cotation, file);

            // The threshold is taken from the file.
            Assert.Equal(new float[] { 80 }, cotation.parameters[1].lineThresholds);
            // The mismatched scores are not applied, so the rows read before the import are
            // unchanged.
            Assert.Equal(before, cotation.parameters[1].scores.Select(r => r.data));
        }

        [Fact]
        public void The_instant_report_lists_the_scores_then_each_band_of_each_parameter_with_its_exposure_and_score()
        {
            // One column threshold of 1 and the line threshold of 20 set in Generic give a
            // two-by-two grid. Rows are below or above 20 degrees, and columns are below or above
            // 1 second. Row 0 scores nothing, and row 1 scores 1 or 3.
            var duration = new XdeGenericPostureCotation.XdePostureCotationDurationParameter { columnThresholds = new float[] { 1 } };
            duration.scores = new[] { new[] { 0, 0 }, new[] { 1, 3 } }.Select(r => new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(r)).ToArray();
            var cotation = Generic(duration, out var posture);
            Set(posture, posture_parameters.trunk_flexion, 45);
            // Runs thirty frames at 45 degrees, which the duration test below reads as 0.5 s in
            // the upper band.
            PlayerLoop.Run(30);
            var exporter = posture.gameObject.AddComponent<XdePostureCotationExporter>();
            exporter.postureCotation = cotation;
            exporter.recordFile = Path.Combine(dir, "report", "now.csv");

            exporter.ExportInstantReport();

            var lines = File.ReadAllLines(exporter.recordFile);
            Assert.Equal(new[] { "Current Scores", "Trunk" }, lines[0].Split(';').Take(2));
            // The trunk's current score is 1: 0.5 s is under the column threshold of 1, so it
            // comes from row 1, column 0.
            Assert.Equal("1", lines[1].Split(';')[1]);
            Assert.Equal(new[] { "Trunk", "Duration", "Score" }, lines[3].Split(';').Take(3));
            // Each band row is labelled by its threshold with < or >. The upper band shows the 0.5
            // s spent in it and score 1.
            Assert.Equal("< 20", lines[4].Split(';')[0]);
            var band = lines[5].Split(';');
            Assert.Equal("> 20", band[0]);
            // The duration is parsed with the invariant culture, which expects a dot as the
            // decimal separator.
            Assert.Equal(0.5, double.Parse(band[1], System.Globalization.CultureInfo.InvariantCulture), 3);
            Assert.Equal("1", band[2]);
        }

        /// <summary>A generic cotation of one parameter on the trunk flexion, above or below 20 degrees.</summary>
        static XdeGenericPostureCotation Generic(XdeGenericPostureCotation.XdePostureCotationParameter parameter, out XdePosture posture)
        {
            posture = Add<XdePosture>("Posture");
            var cotation = posture.gameObject.AddComponent<XdeGenericPostureCotation>();
            // The parameter is named Trunk and gets one line threshold at 20, so trunk angles fall
            // into band 0 or band 1.
            parameter.name = "Trunk";
            parameter.lineParameter = posture_parameters.trunk_flexion;
            parameter.lineThresholds = new float[] { 20 };
            cotation.parameters.Add(parameter);
            cotation.posture = posture;
            cotation.ResetCotation();
            cotation.StartCotation();
            return cotation;
        }

        [Fact]
        public void A_duration_parameter_scores_the_time_spent_in_each_band()
        {
            var duration = new XdeGenericPostureCotation.XdePostureCotationDurationParameter { columnThresholds = new float[] { 1 } };
            duration.scores = new[] { new[] { 0, 0 }, new[] { 1, 3 } }.Select(r => new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(r)).ToArray();
            var cotation = Generic(duration, out var posture);
            Set(posture, posture_parameters.trunk_flexion, 45);

            // Thirty frames at 45 degrees read as 0.5 s, one sixtieth of a second per frame. 0.5
            // is below 1, so row 1, column 0 gives score 1.
            PlayerLoop.Run(30);
            Assert.Equal(0.5f, duration.duration[1], 3);
            Assert.Equal(new[] { 0, 1 }, duration.lineScores);
            Assert.Equal(1, cotation.scores[0]);

            // Forty more frames make 70 in all, about 1.17 s, which is past 1, so row 1, column 1
            // gives 3.
            PlayerLoop.Run(40);
            Assert.Equal(3, cotation.scores[0]);
            Set(posture, posture_parameters.trunk_flexion, 0);
            PlayerLoop.Run(10);
            // After ten frames back under 20 degrees, the score is still 3.
            Assert.Equal(3, cotation.scores[0]);
        }

        [Fact]
        public void A_frequency_parameter_scores_the_entries_per_minute_into_each_band()
        {
            var frequency = new XdeGenericPostureCotation.XdePostureCotationFrequencyParameter { columnThresholds = new float[] { 10 } };
            frequency.scores = new[] { new[] { 0, 0 }, new[] { 1, 2 } }.Select(r => new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(r)).ToArray();
            var cotation = Generic(frequency, out var posture);

            // Each of the four cycles is 10 frames bent and 20 upright, 120 frames in all, which
            // is two seconds at one sixtieth of a second per frame.
            for (int bend = 0; bend < 4; bend++)
            {
                Set(posture, posture_parameters.trunk_flexion, 45);
                PlayerLoop.Run(10);
                Set(posture, posture_parameters.trunk_flexion, 0);
                PlayerLoop.Run(20);
            }

            // four bends in two seconds: 120 a minute
            Assert.Equal(120, frequency.frequency[1], 1);
            // 120 a minute is past the column threshold of 10, so row 1, column 1 gives 2.
            Assert.Equal(2, cotation.scores[0]);
        }

        [Fact]
        public void The_posture_decision_tree_learns_from_its_samples_and_decides_the_category_of_the_posture()
        {
            var posture = Add<XdePosture>("Posture");
            var tree = posture.gameObject.AddComponent<XdePostureDecisionTree>();
            tree.posture = posture;
            // With learnAtStart off, the tree learns only from the samples added here, at the
            // explicit Learn call.
            tree.learnAtStart = false;
            tree.SetDefaultVariables();
            tree.categories.AddCategory("Upright");
            tree.categories.AddCategory("Bent");
            // Upright samples at 0 to 15 degrees and bent ones at 45 to 60 leave a clear gap for
            // one split.
            foreach (var flexion in new[] { 0, 5, 10, 15 })
            {
                Set(posture, posture_parameters.trunk_flexion, flexion);
                tree.AddSample(0);
                Set(posture, posture_parameters.trunk_flexion, 45 + flexion);
                tree.AddSample(1);
            }

            tree.Learn();

            // The root's inputId equals the trunk_flexion index, so the inputs are indexed the
            // same way as the posture's parameters array.
            Assert.Equal((int)posture_parameters.trunk_flexion, tree.root.inputId);
            Set(posture, posture_parameters.trunk_flexion, 70);
            // A frame step makes the tree decide from the live posture: 70 degrees gives Bent (1),
            // and 2 degrees gives Upright (0).
            PlayerLoop.Step();
            Assert.Equal(1, tree.decision);
            Set(posture, posture_parameters.trunk_flexion, 2);
            PlayerLoop.Step();
            Assert.Equal(0, tree.decision);
        }

        [Fact]
        public void Samples_in_range_saved_and_loaded_back_teach_a_tree_split_at_a_sample_value_and_samples_of_one_category_teach_none()
        {
            var tree = Add<XdeDecisionTree>("Tree");
            tree.variables.AddVariable("x");
            tree.variables.AddVariable("y");
            tree.categories.AddCategory("low");
            tree.categories.AddCategory("high");
            // tempInputs is the input vector that both AddSample and Decide work on.
            tree.tempInputs = new double[] { 1, 9 };
            tree.AddSample(0);
            tree.tempInputs = new double[] { 2, 1 };
            tree.AddSample(0);
            tree.tempInputs = new double[] { 8, 5 };
            tree.AddSample(1);
            // Category 5 is outside the two defined categories; only 3 samples come back from the
            // file, so this one is not kept.
            tree.AddSample(5);
            string file = Path.Combine(dir, "samples.txt");
            tree.samples.SaveSamples(file);

            var loaded = Add<XdeDecisionTree>("Loaded");
            // The loaded tree reuses the first tree's variable and category objects.
            loaded.variables = tree.variables;
            loaded.categories = tree.categories;
            loaded.samples.LoadSamples(file);
            Assert.Equal(3, loaded.samples.data.Count);
            loaded.Learn();
            // the threshold is the sample value that splits best: x at 8
            loaded.tempInputs = new double[] { 8.5, 0 };
            // 8.5 is above the split at x = 8 and gives high. 7.5 is below it and gives low even
            // with y at 9, so y plays no part in the decision.
            loaded.Decide();
            Assert.Equal(1, loaded.decision);
            loaded.tempInputs = new double[] { 7.5, 9 };
            loaded.Decide();
            Assert.Equal(0, loaded.decision);

            var single = Add<XdeDecisionTree>("Single");
            single.variables = tree.variables;
            single.categories = tree.categories;
            // Both samples are category 0, so there is nothing to split and learning leaves root
            // null.
            single.samples.data.Add(new DecisionTree.Sample(new double[] { 1, 1 }, 0));
            single.samples.data.Add(new DecisionTree.Sample(new double[] { 3, 2 }, 0));
            single.Learn();
            Assert.Null(single.root);
        }
    }
}
