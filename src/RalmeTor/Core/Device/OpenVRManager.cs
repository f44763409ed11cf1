/*
 * Polls the XSM client each tick for the OpenVR frames of every known user and fans the data out
 * to registered components: poses to OpenVRTransform, velocity twists to OpenVRVelocity, and
 * per-button states to OpenVRButtonMatcher. Each component is filed under an integer key built
 * from its user and device, and Tick rebuilds the same keys from each frame. Polling begins only
 * after something registers and the server reports at least one OpenVR id; those ids are then
 * kept.
 */
using UnityEngine;
using Zenject;
using xde.unity.math;
using System.Collections.Generic;
using System;
using XdeNetwork;

namespace RalmeTor.Core.Device
{

	public class OpenVRManager : ITickable
	{

		[Inject]
		XsmClient m_client;

		Dictionary<int, List<OpenVRTransform>> m_tranforms
			= new Dictionary<int, List<OpenVRTransform>>();
		Dictionary<int, List<OpenVRButtonMatcher>> m_buttons
			= new Dictionary<int, List<OpenVRButtonMatcher>>();
		Dictionary<int, xde_types.vector_int> m_oldButtons
			= new Dictionary<int, xde_types.vector_int>();
		Dictionary<int, List<OpenVRVelocity>> m_velocities
			= new Dictionary<int, List<OpenVRVelocity>>();
		xde_types.openvr_frame m_openvr_frame
			= xde_types.xde_openvr_frame.default_value();

		List<int> openvr_ids = new List<int>();
		bool openvr_started = false;

		/// <summary>
		/// Each user owns a block of 2*64 = 128 keys: hmd at 0, right at 1, left at 2, tracker
		/// index from 3, tracker role from 64.
		/// </summary>
		int maxSensorsPerUser = 64;

		public void Register(OpenVRTransform ot)
		{
			// E.g. user 1 gives base 128; a tracker_id of 3 maps to 134, and a tracker_role with
			// value 2 maps to 194. trackerId must stay below 61, and the role below 64, to stay
			// inside the user's block and off other keys.
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case xde_types.openvr_device.hmd:
					break;
				case xde_types.openvr_device.right_controller:
					id += 1;
					break;
				case xde_types.openvr_device.left_controller:
					id += 2;
					break;
				case xde_types.openvr_device.tracker_id:
					id += 3 + ot.trackerId;
					break;
				case xde_types.openvr_device.tracker_role:
					id += maxSensorsPerUser + (int)ot.trackerRole;
					break;
			}

			if (m_tranforms.ContainsKey(id)) {
				if (!m_tranforms[id].Contains(ot)) {
					m_tranforms[id].Add(ot);
				}
			}
			else {
				var list = new List<OpenVRTransform>();
				list.Capacity = 1;
				list.Add(ot);
				m_tranforms.Add(id, list);
			}
		}

		/// <summary>
		/// Must compute the same key as Register from the current fields; a component whose fields
		/// changed after registering is looked up under the wrong key and stays in its list.
		/// </summary>
		public void Unregister(OpenVRTransform ot)
		{
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case xde_types.openvr_device.hmd:
					break;
				case xde_types.openvr_device.right_controller:
					id += 1;
					break;
				case xde_types.openvr_device.left_controller:
					id += 2;
					break;
				case xde_types.openvr_device.tracker_id:
					id += 3 + ot.trackerId;
					break;
				case xde_types.openvr_device.tracker_role:
					id += maxSensorsPerUser + (int)ot.trackerRole;
					break;
			}

			if (m_tranforms.ContainsKey(id)) {
				m_tranforms[id].Remove(ot);
				if (m_tranforms[id].Count == 0) {
					m_tranforms.Remove(id);
				}
			}
		}

		public void Register(OpenVRButtonMatcher ot)
		{
			// Button keys live in their own dictionary: right hand at base+0, left at base+1,
			// matching the ids Tick uses for each hand's buttons.
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case OpenVRButtonMatcher.OpenVRType.RIGHT_HAND:
					break;
				case OpenVRButtonMatcher.OpenVRType.LEFT_HAND:
					id += 1;
					break;
			}

			if (m_buttons.ContainsKey(id))
			{
				if (!m_buttons[id].Contains(ot))
				{
					m_buttons[id].Add(ot);
				}
			}
			else
			{
				var list = new List<OpenVRButtonMatcher>();
				list.Capacity = 1;
				list.Add(ot);
				m_buttons.Add(id, list);
				// An old-state entry is created with each new key and never removed, so Tick can
				// index m_oldButtons for any key in m_buttons.
				m_oldButtons.Add(id, new xde_types.vector_int());
			}
		}

		public void Unregister(OpenVRButtonMatcher ot)
		{
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case OpenVRButtonMatcher.OpenVRType.RIGHT_HAND:
					break;
				case OpenVRButtonMatcher.OpenVRType.LEFT_HAND:
					id += 1;
					break;
			}

			if (m_buttons.ContainsKey(id))
			{
				// Unlike the other Unregister methods, this one keeps the emptied list, so its key
				// keeps Tick polling and is reused on re-registration.
				m_buttons[id].Remove(ot);
			}
		}

		public void Register(OpenVRVelocity ot)
		{
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case xde_types.openvr_device.hmd:
					break;
				case xde_types.openvr_device.right_controller:
					id += 1;
					break;
				case xde_types.openvr_device.left_controller:
					id += 2;
					break;
				case xde_types.openvr_device.tracker_id:
					id += 3 + ot.trackerId;
					break;
				case xde_types.openvr_device.tracker_role:
					id += maxSensorsPerUser + (int)ot.trackerRole;
					break;
			}

			if (m_velocities.ContainsKey(id))
			{
				if (!m_velocities[id].Contains(ot))
				{
					m_velocities[id].Add(ot);
				}
			}
			else
			{
				var list = new List<OpenVRVelocity>();
				list.Capacity = 1;
				list.Add(ot);
				m_velocities.Add(id, list);
			}
		}

		public void Unregister(OpenVRVelocity ot)
		{
			int id = ot.userId * 2 * maxSensorsPerUser;
			switch (ot.type)
			{
				case xde_types.openvr_device.hmd:
					break;
				case xde_types.openvr_device.right_controller:
					id += 1;
					break;
				case xde_types.openvr_device.left_controller:
					id += 2;
					break;
				case xde_types.openvr_device.tracker_id:
					id += 3 + ot.trackerId;
					break;
				case xde_types.openvr_device.tracker_role:
					id += maxSensorsPerUser + (int)ot.trackerRole;
					break;
			}

			if (m_velocities.ContainsKey(id))
			{
				m_velocities[id].Remove(ot);
				if (m_velocities[id].Count == 0)
				{
					m_velocities.Remove(id);
				}
			}
		}

		public void Tick()
		{
			// Polling starts once any transform, button or velocity is registered.
			if (m_tranforms.Count == 0 && m_buttons.Count == 0 && m_velocities.Count == 0) {
				return;
			}

			// Ids are fetched only until the first non-empty answer; after that, users added later
			// on the server are not polled.
			if (!openvr_started) {
				if (m_client.serverOK) {
					openvr_ids = m_client.client.get_openvr_ids();
					if (openvr_ids.Count > 0) {
						openvr_started = true;
					}
				}

				if (!openvr_started) {
					return;
				}
			}

			for (int i = 0; i < openvr_ids.Count; ++i) {
				// m_openvr_frame is reused and filled by reference for each user; a failed read
				// skips that user for this tick.
				if (m_client.client.get_openvr_frame(ref m_openvr_frame, openvr_ids[i])) {
					int generalId = openvr_ids[i] * 2 * maxSensorsPerUser;
					
					UpdateOpenVRTransform(generalId, m_openvr_frame.hmd);
					UpdateOpenVRVelocity(generalId, m_openvr_frame.hmd);
					UpdateOpenVRTransform(generalId + 1, m_openvr_frame.right_hand);
					UpdateOpenVRVelocity(generalId + 1, m_openvr_frame.right_hand);
					UpdateOpenVRTransform(generalId + 2, m_openvr_frame.left_hand);
					UpdateOpenVRVelocity(generalId + 2, m_openvr_frame.left_hand);

					// Each tracker is published twice, under its index j and under its role, so
					// components can bind either way.
					for (int j = 0; j < m_openvr_frame.trackers.Count; ++j) {

						int id1 = generalId + 3 + j;
						UpdateOpenVRTransform(id1, m_openvr_frame.trackers[j]);
						UpdateOpenVRVelocity(id1, m_openvr_frame.trackers[j]);

						int id2 = generalId + maxSensorsPerUser + m_openvr_frame.trackers[j].role;
						UpdateOpenVRTransform(id2, m_openvr_frame.trackers[j]);
						UpdateOpenVRVelocity(id2, m_openvr_frame.trackers[j]);
					}

					//BUTTONS INT RIGHT
					var rightHandId = generalId;
					if (m_buttons.ContainsKey(rightHandId))
					{
						var list = m_buttons[rightHandId];
						var currentButtons = m_openvr_frame.right_hand_buttons;

						// Old state starts out unallocated and is created on the first frame in
						// which this hand is seen.
						if (m_oldButtons[rightHandId].data == null)
						{
							m_oldButtons[rightHandId].data = new XSMList<int>(3);
						}

						List <OpenVRButtonMatcher.OpenVRButtonState> newEventButtons = new List<OpenVRButtonMatcher.OpenVRButtonState>();
						for (int k = 0; k < currentButtons.data.Count; ++k)
						{
							// Per button k: now 0 after 0 gives Released; 1 after 0 gives Down; 1
							// after 1 gives Pressed; anything else, such as 0 after 1, gives Up.
							// The current value is then saved for the next tick.
							if (currentButtons.data[k] == 0 && m_oldButtons[rightHandId].data[k] == 0)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Released);
							}
							else if (currentButtons.data[k] == 1 && m_oldButtons[rightHandId].data[k] == 0)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Down);
							}
							else if (currentButtons.data[k] == 1 && m_oldButtons[rightHandId].data[k] == 1)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Pressed);
							}
							else
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Up);
							}

							m_oldButtons[rightHandId].data[k] = currentButtons.data[k];
						}

						// Every matcher of this hand gets the same fresh list, which is replaced
						// each tick rather than edited.
						for (int j = 0; j < list.Count; ++j)
						{
							list[j].buttons = newEventButtons;
						}
					}
					//BUTTONS INT LEFT
					var leftHandId = generalId + 1;
					// Same transitions as the right hand, applied to left_hand_buttons under the
					// base+1 key.
					if (m_buttons.ContainsKey(leftHandId))
					{
						var list = m_buttons[leftHandId];
						var currentButtons = m_openvr_frame.left_hand_buttons;

						if (m_oldButtons[leftHandId].data == null)
						{
							m_oldButtons[leftHandId].data = new XSMList<int>(3);
						}

						List<OpenVRButtonMatcher.OpenVRButtonState> newEventButtons = new List<OpenVRButtonMatcher.OpenVRButtonState>();
						for (int k = 0; k < currentButtons.data.Count; ++k)
						{
							if (currentButtons.data[k] == 0 && m_oldButtons[leftHandId].data[k] == 0)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Released);
							}
							else if (currentButtons.data[k] == 1 && m_oldButtons[leftHandId].data[k] == 0)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Down);
							}
							else if (currentButtons.data[k] == 1 && m_oldButtons[leftHandId].data[k] == 1)
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Pressed);
							}
							else
							{
								newEventButtons.Add(OpenVRButtonMatcher.OpenVRButtonState.Up);
							}

							m_oldButtons[leftHandId].data[k] = currentButtons.data[k];
						}

						for (int j = 0; j < list.Count; ++j)
						{
							list[j].buttons = newEventButtons;
						}
					}
				}
			}
		}

		private void UpdateOpenVRTransform(int id, xde_types.openvr_sensor sensor)
		{
			// A disconnected sensor or an invalid pose leaves the nodes where they were.
			if (m_tranforms.ContainsKey(id) && sensor.is_connected && sensor.pose_is_valid) {

				var list = m_tranforms[id];

				Displacement tdis = YUpDirectToYUpIndirect.Convert(sensor.position);
				for (int k = 0; k < list.Count; ++k) {
					var ot = list[k];

					// The pose is always written in world space: baseFrame's world pose composed
					// with the sensor pose, or the sensor pose alone when there is no baseFrame.
					Displacement tfconv;
					if (ot.baseFrame != null) {
						tfconv = Displacement.FromTransformWorld(ot.baseFrame);
					}
					else {
						tfconv = Displacement.identity;
					}
					(tfconv * tdis).ToTransformWorld(ot.transform);
				}
			}
		}

		private void UpdateOpenVRVelocity(int id, xde_types.openvr_sensor sensor)
		{
			// Same guard as for poses; otherwise each component keeps its last velocity.
			if (m_velocities.ContainsKey(id) && sensor.is_connected && sensor.pose_is_valid) {

				var list = m_velocities[id];
				Twist ttwi = YUpDirectToYUpIndirect.Convert(sensor.velocity);
				for (int k = 0; k < list.Count; ++k) {
					list[k].velocity = ttwi;
				}
			}
		}
	}
}
