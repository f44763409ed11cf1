/*
 * Links a distance monitor to two groups of rigid bodies, and on each Read copies the two points
 * and the gap it reports into the behaviour.
 */
using UnityEngine;
using xde.client;
using xde.client.core;
using xde_types;
using xde_types.core;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core.Component
{
	public class UCDistanceMonitor : UnityComponent<DistanceMonitor, XdeDistanceMonitor>
	{
		private distance data = new distance();

		public override void Configure()
		{
			m_icc.p_name = m_behaviour.name;
			// The lists are created fresh on each Configure. Bodies that are inactive in the
			// hierarchy are left out, so a group can end up empty.
			m_icc.bodies1 = new System.Collections.Generic.List<RigidBody>();
			m_icc.bodies2 = new System.Collections.Generic.List<RigidBody>();

			foreach (XdeRigidBody item in m_behaviour.targetRigidBody1)
			{
				if (XdeBehaviour.EnabledInHierarchy(item))
				{
					m_icc.bodies1.Add(item.Component);
				}
			}

			foreach (XdeRigidBody item2 in m_behaviour.targetRigidBody2)
			{
				if (XdeBehaviour.EnabledInHierarchy(item2))
				{
					m_icc.bodies2.Add(item2.Component);
				}
			}
		}

		public override void Read()
		{
			m_icc.read_distance(ref data);
			m_behaviour.pos1 = data.point_1;
			m_behaviour.pos2 = data.point_2;
			m_behaviour.gap = data.gap;
		}
	}
}
