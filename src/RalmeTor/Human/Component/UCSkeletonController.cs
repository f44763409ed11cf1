/*
 * Keeps a Unity skeleton-controller behaviour and a remote skeleton controller in step on bone
 * targets, which each have a pose, a mode and a weight. After the simulation starts,
 * GetTargetsAsync copies the controller's targets into the scene and only then sets init, so that
 * Write may run. From then on, each Write sends the poses of the enabled scene targets to the
 * controller. Poses are relative to an optional base frame: they are sent as inverse(base) * world
 * and read back as base * local. Commands that change the controller's target set raise
 * isOperating, which pauses Write, and then read the targets back.
 */
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Human.Component
{
	public class UCSkeletonController : Core.Component.UnityComponent<xde.client.human.SkeletonController, XdeSkeletonController>
	{
		/// <summary>
		/// Reused by every Write call. It holds one slot per enabled target and is sized from
		/// enabledTargetsCount.
		/// </summary>
		private xde_types.vector_pair_int_Displacementd sendTargets = new xde_types.vector_pair_int_Displacementd();
		private xde_types.vector_pair_int_int sendModes = new xde_types.vector_pair_int_int();
		private xde_types.vector_pair_int_double sendWeights = new xde_types.vector_pair_int_double();
		/// <summary>
		/// Number of targets the controller reported in the last GetTargetsAsync call. Write sizes
		/// sendTargets from this count, not from the scene's enabled flags.
		/// </summary>
		private int enabledTargetsCount = 0;
		private xde_types.vector_pair_int_Displacementd readTargets;
		private xde_types.vector_pair_int_int readModes;
		private xde_types.vector_pair_int_double readWeights;
		private bool init = false;
		/// <summary>
		/// True while a command that changes targets is pending. Write returns early so that it
		/// does not push stale scene poses over the controller's new state.
		/// </summary>
		private bool isOperating = false;

		public void RegisterEvents()
		{
			if (m_manager != null) {
				m_manager.SimulationStarted += OnSimulationStarted;
			}
		}

		public void UnregisterEvents()
		{
			if (m_manager != null) {
				m_manager.SimulationStarted -= OnSimulationStarted;
			}
		}

		/// <summary>
		/// Sets init only after the targets are read, so the first Write sends poses the scene
		/// already took from the controller.
		/// </summary>
		public async Task OnSimulationStarted()
		{
			await GetTargetsAsync();
			init = true;
		}

		public override void Create()
		{
			RegisterEvents();
			base.Create();
		}

		public override void Configure()
		{
			m_icc.humanoid = m_behaviour.humanoid.Humanoid;
		}

		public override void Destroy()
		{
			init = false;
			UnregisterEvents();
			base.Destroy();
		}

		public override void Write()
		{
			if (!init) return;
			if (!m_behaviour.CheckPermission()) return;
			if (isOperating) return;

			if (sendTargets.data == null) sendTargets.data = new XSMList<xde_types.pair_int_Displacementd>();

			// The list is rebuilt only when the count changes. The loop below overwrites every
			// slot on each call.
			if (sendTargets.data.Count != enabledTargetsCount) {
				sendTargets.data.Clear();
				for (int i = 0; i < enabledTargetsCount; ++i) {
					sendTargets.data.Add(new xde_types.pair_int_Displacementd());
				}
			}

			xde.unity.math.Displacementd H_xde_ref = xde.unity.math.Displacementd.identity;
			if (m_behaviour.baseFrame != null) {
				H_xde_ref = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
			}
			int disabledTargetsCount = 0;
			// Disabled targets are skipped and the rest are packed in order. For example, enabled
			// flags [true, false, true] fill slot 0 with bone 0 and slot 1 with bone 2.
			for (int i = 0; i < m_behaviour.targets.Length; ++i) {
				if (m_behaviour.targets[i].enabled == false) {
					disabledTargetsCount++;
					continue;
				}
				sendTargets.data[i - disabledTargetsCount].first = i;
				// Without a base frame, H_xde_ref is the identity, so the world pose is sent
				// unchanged.
				sendTargets.data[i - disabledTargetsCount].second = H_xde_ref.inverse * xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.targets[i].position);
			}
			if (m_icc != null) {
				m_icc.write_targets(sendTargets, false);
				if (m_behaviour.baseFrame != null) {
					m_icc.write_base_frame(H_xde_ref, false);
				}
			}
		}

		/// <summary>
		/// Reads poses, modes and weights in three separate calls and pairs them by list position
		/// i, not by bone id. The three lists must therefore be in the same order and at least as
		/// long as readTargets.
		/// </summary>
		public async Task GetTargetsAsync()
		{
			if (m_icc == null) return;
			readTargets = await m_icc.call_getAllTargetPosAsync();
			readModes = await m_icc.call_getTargetModesAsync();
			readWeights = await m_icc.call_getTargetWeightsAsync();
			xde.unity.math.Displacementd H_base_ref = xde.unity.math.Displacementd.identity;
			if (m_behaviour.baseFrame != null) {
				H_base_ref = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
			}
			// Every scene target is cleared first, so only the targets the controller returns end
			// up enabled.
			m_behaviour.ClearTargets();
			enabledTargetsCount = 0;
			for (int i = 0; i < readTargets.data.Count; ++i) {
				int boneId = readTargets.data[i].first;
				XdeSkeletonController.TargetParameters targetParams = m_behaviour.targets[boneId];
				xde.unity.math.Displacementd targetPos = H_base_ref * readTargets.data[i].second;

				// A target with a weldable joint is moved through that joint. Any other target has
				// its transform set directly.
				XdeWeldableJoint weldableJoint = targetParams.position.GetComponent<XdeWeldableJoint>();
				if (weldableJoint != null) {
				await weldableJoint.SetPositionAsync(targetPos);
				} else {
					targetPos.ToTransformWorld(targetParams.position);
				}

				targetParams.mode = (xde_types.human.controller_mode)readModes.data[i].second;
				targetParams.weight = readWeights.data[i].second;
				targetParams.enabled = true;
				enabledTargetsCount++;
			}
		}

		/// <summary>
		/// Refreshes only this bone's pose. Its mode, weight and enabled flag are left as they are.
		/// </summary>
		public async Task GetTargetPosAsync(int boneId)
		{
			if (m_icc == null) return;
			xde.unity.math.Displacementd targetPos = await m_icc.call_getTargetPosAsync(boneId);
			xde.unity.math.Displacementd H_base_ref = xde.unity.math.Displacementd.identity;
			if (m_behaviour.baseFrame != null) {
				H_base_ref = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
			}
			xde.unity.math.Displacementd H_xde = H_base_ref * targetPos;
			XdeWeldableJoint weldableJoint = m_behaviour.targets[boneId].position.GetComponent<XdeWeldableJoint>();
			if (weldableJoint != null) {
				await weldableJoint.SetPositionAsync(H_xde);
			} else {
				H_xde.ToTransformWorld(m_behaviour.targets[boneId].position);
			}
		}

		/// <summary>
		/// Returns false when there is no client component. Targets are re-read only when the load
		/// succeeds, and the finally block clears isOperating even if a call throws.
		/// </summary>
		public async Task<bool> LoadTargetsAsync(string fileName, double scaleRatio)
		{
			if (m_icc == null) return false;
			isOperating = true;
			try {
				bool success = await m_icc.call_loadTargetsAsync(fileName, scaleRatio);
				if (success) await GetTargetsAsync();
				return success;
			} finally {
				isOperating = false;
			}
		}

		public async Task SaveTargetsAsync(string fileName, double scaleRatio)
		{
			if (m_icc != null) await m_icc.call_saveTargetsAsync(fileName, scaleRatio);
		}

		/// <summary>
		/// The scene value is changed even when there is no client component to send it to.
		/// </summary>
		public async Task SetTargetModeAsync(int boneId, xde_types.human.controller_mode mode)
		{
			m_behaviour.targets[boneId].mode = mode;
			if (m_icc != null) await m_icc.call_setTargetModeAsync(boneId, (int)mode);
		}

		public async Task SetTargetWeightAsync(int boneId, double weight)
		{
			m_behaviour.targets[boneId].weight = weight;
			if (m_icc != null) await m_icc.call_setTargetWeightAsync(boneId, weight);
		}

		/// <summary>
		/// Sends one (bone index, mode) pair for each target enabled in the scene. The reused list
		/// is cleared first, so no stale entries remain.
		/// </summary>
		public async Task SetTargetModesAsync()
		{
			if (m_icc == null) return;
			if (sendModes.data == null) sendModes.data = new XSMList<xde_types.pair_int_int>();
			sendModes.data.Clear();
			for (int i = 0; i < m_behaviour.targets.Length; ++i) {
				if (m_behaviour.targets[i].enabled == true) {
					xde_types.pair_int_int targetMode = new xde_types.pair_int_int();
					targetMode.first = i;
					targetMode.second = (int)m_behaviour.targets[i].mode;
					sendModes.data.Add(targetMode);
				}
			}
			await m_icc.call_setTargetModesAsync(sendModes);
		}

		public async Task SetTargetWeightsAsync()
		{
			if (m_icc == null) return;
			if (sendWeights.data == null) sendWeights.data = new XSMList<xde_types.pair_int_double>();
			sendWeights.data.Clear();
			for (int i = 0; i < m_behaviour.targets.Length; ++i) {
				if (m_behaviour.targets[i].enabled == true) {
					xde_types.pair_int_double targetWeight = new xde_types.pair_int_double();
					targetWeight.first = i;
					targetWeight.second = m_behaviour.targets[i].weight;
					sendWeights.data.Add(targetWeight);
				}
			}
			await m_icc.call_setTargetWeightsAsync(sendWeights);
		}

		/// <summary>
		/// Adds the target at its current scene pose, expressed in the base frame, then sets its
		/// weight, then re-reads all targets so the scene matches the controller.
		/// </summary>
		public async Task EnableTargetAsync(int boneId)
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				xde.unity.math.Displacementd H_xde_ref = xde.unity.math.Displacementd.identity;
				if (m_behaviour.baseFrame != null) {
					H_xde_ref = xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.baseFrame);
				}
				await m_icc.call_addTargetAsync(boneId, H_xde_ref.inverse * xde.unity.math.Displacementd.FromTransformWorld(m_behaviour.targets[boneId].position), (int)m_behaviour.targets[boneId].mode);
				await m_icc.call_setTargetWeightAsync(boneId, m_behaviour.targets[boneId].weight);
				await GetTargetsAsync();
			} finally {
				isOperating = false;
			}
		}

		/// <summary>
		/// The controller places the target at the skeleton's current pose. Re-reading the targets
		/// brings that pose into the scene.
		/// </summary>
		public async Task EnableTargetAtSkeletonPosAsync(int boneId)
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				await m_icc.call_addTargetAtSkeletonPosAsync(boneId, (int)m_behaviour.targets[boneId].mode);
				await m_icc.call_setTargetWeightAsync(boneId, m_behaviour.targets[boneId].weight);
				await GetTargetsAsync();
			} finally {
				isOperating = false;
			}
		}

		public async Task DisableTargetAsync(int boneId)
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				await m_icc.call_removeTargetAsync(boneId);
				await GetTargetsAsync();
			} finally {
				isOperating = false;
			}
		}

		/// <summary>
		/// Single-bone form: only this bone's pose is read back.
		/// </summary>
		public async Task SetTargetPosAtSkeletonPosAsync(int boneId)
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				await m_icc.call_setTargetPosAtSkeletonPosAsync(boneId);
				await GetTargetPosAsync(boneId);
			} finally {
				isOperating = false;
			}
		}

		public async Task SetTargetPosAtSkeletonPosAsync()
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				await m_icc.call_setAllTargetPosAtSkeletonPosAsync();
				await GetTargetsAsync();
			} finally {
				isOperating = false;
			}
		}

		public async Task SetSkeletonPosAsTargetsAsync()
		{
			if (m_icc == null) return;
			isOperating = true;
			try {
				await m_icc.call_setSkeletonPosAsTargetsAsync();
				await GetTargetsAsync();
			} finally {
				isOperating = false;
			}
		}
	}
}
