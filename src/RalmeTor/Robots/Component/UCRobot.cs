/*
 * Bridges a Unity-side robot (m_behaviour) to its simulation client robot (m_icc, also reached as
 * ClientComponent). Configure or ConfigureInNoPlayMode copies the bodies, joints, initial
 * positions, runtime connections, slots and velocity and torque limits into the client object. The
 * async methods then call the client to read or set joint positions and to connect, disconnect or
 * weld. JointScales is the shared conversion table: values sent to the client are divided by it
 * and values coming back are multiplied by it. Create or CreateInNoPlayModeAsync clears that
 * table, and a configure method must run before SetJointPositionsAsync because it sizes the reused
 * state buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using xde_types;
using xde_types.robots;
using xde.client;
using xde.client.core;
using xde.unity;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Component;


namespace RalmeTor.Robots.Component
{
	public class UCRobot : UnityComponent<xde.client.robots.Robot, XdeRobot>
        , IUnityEditorComponent 
	{
		/// <summary>
		/// Reused buffer for SetJointPositionsAsync; each configure method fills it with one zero
		/// per JointScales entry, and each call overwrites its contents in place.
		/// </summary>
		private vector_double state = new vector_double();
		private List<double> jointScales;

		/// <summary>
		/// Built lazily, with one entry per robot body whose XdeJoint can be reduced: Mathf.Rad2Deg
		/// (about 57.2958) for hinges and 1 for prismatic joints. Example: a client hinge value of
		/// 1.5708 multiplied gives about 90, and 90 sent from Unity divided gives 1.5708. The
		/// cached list is rebuilt only after Create or CreateInNoPlayModeAsync sets it back to
		/// null.
		/// </summary>
		public List<double> JointScales
		{
			get
			{
				if (jointScales == null)
				{
					jointScales = new List<double>();

					// Without a behaviour the list stays empty and is still cached.
					if (m_behaviour != null)
					{
						for (int k = 0; k < m_behaviour.robotBodies.Length; k++)
						{
                            var body = m_behaviour.robotBodies[k].body;
							if (body == null)
                                throw new Exception($"Robot {m_behaviour.name} {k}th body is null");
							var joint = body.GetComponent<XdeJoint>();
							// A body with no joint, or with a joint that cannot be reduced, adds
							// no entry, and neither does a reducible joint that is neither hinge
							// nor prismatic, so indices count only scaled joints.
							if (joint == null || joint.CanBeReduced == false)
								continue;
							if (joint as XdeHingeJoint != null)
							{
								jointScales.Add(Mathf.Rad2Deg);
							}
							else if (joint as XdePrismaticJoint != null)
							{
								jointScales.Add(1.0f);
							}
						}
					}
				}

				return jointScales;
			}
		}

		public override void Create()
		{
            base.Create();

			// Clearing the cache forces JointScales to be recomputed from the current bodies on
			// its next access.
			jointScales = null;
		}

		public override void Configure()
		{
			// Initial joint positions are synced first because the loop below reads initialAngle
			// and initialPosition from the joints.
			m_behaviour.SyncJointInitialPositions();

			// Appending the instance ID keeps names distinct for robots whose game objects share a
			// name.
			m_icc.p_name = m_behaviour.name + "_robot_" + m_behaviour.GetInstanceID().ToString();
			m_icc.root = m_behaviour.root.Component;
			
			m_icc.robot_joints = new List<xde.client.core.Joint>();
			m_icc.p_robot_body_parameters = new robot_body_parameters();
			m_icc.p_robot_body_parameters.data = new XSMList<xde_types.robots.robot_body_parameter>(m_behaviour.robotBodies.Length);
			// One parameter entry and one joint per robot body, in body order; a body or joint not
			// enabled in the hierarchy aborts configuration with an exception.
			for (int k = 0; k < m_behaviour.robotBodies.Length; k++)
			{
				var body = m_behaviour.robotBodies[k];
				if (!XdeBehaviour.EnabledInHierarchy(body.body))
				{
					throw new Exception("Invalid body in robot " + m_behaviour.name);
				}
				var joint = body.body.GetComponent<XdeJoint>();
				if (!XdeBehaviour.EnabledInHierarchy(joint))
				{
					throw new Exception("Body missing joint in robot " + m_behaviour.name);
				}
                m_icc.robot_joints.Add(joint.Joint);
                IUnitJointComponent cjoint = joint.JointComponent as IUnitJointComponent;
				// Only XdeUnitJoint supplies a scale; other joints use 1.
				float scale = (joint is XdeUnitJoint) ? (joint as XdeUnitJoint).Scale : 1.0f;
				robot_body_parameter param = new robot_body_parameter();
				param.frozen = body.frozen;
				param.locked_joint = false;
				param.segment = body.segment;
				param.trimmed = body.trimmed;
				param.initialPosition = new vector_double();
				// A reducible joint with a unit joint component gets a single initial value (angle
				// or position times scale); every other joint gets an empty vector.
				if (cjoint != null && joint.CanBeReduced)
				{
                    param.initialPosition.data = new XSMList<double>(1);
					if (joint as XdeHingeJoint != null)
					{
						param.initialPosition.data.Add((joint as XdeHingeJoint).initialAngle * scale);
					}
					else if (joint as XdePrismaticJoint != null)
					{
						param.initialPosition.data.Add((joint as XdePrismaticJoint).initialPosition * scale);
					}
				}
				else
				{
					param.initialPosition.data = new XSMList<double>(0);
				}
				m_icc.p_robot_body_parameters.data.Add(param);
			}

			m_icc.runtime_connections = new List<xde.client.robots.Robot>();
			int num_runtime = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.runtimeConnections != null ? m_behaviour.semanticLayer.runtimeConnections.Length : 0;
			m_icc.p_runtime_connections_names.data = new XSMList<string>(num_runtime);
			// Disabled child robots are skipped, and the component and connector name are appended
			// together so both lists keep matching indices.
			for (int k = 0; k < num_runtime; k++)
			{
				if (XdeBehaviour.EnabledInHierarchy(m_behaviour.semanticLayer.runtimeConnections[k].childRobot))
				{
					var c = m_behaviour.semanticLayer.runtimeConnections[k].childRobot.UnityComponent as UCRobot;
					m_icc.runtime_connections.Add(c.ClientComponent);
					m_icc.p_runtime_connections_names.data.Add(m_behaviour.semanticLayer.runtimeConnections[k].connectorName);
                }
            }

			int num_females = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.femaleSlots != null ? m_behaviour.semanticLayer.femaleSlots.Length : 0;
			m_icc.p_female_slots_parameters.data = new XSMList<robot_slot>(num_females);
			// Every female slot produces an entry, so the list length matches femaleSlots; a
			// disabled support yields an empty name and an identity displacement instead of being
			// dropped.
			foreach (var slot in m_behaviour.semanticLayer.femaleSlots)
			{
				var s = slot.support;
				robot_slot robot_slot = new robot_slot();
                if (XdeBehaviour.EnabledInHierarchy(s))
                {
					robot_slot.name = slot.name;
					robot_slot.position = Displacementd.CastAndNormalize(slot.position);
                }
                else
                {
					Debug.LogWarning("Invalid female support " + s + " is not enabled", s);
					robot_slot.name = "";
					robot_slot.position = Displacementd.identity;
				}
				m_icc.p_female_slots_parameters.data.Add(robot_slot);
			}

			m_icc.male_slots_support = new List<xde.client.core.RigidBody>();
			int num_males = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.maleSlots != null ? m_behaviour.semanticLayer.maleSlots.Length : 0;
			m_icc.p_male_slots_parameters.data = new XSMList<robot_slot>(num_males);
			// Unlike female slots, male slots with a disabled support are left out entirely; the
			// support list and the parameter list grow together and stay index-aligned.
			for (int k = 0; k < num_males; k++)
			{
				var s = m_behaviour.semanticLayer.maleSlots[k].support;
				robot_slot robot_slot = new robot_slot();
				if (XdeBehaviour.EnabledInHierarchy(s))
				{
					m_icc.male_slots_support.Add(s.Component);
					robot_slot.name = m_behaviour.semanticLayer.maleSlots[k].name;
					robot_slot.position = Displacementd.CastAndNormalize(m_behaviour.semanticLayer.maleSlots[k].position);
					m_icc.p_male_slots_parameters.data.Add(robot_slot);
				}
			}

			// Each limit is divided by the JointScales entry at the same index, so vel[k] pairs
			// with the k-th scaled joint and JointScales needs at least vel.Length entries.
			// Example: a hinge limit of 180 becomes about 3.1416.
			var vel = m_behaviour.JointMaxVelocities;
			m_icc.p_max_velocities = new vector_double();
            m_icc.p_max_velocities.data = new XSMList<double>(vel.Length);
			for (int k = 0; k < vel.Length; k++)
			{
				m_icc.p_max_velocities.data.Add(vel[k] / JointScales[k]);
			}

			var tor = m_behaviour.JointMaxTorques;
			m_icc.p_max_torques = new vector_double();
            m_icc.p_max_torques.data = new XSMList<double>(tor.Length);
			for (int k = 0; k < tor.Length; k++)
			{
				m_icc.p_max_torques.data.Add(tor[k] / JointScales[k]);
			}

			// One zero per scaled joint, so SetJointPositionsAsync can write by index without
			// resizing.
			this.state.data = new XSMList<double>(JointScales.Count);
			for (int k = 0; k < JointScales.Count; k++)
			{
				this.state.data.Add(0);
			}
		}

		/// <summary>
		/// Copies the client's integer pairs in order into KeyValuePair values, with first as key
		/// and second as value.
		/// </summary>
		public async Task<KeyValuePair<int, int>[]> GetSegmentJointsOrder()
		{
			var result = await ClientComponent.call_getSegmentJointsOrderAsync();
			List<KeyValuePair<int, int>> o = new List<KeyValuePair<int, int>>();
			for (int k = 0; k < result.data.Count; k++)
			{
				o.Add(new KeyValuePair<int, int>(result.data[k].first, result.data[k].second));
			}
			return o.ToArray();
		}

		/// <summary>
		/// Returns null when no client component exists yet; otherwise each client value is
		/// multiplied by its JointScales entry, so there must be at least as many scales as
		/// returned values.
		/// </summary>
		public async Task<double[]> GetJointPositions()
		{
			if (ClientComponent == null) return null;

			var result = await ClientComponent.call_getJointPositionsAsync();
			List<double> o = new List<double>();
			for (int k = 0; k < result.data.Count; k++)
            {
                o.Add(result.data[k] * JointScales[k]);
			}
            return o.ToArray();
		}

		/// <summary>
		/// Does nothing without a client component. pos must hold at least JointScales.Count
		/// values, and any extra values are ignored; each value is divided by its scale into the
		/// shared state buffer, which is sent whole.
		/// </summary>
		public async Task SetJointPositionsAsync(double[] pos)
		{
			if (ClientComponent != null)
            {
                for (int k=0; k<JointScales.Count; k++)
                {
                    state.data[k] = pos[k] / JointScales[k];
                }
				await ClientComponent.call_setJointPositionsAsync(state);
			}
		}

		/// <summary>
		/// Returns false without calling the client unless the client exists, rob is enabled in the
		/// hierarchy and the simulation is ACTIVE; otherwise it returns the client's result.
		/// </summary>
		public async Task<bool> Connect(XdeRobot rob, string connectPoint, xde.unity.math.Displacementd offset)
		{
			bool ok = m_icc != null && XdeBehaviour.EnabledInHierarchy(rob) && m_manager.SimulationState == SIMULATION_STATE.ACTIVE;
			if (ok)
			{
				ok = await m_icc.call_connectAsync(rob.Component.getId(), connectPoint, offset);
			}
			return ok;
		}

		/// <summary>
		/// Same preconditions and result handling as Connect.
		/// </summary>
		public async Task<bool> Disconnect(XdeRobot rob)
		{
			bool ok = (m_icc != null && XdeBehaviour.EnabledInHierarchy(rob) && m_manager.SimulationState == SIMULATION_STATE.ACTIVE);
			if (ok)
			{
				ok = await m_icc.call_disconnectAsync(rob.Component.getId());
			}
			return ok;
		}

		/// <summary>
		/// Forwards straight to the client with no null or simulation-state check.
		/// </summary>
		public async Task Weld(string name, bool welded)
		{
			await m_icc.call_weldAsync(name, welded);
		}

		/// <summary>
		/// Creates the client robot synchronously through the given client and returns an already
		/// completed task; the scale cache is reset as in Create.
		/// </summary>
		public Task CreateInNoPlayModeAsync(XdeClient client)
		{
			jointScales = null;
			m_icc = (xde.client.robots.Robot)client.CreateComponent(xde.client.robots.Robot.Type);
			return Task.FromResult(0);
		}

		/// <summary>
		/// Mirrors Configure, but resolves client objects through GetClientComponentForResolve and
		/// tests bodies, children and supports only for null instead of EnabledInHierarchy, so
		/// disabled ones are not rejected as they are in Configure.
		/// </summary>
		public void ConfigureInNoPlayMode()
		{
			m_behaviour.SyncJointInitialPositions();

			m_icc.p_name = m_behaviour.name + "_robot_" + m_behaviour.GetInstanceID().ToString();
			m_icc.root = m_behaviour.root.GetClientComponentForResolve() as xde.client.core.RigidBody;

			m_icc.robot_joints = new List<xde.client.core.Joint>();
			m_icc.p_robot_body_parameters = new robot_body_parameters();
			m_icc.p_robot_body_parameters.data = new XSMList<xde_types.robots.robot_body_parameter>(m_behaviour.robotBodies.Length);
			for (int k = 0; k < m_behaviour.robotBodies.Length; k++)
			{
				var body = m_behaviour.robotBodies[k];
				var joint = body.body.GetComponent<XdeJoint>();
				m_icc.robot_joints.Add(joint.GetClientComponentForResolve() as xde.client.core.Joint);

				// The unit joint component is taken from ComponentForResolve only for reducible
				// hinge and prismatic joints, so the single-value initial position below applies
				// to exactly those.
				IUnitJointComponent cjoint = null;
				if (joint as XdeHingeJoint != null && joint.CanBeReduced)
				{
					cjoint = (joint as XdeHingeJoint).ComponentForResolve;
				}
				else if (joint as XdePrismaticJoint != null && joint.CanBeReduced)
				{
					cjoint = (joint as XdePrismaticJoint).ComponentForResolve;
				}

				float scale = (joint is XdeUnitJoint) ? (joint as XdeUnitJoint).Scale : 1.0f;
				robot_body_parameter param = new robot_body_parameter();
				param.frozen = body.frozen;
				param.locked_joint = false;
				param.segment = body.segment;
				param.trimmed = body.trimmed;
				param.initialPosition = new vector_double();
                if (cjoint != null)
				{
                    param.initialPosition.data = new XSMList<double>(1);
					if (joint as XdeHingeJoint != null)
					{
						param.initialPosition.data.Add((joint as XdeHingeJoint).initialAngle * scale);
					}
					else if (joint as XdePrismaticJoint != null)
					{
						param.initialPosition.data.Add((joint as XdePrismaticJoint).initialPosition * scale);
					}
				}
				else
				{
					param.initialPosition.data = new XSMList<double>(0);
				}
				m_icc.p_robot_body_parameters.data.Add(param);
			}

			m_icc.runtime_connections = new List<xde.client.robots.Robot>();
			int num_runtime = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.runtimeConnections != null ? m_behaviour.semanticLayer.runtimeConnections.Length : 0;
			m_icc.p_runtime_connections_names.data = new XSMList<string>(num_runtime);
			for (int k = 0; k < num_runtime; k++)
			{
				XdeRobot child = m_behaviour.semanticLayer.runtimeConnections[k].childRobot;
				if (child != null)
				{
					m_icc.runtime_connections.Add(child.GetClientComponentForResolve() as xde.client.robots.Robot);
					m_icc.p_runtime_connections_names.data.Add(m_behaviour.semanticLayer.runtimeConnections[k].connectorName);
				}
			}

			int num_females = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.femaleSlots != null ? m_behaviour.semanticLayer.femaleSlots.Length : 0;
			m_icc.p_female_slots_parameters.data = new XSMList<robot_slot>(num_females);
			foreach (var slot in m_behaviour.semanticLayer.femaleSlots)
			{
				var s = slot.support;
				robot_slot robot_slot = new robot_slot();
				if (s != null)
				{
					robot_slot.name = slot.name;
					robot_slot.position = Displacementd.CastAndNormalize(slot.position);
				}
				else
				{
					Debug.LogWarning("Invalid female support " + s + " is not enabled", s);
					robot_slot.name = "";
					robot_slot.position = Displacementd.identity;
				}
				m_icc.p_female_slots_parameters.data.Add(robot_slot);
			}

			m_icc.male_slots_support = new List<xde.client.core.RigidBody>();
			int num_males = m_behaviour.semanticLayer != null && m_behaviour.semanticLayer.maleSlots != null ? m_behaviour.semanticLayer.maleSlots.Length : 0;
			m_icc.p_male_slots_parameters.data = new XSMList<robot_slot>(num_males);
			for (int k = 0; k < num_males; k++)
			{
				var s = m_behaviour.semanticLayer.maleSlots[k].support;
				robot_slot robot_slot = new robot_slot();
				if (s != null)
				{
					m_icc.male_slots_support.Add(s.GetClientComponentForResolve() as xde.client.core.RigidBody);
					robot_slot.name = m_behaviour.semanticLayer.maleSlots[k].name;
					robot_slot.position = Displacementd.CastAndNormalize(m_behaviour.semanticLayer.maleSlots[k].position);
					m_icc.p_male_slots_parameters.data.Add(robot_slot);
				}
			}


			var vel = m_behaviour.JointMaxVelocities;
			m_icc.p_max_velocities = new vector_double() { data = new XSMList<double>(vel.Length) };
			for (int k = 0; k < vel.Length; k++)
			{
				m_icc.p_max_velocities.data.Add(vel[k] / JointScales[k]);
			}

			var tor = m_behaviour.JointMaxTorques;
			m_icc.p_max_torques = new vector_double() { data = new XSMList<double>(tor.Length) };
			for (int k = 0; k < tor.Length; k++)
			{
				m_icc.p_max_torques.data.Add(tor[k] / JointScales[k]);
			}

			state.data = new XSMList<double>(JointScales.Count);
			for (int k = 0; k < JointScales.Count; k++)
			{
				state.data.Add(0);
			}
		}
	}
}
