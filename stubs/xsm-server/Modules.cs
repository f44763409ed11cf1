// Stand-in for the XSM physics server peer: what it answers for the human, robots and assembly modules. A free joint
// puts its body where it is set (an assembly part placed on its keypoint); a morphology keeps the
// parameters it is given; a robot keeps the joint positions it is set (its initial ones before that); a trajectory
// recorder samples its robots' joint positions each period of simulated time while it records, and saves them as
// text lines "time value..."; a trajectory player takes keypoints (set, loaded from such a file or from a recorder)
// and, while it plays, sets its controllers' robots to the keypoint reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using xde.client;
using xde.client.robots;
using xde_types;

namespace xsm_server
{
    public partial class XsmServer
    {
        class Trajectory
        {
            public readonly List<double> times = new List<double>();
            public readonly List<double[]> rows = new List<double[]>();
            public double Duration { get { return times.Count > 0 ? times[times.Count - 1] : 0; } }
            public pair_int_double Summary { get { return new pair_int_double { first = rows.Count, second = Duration }; } }
        }
        class Recorder { public bool on; public double time, next; public readonly Trajectory data = new Trajectory(); }
        class Player { public bool playing; public double time; public int index; public Trajectory data = new Trajectory(); }

        readonly Dictionary<IClientComponent, double[]> joints = new Dictionary<IClientComponent, double[]>();
        readonly Dictionary<IClientComponent, Recorder> recorders = new Dictionary<IClientComponent, Recorder>();
        readonly Dictionary<IClientComponent, Player> players = new Dictionary<IClientComponent, Player>();

        /// <summary>
        /// The joint positions of a robot: those last set, else the initial ones of its bodies.
        /// </summary>
        double[] Joints(Robot r)
        {
            double[] q;
            if (!joints.TryGetValue(r, out q))
                joints[r] = q = r.p_robot_body_parameters.data.SelectMany(b => b.initialPosition.data).ToArray();
            return q;
        }

        Recorder RecorderOf(TrajectoryRecorder r)
        {
            Recorder rec;
            if (!recorders.TryGetValue(r, out rec)) recorders[r] = rec = new Recorder { on = r.p_record_at_startup };
            return rec;
        }

        Player PlayerOf(TrajectoryPlayer p)
        {
            Player play;
            if (players.TryGetValue(p, out play)) return play;
            players[p] = play = new Player { playing = p.p_enable_at_startup };
            if (!string.IsNullOrEmpty(p.p_filename)) ReadTrajectory(p, p.p_filename, out play.data);
            else Keypoints(p.p_time, p.p_positions, play.data);
            return play;
        }

        static vector_double Vector(IEnumerable<double> values)
        {
            var v = new vector_double { data = new XSMList<double>() };
            foreach (var x in values) v.data.Add(x);
            return v;
        }

        static void Keypoints(vector_double t, matrix_double p, Trajectory into)
        {
            for (int k = 0; k < p.rows && k < t.data.Count; k++)
            {
                into.times.Add(t.data[k]);
                into.rows.Add(Enumerable.Range(0, p.cols).Select(d => p.data[k * p.cols + d]).ToArray());
            }
        }

        int Dofs(TrajectoryPlayer p) { return p.controllers.Sum(c => c.robot == null ? 0 : Joints(c.robot).Length); }

        /// <summary>
        /// A trajectory file: -2 when it can't be read, -3 when its rows don't have the controllers' dofs.
        /// </summary>
        int ReadTrajectory(TrajectoryPlayer p, string file, out Trajectory data)
        {
            data = new Trajectory();
            string[] lines;
            try { lines = File.ReadAllLines(file); }
            catch (Exception) { return -2; }
            foreach (var line in lines.Where(l => l.Trim().Length > 0))
            {
                var v = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (v.Length - 1 != Dofs(p)) return -3;
                data.times.Add(v[0]);
                data.rows.Add(v.Skip(1).ToArray());
            }
            return data.rows.Count;
        }

        object ModulesAnswer(IClientComponent c, string op, object[] args)
        {
            var free = c as xde.client.core.FreeJoint;
            if (free != null && op == "call_setPositionAsync" && free.child_body != null)
            {
                free.child_body.p_absolute_position = (xde.unity.math.Displacementd)args[0];
                return 0;
            }
            var morpho = c as xde.client.human.MorphologicalParameters;
            if (morpho != null)
                switch (op)
                {
                    case "call_updateParamsAsync":
                        morpho.p_generator_mode = (xde_types.human.morpho_parameters_generator)args[0];
                        morpho.p_stature = (double)args[1];
                        morpho.p_mass = (double)args[2];
                        morpho.p_xml_file = (string)args[3];
                        return morpho.p_internal_params = (xde_types.human.morphological_parameters)args[4];
                    case "call_getTotalMassAsync": return morpho.p_mass;
                }
            var robot = c as Robot;
            if (robot != null)
                switch (op)
                {
                    case "call_getJointPositionsAsync": return Vector(Joints(robot));
                    case "call_setJointPositionsAsync":
                        var q = ((vector_double)args[0]).data.ToArray();
                        if (q.Length != Joints(robot).Length) return false;
                        joints[robot] = q;
                        return true;
                }
            var recorder = c as TrajectoryRecorder;
            if (recorder != null)
            {
                var rec = RecorderOf(recorder);
                switch (op)
                {
                    case "call_start_recordingAsync": rec.on = true; return 0;
                    case "call_stop_recordingAsync": rec.on = false; return 0;
                    case "call_is_recordingAsync": return rec.on;
                    case "call_reset_recordingAsync":
                        recorders[recorder] = new Recorder { on = rec.on };
                        return 0;
                    case "call_set_filenameAsync": recorder.p_filename = (string)args[0]; return 0;
                    case "call_enable_save_at_stopAsync": recorder.p_save_at_stop = (bool)args[0]; return 0;
                    case "call_save_recordingAsync": return Save(rec, (string)args[0]);
                }
            }
            var player = c as TrajectoryPlayer;
            if (player != null)
            {
                var play = PlayerOf(player);
                IClientComponent source;
                Trajectory data;
                switch (op)
                {
                    case "call_playAsync": play.playing = true; return true;
                    case "call_pauseAsync": play.playing = false; return true;
                    case "call_stopAsync":
                        play.playing = false;
                        play.time = play.index = 0;
                        return true;
                    case "call_startedAsync": return play.playing;
                    case "call_enable_loopAsync": player.p_loop = (bool)args[0]; return true;
                    case "call_enable_smoothingAsync": player.p_enable_smoothing = (bool)args[0]; return true;
                    case "call_get_trajectory_summaryAsync": return play.data.Summary;
                    case "call_get_joints_values_at_indexAsync":
                        int i = (int)args[0];
                        return Vector(i >= 0 && i < play.data.rows.Count ? play.data.rows[i] : new double[0]);
                    case "call_set_keypointsAsync":
                        play.data = new Trajectory();
                        Keypoints((vector_double)args[0], (matrix_double)args[1], play.data);
                        return play.data.Summary;
                    case "call_load_trajectoryAsync":
                        int n = ReadTrajectory(player, (string)args[0], out data);
                        if (n < 0) return new pair_int_double { first = n };
                        play.data = data;
                        return data.Summary;
                    case "call_load_recorded_trajectoryAsync":
                        if (!components.TryGetValue((long)args[0], out source) || !(source is TrajectoryRecorder)) return new pair_int_double { first = -1 };
                        play.data = RecorderOf((TrajectoryRecorder)source).data;
                        return play.data.Summary;
                }
            }
            return null;
        }

        /// <summary>
        /// -1 when nothing was recorded, -2 when the file can't be written.
        /// </summary>
        static int Save(Recorder rec, string file)
        {
            if (rec.data.rows.Count == 0) return -1;
            try
            {
                File.WriteAllLines(file, rec.data.rows.Select((row, k) =>
                    string.Join(" ", new[] { rec.data.times[k] }.Concat(row).Select(x => x.ToString("R", CultureInfo.InvariantCulture)))));
                return 0;
            }
            catch (Exception) { return -2; }
        }

        /// <summary>
        /// One integration step of the registered scene: recorders sample, players move their robots.
        /// </summary>
        void TrajectoryStep(double dt)
        {
            if (phase != Phase.Registered) return;
            foreach (var r in components.Values.OfType<TrajectoryRecorder>())
            {
                var rec = RecorderOf(r);
                if (!rec.on) continue;
                if (rec.time >= rec.next)
                {
                    rec.data.times.Add(rec.time);
                    rec.data.rows.Add(r.robots.SelectMany(Joints).ToArray());
                    rec.next += r.p_period > 0 ? r.p_period : dt;
                }
                rec.time += dt;
                typeof(TrajectoryRecorder).GetField("m_published_duration", Private).SetValue(r, rec.data.Duration);
            }
            foreach (var p in components.Values.OfType<TrajectoryPlayer>())
            {
                var play = PlayerOf(p);
                if (!play.playing || play.data.rows.Count == 0) continue;
                play.time += dt;
                if (play.time > play.data.Duration)
                {
                    if (p.p_loop && play.data.Duration > 0) play.time %= play.data.Duration;
                    else { play.time = play.data.Duration; play.playing = false; }
                }
                play.index = Math.Max(0, play.data.times.FindLastIndex(t => t <= play.time));
                var row = play.data.rows[play.index];
                int at = 0;
                foreach (var ctrl in p.controllers.Where(x => x.robot != null))
                {
                    int n = Joints(ctrl.robot).Length;
                    joints[ctrl.robot] = row.Skip(at).Take(n).ToArray();
                    at += n;
                }
                typeof(TrajectoryPlayer).GetField("m_published_timing", Private).SetValue(p, play.time);
                typeof(TrajectoryPlayer).GetField("m_published_index", Private).SetValue(p, play.index);
            }
        }

        const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
    }
}
