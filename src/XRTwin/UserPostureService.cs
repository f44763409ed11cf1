using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Utils;
using RalmeTor.Ergo;

namespace XRTwin
{
	/// <summary>
	/// Service for saving and resetting the state of the human scene.
	/// </summary>
	public class UserPostureService
	{
		/// <summary>
		/// Player controller reference.
		/// </summary>
		private readonly PlayerController m_playerController;

		/// <summary>
		/// Dictionary to store user postures.
		/// </summary>
		private readonly Dictionary<int, xde.unity.math.Displacement> m_resetPoses;

		/// <summary>
		/// Preparation position.
		/// </summary>
		private xde.unity.math.Displacement m_preparationPosition;

		/// <summary>
		/// Constructor for UserPostureService.
		/// </summary>
		/// <param name="p_playerController">Player controller reference.</param>
		public UserPostureService(PlayerController p_playerController)
		{
			// Saved poses are keyed by Transform instance ID. They only match the same live
			// objects, so a recreated avatar finds nothing to restore until SavePostures runs
			// again.
			m_playerController = p_playerController;
			m_resetPoses = new Dictionary<int, xde.unity.math.Displacement>();
		}

		/// <summary>
		/// Saves the postures of all PlayerEntities.
		/// </summary>
		/// <param name="p_entities">Collection of PlayerEntities.</param>
		public void SavePostures(IEnumerable<XRTwin.Data.PlayerEntity> p_entities)
		{
			// Clear dictionaries before saving new postures.
			m_resetPoses.Clear();
			// Reset to identity so that, if no entity has a scene part, the reset places roots at
			// identity rather than at a stale pose.
			m_preparationPosition = xde.unity.math.Displacement.identity;

			// Save postures for each PlayerEntity.
			foreach (var l_entity in p_entities)
				SaveEntityPosture(l_entity);
		}

		/// <summary>
		/// Resets the postures of all PlayerEntities to their initial state.
		/// </summary>
		/// <param name="p_entities">Collection of PlayerEntities.</param>
		public void ResetPostures(IEnumerable<XRTwin.Data.PlayerEntity> p_entities)
		{
			// Reset postures for each PlayerEntity.
			foreach (var l_entity in p_entities)
				ResetEntityPosture(l_entity);
		}

		/// <summary>
		/// Saves the posture of a single PlayerEntity.
		/// </summary>
		/// <param name="p_entity">PlayerEntity.</param>
		private void SaveEntityPosture(XRTwin.Data.PlayerEntity p_entity)
		{
			// Get the associated GameObject for the PlayerEntity.
			var l_humanObject = p_entity.ScenePart;

			// If the GameObject is null, return.
			if (l_humanObject == null)
				return;

			// Overwritten for each entity, so after SavePostures this holds the root pose of the
			// last entity with a scene part. ResetPostures applies that one pose to every entity.
			m_preparationPosition = xde.unity.math.Displacement.FromTransformLocal(l_humanObject.transform);
			// Iterate through the reset node names and save postures for each.
			foreach (var l_nodeName in RESET_NODE_NAMES)
			{
				// Find the node with the specified name in the GameObject's transform hierarchy.
				var l_nodeTransform = l_humanObject.transform.Find(l_nodeName);

				// If the node is found, save its posture.
				SavePartPosture(l_nodeTransform);
			}
		}

		/// <summary>
		/// Saves the posture of a part (node) recursively.
		/// </summary>
		/// <param name="p_node">Node transform.</param>
		private void SavePartPosture(Transform p_node)
		{
			// A reset node name may be missing from this avatar's hierarchy; that subtree is then
			// skipped.
			if (p_node == null)
				return;

			// Add the node's ID and local transformation to the resetPoses dictionary.
			m_resetPoses.Add(p_node.GetInstanceID(), xde.unity.math.Displacement.FromTransformLocal(p_node));

			// Recursively save postures for all child nodes of the current part (limb).
			foreach (Transform l_child in p_node)
				SavePartPosture(l_child);
		}

		/// <summary>
		/// Resets the posture of a single PlayerEntity to its reset posture state.
		/// </summary>
		/// <param name="p_entity">PlayerEntity.</param>
		private void ResetEntityPosture(XRTwin.Data.PlayerEntity p_entity)
		{
			// Get the associated GameObject for the PlayerEntity.
			var l_humanObject = p_entity.ScenePart;

			// If the GameObject is null, return.
			if (l_humanObject == null)
				return;

			// Stop replaying movements and reset to the absolute posture before replaying.
			var l_exporter = l_humanObject.GetComponentInChildren<XdePostureCotationExporter>();
			// Applied to the root even when the avatar has no exporter; the exporter is stopped
			// only when one is found.
			m_preparationPosition.ToTransformLocal(l_humanObject.transform);
			if (l_exporter != null)
				l_exporter.StopReplaying();

			// Iterate through the reset node names and reset the posture for each.
			foreach (var l_nodeName in RESET_NODE_NAMES)
			{
				// Find the node with the specified name in the GameObject's transform hierarchy.
				var l_nodeTransform = l_humanObject.transform.Find(l_nodeName);

				// If the node is found, reset its posture.
				if (l_nodeTransform != null)
					ResetPartPosture(l_nodeTransform);
			}
		}

		/// <summary>
		/// Resets the posture of a node to its reset posture state.
		/// </summary>
		/// <param name="p_node">Node transform.</param>
		private void ResetPartPosture(Transform p_node)
		{
			// Nodes absent from the saved map, such as ones added after saving, keep their current
			// pose. Their children are still visited, so saved descendants are restored.
			int id = p_node.GetInstanceID();

			// Reset the local transformation of the node based on the resetPoses dictionary.
			if (m_resetPoses.ContainsKey(id))
				m_resetPoses[id].ToTransformLocal(p_node);

			// Recursively reset postures for all child nodes.
			foreach (Transform child in p_node)
				ResetPartPosture(child);
		}

		/// <summary>
		/// Node names to reset postures for.
		/// </summary>
		static readonly string[] RESET_NODE_NAMES = new string[] { "Devices/RightHand", "Devices/LeftHand", "Devices/HeadPos", "Devices/HumanManager/FullBody"	};

	}
}
