/*
 * Configures and drives a client trajectory player that replays joint keypoints through one or
 * more PD controllers. Controllers are gathered from the player's controller robot and its
 * runtime-connected child robots. ConvertKeypoints turns the behaviour's keypoints into client
 * vectors and matrices, using the concatenated JointScales of those controllers' robots. The
 * remaining async methods forward playback commands to the client and copy the reported total and
 * duration back onto the behaviour.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using xde.unity;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Robots;
using xde_types;

namespace RalmeTor.Robots.Component
{
	public class UCRobotArticularTrajectoryPlayer : UnityComponent<xde.client.robots.TrajectoryPlayer, XdeRobotArticularTrajectoryPlayer>
	{
		/// <summary>
		/// Depth-first walk: a robot not enabled in the hierarchy ends its branch, and an enabled
		/// PD controller on a robot is added before its children, so the list order follows the
		/// connection tree.
		/// </summary>
		private void GetSubRobot(ref List<XdeRobotPDController> list, XdeRobot robot)
		{
			if (!XdeBehaviour.EnabledInHierarchy(robot))
			{
				return;
			}
			var controller = robot.GetComponent<XdeRobotPDController>();
			if (XdeBehaviour.EnabledInHierarchy(controller))
			{
				list.Add(controller);
			}

			foreach (var subrob in robot.semanticLayer.runtimeConnections)
			{
				GetSubRobot(ref list, subrob.childRobot);
			}
		}

		XdeRobotPDController[] controllers;
		XdeRobotPDController[] Controllers
		{
			get
			{
				// The cache is rebuilt whenever it is empty, so a later call can pick up
				// controllers that were not found before.
				if (controllers == null || controllers.Length == 0)
				{
					var list = new List<XdeRobotPDController>();
					GetSubRobot(ref list, m_behaviour?.controller?.robot);

					controllers = list.ToArray();
				}

				if (controllers.Length == 0 && m_behaviour.controller != null)
				{
					// With no controllers found in the tree, falls back to the single assigned
					// controller, if any.
					controllers = new XdeRobotPDController[] { m_behaviour.controller };
				}

				return controllers;
			}
		}

		private void ConvertKeypoints(out vector_double timings, out matrix_double positions, out matrix_double velocities)
		{
			// Scales are concatenated in controller order, so column d of a keypoint maps to the
			// d-th scaled joint across all controlled robots.
			List<double> scales = new List<double>();
			foreach (var controller in Controllers)
			{
				if (controller != null)
				{
					scales.AddRange((controller.robot.UnityComponent as UCRobot).JointScales);
				}
			}

			int count = m_behaviour.keypoints.Count;
			// Only the first keypoint's length is checked; on a mismatch the error is logged and
			// count is forced to 0, which yields empty timings, positions and velocities.
			if (m_behaviour.keypoints.Count > 0 && m_behaviour.keypoints[0].positions.Length != scales.Count)
			{
				Debug.LogError($"The number of degrees of freedom of the robot ({scales.Count}) does not match the one of the positions vector ({m_behaviour.keypoints[0].positions.Length})", m_behaviour);
				count = 0;
			}

			timings = new vector_double();
			timings.data = new XSMList<double>(count);
			for (int k = 0; k < count; k++)
			{
				timings.data.Add(m_behaviour.keypoints[k].timing);
			}

			// Row-major layout: keypoint k and dof d land at index k*cols+d. Example: 2 keypoints
			// of 3 dofs give 6 values, with the second keypoint's first dof at index 3. Each value
			// is divided by its scale, so a hinge at 90 is sent as about 1.5708.
			int cols = count == 0 ? 0 : m_behaviour.keypoints[0].positions.Length;
			positions = new matrix_double();
			positions.cols = cols;
			positions.rows = count;
			positions.data = new XSMList<double>(cols * count);
			for (int k = 0; k < count; k++)
            {
				for (int d = 0; d < cols; d++)
				{
					positions.data.Add(m_behaviour.keypoints[k].positions[d] / scales[d]);
				}
			}

			velocities = new matrix_double();

			// Velocities are sent as an empty 0x0 matrix when there are no positions or the first
			// keypoint has none; otherwise every keypoint is read with the same number of columns.
			if (cols == 0 || m_behaviour.keypoints[0].velocities == null || m_behaviour.keypoints[0].velocities.Length == 0)
            {
				velocities.cols = 0;
				velocities.rows = 0;
				velocities.data = new XSMList<double>(0);
			}
			else
            {
				velocities.cols = cols;
				velocities.rows = count;
				velocities.data = new XSMList<double>(cols * count);
				for (int k = 0; k < count; k++)
				{
					for (int d = 0; d < cols; d++)
					{
						velocities.data.Add(m_behaviour.keypoints[k].velocities[d] / scales[d]);
					}
				}
			}
		}

		public override void Configure()
		{
			// A missing controller is only logged, and configuration continues with an empty list.
			if (Controllers == null || Controllers.Length == 0)
			{
				Debug.LogError("No controllers were specified for the trajectory player", m_behaviour);
			}
			m_icc.controllers = new List<xde.client.robots.RobotPDController>();
			foreach (var controller in Controllers)
            {
				m_icc.controllers.Add((controller.UnityComponent as UCRobotPDController).ClientComponent);
			}

			m_icc.p_enable_at_startup = m_behaviour.enableAtStartup;
			m_icc.p_loop = m_behaviour.LoopEnabled;
			m_icc.p_enable_smoothing = m_behaviour.SmoothingEnabled;
			m_icc.p_filename = (m_behaviour.filename != null) ? m_behaviour.filename : "";
			
			ConvertKeypoints(out m_icc.p_time, out m_icc.p_positions, out m_icc.p_velocities);

			// The summary is fetched after configuration only when playback starts enabled;
			// Destroy removes the handler under the same condition, so the two checks must stay in
			// step.
			if (m_icc.p_enable_at_startup)
			{
                m_manager.OnPostConfiguration += GetTrajectorySummary;
			}
		}

		public override void Destroy()
		{
			if (m_icc.p_enable_at_startup)
			{
				m_manager.OnPostConfiguration -= GetTrajectorySummary;
			}

			base.Destroy();
		}

		public override void Read()
		{
			m_icc.read_index(ref m_behaviour.index);
			double t = 0;
			m_icc.read_timing(ref t);
			// Timing is rounded to three decimals, so 1.23456 becomes 1.235.
			m_behaviour.timing = System.Math.Round(t, 3);
		}

		public async Task GetTrajectorySummary()
		{
			if (m_icc != null)
			{
				var res = await m_icc.call_get_trajectory_summaryAsync();
				m_behaviour.total = res.first;
				m_behaviour.duration = System.Math.Round(res.second, 3);
			}
		}

		/// <summary>
		/// Returns an empty array without a client; values are copied as received, with no
		/// JointScales conversion.
		/// </summary>
		public async Task<double[]> GetJointsValuesAtIndexAsync(int index)
		{
			double[] res = new double[0];
			if (m_icc != null)
			{
				var d = await m_icc.call_get_joints_values_at_indexAsync(index);
				res = new double[d.data.Count];
				for (int k = 0; k < d.data.Count; k++)
				{
					res[k] = d.data[k];
				}
			}

			return res;
		}

		public async Task EnableLoop(bool value)
		{
			if (m_icc != null)
			{
				await m_icc.call_enable_loopAsync(value);
			}
		}

		public async Task EnableSmoothing(bool value)
		{
			if (m_icc != null)
			{
				await m_icc.call_enable_smoothingAsync(value);
			}
		}

		public async Task Play()
		{
			if (m_icc != null)
			{
				await m_icc.call_playAsync();
			}
		}

		public async Task Pause()
		{
			if (m_icc != null)
			{
				await m_icc.call_pauseAsync();
			}
		}

		public async Task Stop()
		{
			if (m_icc != null)
			{
				await m_icc.call_stopAsync();
			}
		}

		public async Task<bool> LoadRecordedTrajectoryAsync(XdeRobotArticularTrajectoryRecorder data)
		{
			if (m_icc != null && XdeBehaviour.EnabledInHierarchy(data))
			{
				var res = await m_icc.call_load_recorded_trajectoryAsync((data.UnityComponent as UCRobotArticularTrajectoryRecorder).ClientComponent.getId());
				// A negative first value from the client marks failure; otherwise first and second
				// are stored as total and duration.
				if (res.first >= 0)
				{
					m_behaviour.total = res.first;
					m_behaviour.duration = System.Math.Round(res.second, 3);
					return true;
				}
				else
				{
					Debug.LogError("Unable to set the keypoints", m_behaviour);
				}
			}

			return false;
		}

		public async Task<bool> LoadTrajectoryAsync(string filename)
		{
			if (m_icc != null)
			{
				var res = await m_icc.call_load_trajectoryAsync(filename);
				if (res.first >= 0)
				{
					m_behaviour.total = res.first;
					m_behaviour.duration = System.Math.Round(res.second, 3);
					return true;
				}
                else if (res.first == -2)
                {
					Debug.LogError("Could not open trajectory file " + filename, m_behaviour);
				}
				else if (res.first == -3)
                {
					Debug.LogError("The number of dofs found in the file does not match the number of dofs of the robot.", m_behaviour);
				}
			}

			return false;
		}

		public async Task<bool> SetKeypoints()
        {
			if (m_icc != null)
			{
				ConvertKeypoints(out vector_double t, out matrix_double p, out matrix_double v);
				var res = await m_icc.call_set_keypointsAsync(t, p, v);
				if (res.first >= 0)
				{
					m_behaviour.total = res.first;
					m_behaviour.duration = System.Math.Round(res.second, 3);
					return true;
				}
				else
				{
					Debug.LogError("Unable to set the keypoints", m_behaviour);
				}
			}

			return false;
		}
	}
}
