/*
 * Configures a client trajectory recorder over a robot and every enabled robot reachable through
 * its runtime connections, then forwards recording, saving and settings calls to it. Configure
 * sets the behaviour's state to Recording when recording starts with the simulation, and Destroy
 * resets it to None. Read copies the recorded duration back each time it runs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using xde_types;
using xde.unity.math;

namespace RalmeTor.Robots.Component
{
	public class UCRobotArticularTrajectoryRecorder : UnityComponent<xde.client.robots.TrajectoryRecorder, XdeRobotArticularTrajectoryRecorder>
	{
		/// <summary>
		/// Adds the robot before recursing into its runtime-connected children; a robot not enabled
		/// in the hierarchy ends its branch.
		/// </summary>
		private void GetSubRobot(ref List<XdeRobot> list, XdeRobot r)
		{
			if (!XdeBehaviour.EnabledInHierarchy((r)))
			{
				return;
			}
			if (XdeBehaviour.EnabledInHierarchy(r))
			{
				list.Add(r);
			}

			foreach (var subrob in r.semanticLayer.runtimeConnections)
			{
				GetSubRobot(ref list, subrob.childRobot);
			}
		}

		XdeRobot[] robots;
		XdeRobot[] Robots
		{
			get
			{
				// Cached once, even if the list comes back empty.
				if (robots == null)
				{
					var list = new List<XdeRobot>();
					GetSubRobot(ref list, m_behaviour?.robot);
					robots = list.ToArray();
				}
				return robots;
			}
		}

		public override void Configure()
		{
			m_icc.robots = new List<xde.client.robots.Robot>();
			foreach (var r in Robots)
			{
				m_icc.robots.Add((r.UnityComponent as UCRobot).ClientComponent);
			}

			m_icc.p_record_at_startup = m_behaviour.recordAtStart;
			m_icc.p_filename = (m_behaviour.filename != null) ? m_behaviour.filename : "";
			m_icc.p_period = m_behaviour.period;
			m_icc.p_save_at_stop = m_behaviour.saveAtStop;

			if (m_icc.p_record_at_startup)
			{
				m_behaviour.state = RecordState.Recording;
			}
		}

		public override void Destroy()
		{
			m_behaviour.state = RecordState.None;
			base.Destroy();
		}

		public override void Read()
		{
			m_icc.read_duration(ref m_behaviour.recordDuration);
		}

		public async Task ResetRecording()
		{
			if (m_icc != null)
			{
				await m_icc.call_reset_recordingAsync();
			}
		}

		public async Task StartRecording(bool append)
		{
			if (m_icc != null)
			{
				// Without append, the previous recording is cleared before recording starts again.
				if (append == false)
				{
					await m_icc.call_reset_recordingAsync();
				}
				await m_icc.call_start_recordingAsync();
			}
		}

		public async Task StopRecording()
		{
			if (m_icc != null)
			{
				await m_icc.call_stop_recordingAsync();
			}
		}

		public async Task<bool> SaveRecordingAsync(string filename)
		{
			if (m_icc != null)
			{
				var res = await m_icc.call_save_recordingAsync(filename);
				// Client codes -1 and -2 become exceptions; any other code returns true only when
				// it is 0.
				if (res == -1)
				{
					throw new Exception("No data to save");
				}
				else if (res == -2)
				{
					throw new Exception("Unable to open " + filename);
				}
				return (res == 0);
			}

			return false;
		}

		/// <summary>
		/// Returns true whether or not a client exists.
		/// </summary>
		public async Task<bool> EnableSaveAtStopAsync(bool save)
		{
			if (m_icc != null)
			{
				await m_icc.call_enable_save_at_stopAsync(save);
			}

			return true;
		}

		public async Task<bool> SetFilenameAsync(string filename)
		{
			if (m_icc != null)
			{
				await m_icc.call_set_filenameAsync(filename);
			}

			return true;
		}
	}
}
