/*
 * Records a running scene with XdeCustomExporter for about 0.2 s of frames, checks the delimited
 * file it writes, then replays that file until ReplayEnded fires. The second test covers the cases
 * where a replay must not start or must stop at once: a missing file, an exporter that is busy
 * recording, and a recording that holds only its header.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using RalmeTor.Core.Utils;

namespace Tests.RalmeTorCore
{
    public class ExporterTests : RalmeTorScene
    {
        [Fact]
        public void A_recording_is_written_as_delimited_rows_and_replayed_to_its_end()
        {
            var exporter = Add<XdeCustomExporter>("Exporter");
            exporter.recordFile = Path.Combine(dir, "out", "record.csv");
            // With a 0.01 s step over roughly 0.2 s, many rows are possible, but the test only
            // asks for a header plus at least three rows.
            exporter.recordTimeStep = 0.01f;
            bool ended = false;
            exporter.ReplayEnded += () => ended = true;

            PlayerLoop.Step(); // the first frame (the window messages' first pump may take long)
            exporter.StartRecording();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Frames(() => watch.Elapsed.TotalSeconds > 0.2);
            exporter.StopRecording();

            var lines = File.ReadAllLines(exporter.recordFile);
            Assert.Equal("Time;", lines[0]);
            Assert.True(lines.Length > 3);
            // Each row holds one time followed by the ';' delimiter, so trimming it leaves a
            // number to parse.
            var times = lines.Skip(1).Select(l => float.Parse(l.TrimEnd(';'))).ToArray();
            // Comparing the sorted copy with the original proves the recorded times never
            // decrease.
            Assert.Equal(times.OrderBy(t => t), times);

            exporter.StartReplaying();
            Assert.True(exporter.IsReplaying);
            // Frames returns true only if ReplayEnded fired within 5 wall-clock seconds.
            Assert.True(Frames(() => ended, 5));
            Assert.False(exporter.IsOperating);
        }

        [Fact]
        public void A_replay_needs_an_existing_file_and_an_idle_exporter()
        {
            var exporter = Add<XdeCustomExporter>("Exporter");
            exporter.recordFile = Path.Combine(dir, "missing.csv");
            exporter.StartReplaying();
            Assert.False(exporter.IsReplaying);

            exporter.StartRecording();
            // While recording, CheckExporter(false) must report the exporter as unavailable for
            // another operation.
            Assert.False(exporter.CheckExporter(false));
            exporter.StopRecording();

            // a recording stopped before its first step holds its header only: its replay just ends
            exporter.StartReplaying();
            Assert.True(Frames(() => !exporter.IsReplaying, 5));
        }
    }
}
