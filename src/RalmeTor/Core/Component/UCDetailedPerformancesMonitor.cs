/*
 * Reads performance timers on each update and hands them to the behaviour once the timer names are
 * known.
 */
using System.Threading.Tasks;
using UnityEngine;
using xde.client.core;
using xde_types;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCDetailedPerformancesMonitor : UnityComponent<xde.client.core.DetailedPerformancesMonitor, RalmeTor.Core.Monitoring.XdeDetailedPerformancesMonitor>
	{
		private vector_float values = new vector_float();

		private vector_string timer_names;

		private Task<vector_string> fetch_names_task;

		public override void Configure()
		{
		}

		public override void Read()
		{
			m_icc.read_timer(ref values);
			// Read acts as a three-step state machine. The first call starts the name request, a
			// later call after it completes passes the names to InitData, and each call after that
			// forwards values. Values read before the names arrive are dropped.
			if (fetch_names_task == null)
			{
				fetch_names_task = m_icc.call_timer_namesAsync();
			}
			else if (timer_names == null && fetch_names_task.IsCompleted)
			{
				timer_names = fetch_names_task.Result;
				m_behaviour.InitData(timer_names.data);
			}
			else if (timer_names != null)
			{
				m_behaviour.UpdateValues(values.data);
			}
		}

		public async Task getNames()
		{
			if (!(m_icc == null))
			{
				timer_names = await m_icc.call_timer_namesAsync();
			}
		}
	}
}
