/*
 * Polls the XSM client each tick for Kinect frames and drives registered KinectTransform nodes.
 * Each node is filed under a key built from its device, body and joint ids, and every joint in a
 * frame is matched against that key. Per Kinect, it also keeps the bodies of the latest frame for
 * lookup by other code. A node must be re-registered whenever its ids change, since Unregister
 * rebuilds the key from the current fields.
 */
namespace RalmeTor.Core.Device
{
	using System.Collections.Generic;
	using xde;
	using xde.unity.math;
	using UnityEngine;
	using XdeNetwork;

	public class KinectManager : Zenject.IInitializable, Zenject.ITickable
	{
		Dictionary<int, List<KinectTransform>> m_tranforms
			= new Dictionary<int, List<KinectTransform>>();
		xde_types.kinect_frame m_kinect_frame
			= new xde_types.kinect_frame();
		public Dictionary<int, Dictionary<int, xde_types.kinect_body_data>> AllBodyData {
			get {
				return body_data;
			}
		}
		Dictionary<int, Dictionary<int, xde_types.kinect_body_data>> body_data
			= new Dictionary<int, Dictionary<int, xde_types.kinect_body_data>> ();

		/// <summary>
		/// Looks only at the first Kinect id; returns null until a Kinect is known, or when that
		/// body is absent.
		/// </summary>
		public xde_types.kinect_body_data BodyData(int bodyId)
		{
			if (kinect_ids.Count > 0) {
				return KinectBodyData(kinect_ids[0], bodyId);
			}
			return null;
		}

		public xde_types.kinect_body_data KinectBodyData(int kinectId, int bodyId)
		{
			if (body_data.ContainsKey(kinectId) && body_data[kinectId].ContainsKey(bodyId)) {
				return body_data[kinectId][bodyId];
			}
			return null;
		}

		[Zenject.Inject]
		XsmClient m_client;

		public List<int> KinectIds
		{
			get {
				return kinect_ids;
			}
		}

		List<int> kinect_ids = new List<int>();

		int bodyMax = 6;
		bool kinect_started = false;

		public List<int> BodyIds
		{
			get {
				if (kinect_ids.Count > 0) {
					return KinectBodyIds(kinect_ids[0]);
				}
				return new List<int>();
			}
		}

		Dictionary<int, List<int>> body_ids = new Dictionary<int, List<int>>();

		public List<int> KinectBodyIds(int kinectId)
		{
			if (body_ids.ContainsKey(kinectId)) {
				return body_ids[kinectId];
			}
			return new List<int>();
		}

		public void Initialize()
		{ }

		public void Register(KinectTransform kt)
		{
			// Key = m*(deviceId*6 + bodyId) + jointId, where m is 32 for Azure and 25 otherwise;
			// e.g. Azure, device 1, body 2, joint 5 gives 32*(6+2)+5 = 261. Keys stay distinct
			// only while jointId < m and bodyId < 6, and this formula must match the one in Tick.
			int bodyId = (XdeKinectSettings.GetKinectSettings().kinectAzure ? 32 : 25) * (kt.deviceId * bodyMax + kt.bodyId) + kt.jointId;
			if (m_tranforms.ContainsKey(bodyId)) {
				if (!m_tranforms[bodyId].Contains(kt)) {
					m_tranforms[bodyId].Add(kt);
				}
			}
			else {
				var list = new List<KinectTransform> ();
				list.Capacity = 1;
				list.Add(kt);
				m_tranforms.Add(bodyId, list);
			}
		}

		public void Unregister(KinectTransform kt)
		{
			int bodyId = (XdeKinectSettings.GetKinectSettings().kinectAzure ? 32 : 25) * (kt.deviceId * bodyMax + kt.bodyId) + kt.jointId;
			if (m_tranforms.ContainsKey(bodyId)) {
				m_tranforms[bodyId].Remove(kt);
				if (m_tranforms[bodyId].Count == 0) {
					m_tranforms.Remove(bodyId);
				}
			}
		}

		public void Tick()
		{
			// Nothing is refreshed while no node is registered, body data included. Ids are
			// re-read on each tick the server is OK; on other ticks after a Kinect was seen, the
			// last ids are reused.
			if (m_tranforms.Count > 0 && m_client?.client != null) {
				if (m_client.serverOK) {
					kinect_ids = m_client.client.get_kinect_ids();
					if (kinect_ids.Count > 0 && !kinect_started) {
						kinect_started = true;
					}
				}

				if (!kinect_started) {
					return;
				}

				for (int i = 0; i < kinect_ids.Count; ++i) {
					if (!body_data.ContainsKey(kinect_ids[i])) {
						body_data.Add(kinect_ids[i], new Dictionary<int, xde_types.kinect_body_data>());
					}
					if (!body_ids.ContainsKey(kinect_ids[i])) {
						body_ids.Add(kinect_ids[i], new List<int>());
					}
					// Cleared every tick, so a failed frame read leaves this Kinect with no bodies
					// rather than stale ones.
					body_data[kinect_ids[i]].Clear();
					body_ids[kinect_ids[i]].Clear();

					if (m_client.client.get_kinect_frame(ref m_kinect_frame, kinect_ids[i])) {
						int bodyMultiplier = XdeKinectSettings.GetKinectSettings().kinectAzure ? 32 : 25;

						for (int j = 0; j < m_kinect_frame.bodies.Count; ++j) {
							var body = m_kinect_frame.bodies[j];
							int bodyId = body.body_id;
							body_data[kinect_ids[i]].Add(bodyId, body);
							body_ids[kinect_ids[i]].Add(bodyId);

							for (int k = 0; k < body.joints.Count; ++k) {
								var data = body.joints[k];
								int jointId = data.joint_id;

								int kinectBodyId = bodyMultiplier * (kinect_ids[i] * bodyMax + bodyId) + jointId;
								if (m_tranforms.ContainsKey(kinectBodyId)) {
									var list = m_tranforms[kinectBodyId];

									Displacement tdis = YUpDirectToYUpIndirect.Convert(data.position);
									for (int l = 0; l < list.Count; ++l) {
										var id = list[l];

										// A joint with tracking state 0 leaves the node where it
										// was, but its trackingState is still copied.
										if (data.tracking_state != 0) {
											// Relative mode writes the local pose; absolute mode
											// composes baseFrame's world pose, or identity, with
											// the joint pose.
											if (!id.absolute) {
												tdis.ToTransformLocal(id.transform);
											}
											else {
												Displacement tfconv;
												if (id.baseFrame != null) {
													tfconv = Displacement.FromTransformWorld(id.baseFrame);
												}
												else {
													tfconv = Displacement.identity;
												}
												(tfconv * tdis).ToTransformWorld(id.transform);
											}
										}

										id.trackingState = data.tracking_state;
									}
								}
							}
						}
					}
				}
			}
		}

	}
}
