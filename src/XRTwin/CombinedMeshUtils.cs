/*
 * Finds subtrees of an entity tree that can be merged into one mesh, and rebinds entities to game
 * objects after merging. Both seek methods walk the tree breadth first and keep subtree roots that
 * pass CanCombine. CanCombine checks entity types, the model count, the combined state,
 * web-service features and the buffer limit in IsExceedingSize. DistributeScenePart batches
 * scene-part updates per entity manager.
 */
using Interact.Ergonomics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
	public static class CombinedMeshUtils
	{
		public const int MIN_MODEL_REQUIRED = 2;

		/// <summary>
		/// Works in two passes. The first pass marks every entity that is neither NODE nor MODEL as
		/// unacceptable, together with its ancestors below the root, and collects the combinable
		/// leaves. The second pass climbs from each leaf while the parent is neither unacceptable
		/// nor the root, and a set removes duplicates. Example: root R has child A with models M1
		/// and M2, and child B with M3 and a non-model L. L marks B, so M1 and M2 give A and M3
		/// gives itself; CanCombine then drops M3 because it has only one model.
		/// </summary>
		public static List<Entity> SeekCombinable(Entity p_root, bool p_excludeRoot = true)
		{
			HashSet<Entity> unacceptables = new HashSet<Entity>();
			List<Entity> acceptables = new List<Entity>();
			Queue<Entity> toVisit = new Queue<Entity>();

			if (p_excludeRoot)
			{
				foreach (Entity child in p_root.Children)
				{
					toVisit.Enqueue(child);
				}
			}
			else
			{
				toVisit.Enqueue(p_root);
			}

			while (toVisit.Count > 0)
			{
				Entity currentEntity = toVisit.Dequeue();
				bool isLocalCombinable = IsLocalCombinable(currentEntity);
				if (!isLocalCombinable)
				{
					// Marking the ancestors stops the second pass from climbing into any subtree
					// that holds a non-combinable entity.
					unacceptables.Add(currentEntity);
					
					if (currentEntity != p_root)
					{
						Entity currentParent = currentEntity.Parent;
						while (currentParent != p_root)
						{
							unacceptables.Add(currentParent);
							currentParent = currentParent.Parent;
						}
					}
				}

				if (currentEntity.HasChildren)
				{
					foreach (Entity child in currentEntity.Children)
					{
						toVisit.Enqueue(child);
					}
				}
				else if (isLocalCombinable)
				{
					acceptables.Add(currentEntity);
				}
			}

			HashSet<Entity> combinables = new HashSet<Entity>();
			foreach (Entity acceptableEntity in acceptables)
			{
				Entity currentCandidate = acceptableEntity;
				Entity currentParent = currentCandidate.Parent;
				while (!unacceptables.Contains(currentParent) && currentParent != p_root)
				{
					currentCandidate = currentParent;
					currentParent = currentCandidate.Parent;
				}

				combinables.Add(currentCandidate);
			}


			return combinables.Where(p_entity => CanCombine((SceneEntity)p_entity)).ToList();
		}

		/// <summary>
		/// Keeps the topmost entities that pass CanCombine and descends only into those that fail.
		/// Each call rewalks the whole subtree, so deep trees are visited repeatedly.
		/// </summary>
		public static List<Entity> SeekCombinable_BruteForce(Entity p_root, bool p_excludeRoot = true)
		{
			Queue<Entity> exploreQueue = new Queue<Entity>();

			if (p_excludeRoot)
			{
				foreach (Entity childEntity in p_root.Children)
				{
					exploreQueue.Enqueue(childEntity);
				}
			}
			else
			{
				exploreQueue.Enqueue(p_root);
			}

			List<Entity> combinables = new List<Entity>();

			while (exploreQueue.Count > 0)
			{
				Entity entity = exploreQueue.Dequeue();

				if (CanCombine((SceneEntity)entity))
				{
					combinables.Add(entity);
				}
				else
				{
					foreach (Entity child in entity.Children)
					{
						exploreQueue.Enqueue(child);
					}
				}
			}

			return combinables;
		}

		/// <summary>
		/// The subtree must hold only NODE and MODEL entities and at least MIN_MODEL_REQUIRED
		/// models. It must not already be combined and must have no web-service descendant. The
		/// size check runs last and is skipped when any earlier condition fails.
		/// </summary>
		public static bool CanCombine(SceneEntity p_entity)
		{
			bool isModelGraph = true;
			int modelCount = 0;

			Queue<Entity> exploreQueue = new Queue<Entity>();
			exploreQueue.Enqueue(p_entity);

			while (exploreQueue.Count > 0)
			{
				Entity entity = exploreQueue.Dequeue();

				if (!IsLocalCombinable(entity))
				{
					isModelGraph = false;
					break;
				}

				if (entity.EntityType == EntityType.MODEL)
					++modelCount;

				foreach (Entity child in entity.Children)
				{
					exploreQueue.Enqueue(child);
				}
			}

			bool hasEnoughModels = modelCount >= MIN_MODEL_REQUIRED;

			bool isCombined = p_entity.IsCombined;

			bool hasWebserviceDescendant = HierarchyRuleFactory.HasDescendantWithFeature(p_entity, WebserviceController.WSFeatures);

			return isModelGraph &&
				hasEnoughModels &&
				!isCombined &&
				!hasWebserviceDescendant &&
				!IsExceedingSize(p_entity);
		}

		/// <summary>
		/// Sums vertices and indices over active MeshFilters and allows 12 bytes per vertex and 4
		/// per index. Longs prevent overflow: 100,000,000 vertices need 1,200,000,000 bytes, which
		/// is over a 1,073,741,824-byte limit.
		/// </summary>
		public static bool IsExceedingSize(SceneEntity p_entity)
		{
			MeshFilter[] meshFilters = p_entity.ScenePart.GetComponentsInChildren<MeshFilter>();

			long vertexCount = 0;
			long indiceCount = 0;

			foreach (MeshFilter mf in meshFilters)
			{
				vertexCount += mf.sharedMesh.vertexCount;

				for (int i = 0; i < mf.sharedMesh.subMeshCount; ++i)
				{
					indiceCount += (long)mf.sharedMesh.GetIndexCount(i);
				}
			}

			return vertexCount * 12L > SystemInfo.maxGraphicsBufferSize || indiceCount * 4L > SystemInfo.maxGraphicsBufferSize;
		}

		/// <summary>
		/// Keeps only the submeshes that have indices, up to the smaller of the submesh and
		/// material counts, and keeps the material with the same index so the two stay paired.
		/// Example: three submeshes, two materials and an empty submesh 0 leave only submesh 1 and
		/// material 1. The shared mesh changes for every renderer that uses it.
		/// </summary>
		public static bool SanitizeMesh(this MeshFilter p_meshFilter, MeshRenderer p_meshRenderer)
		{
			int nbSubMesh = p_meshFilter.sharedMesh.subMeshCount;
			int min = Mathf.Min(p_meshRenderer.sharedMaterials.Length, nbSubMesh);
			
			int nbValidSubMesh = 0;
			List<UnityEngine.Rendering.SubMeshDescriptor> subMeshes = new List<UnityEngine.Rendering.SubMeshDescriptor>();
			List<Material> materials = new List<Material>();

			for (int i = 0; i < min; ++i)
			{
				UnityEngine.Rendering.SubMeshDescriptor subMeshDescr = p_meshFilter.sharedMesh.GetSubMesh(i);
				if (subMeshDescr.indexCount > 0)
				{
					subMeshes.Add(subMeshDescr);
					++nbValidSubMesh;
					materials.Add(p_meshRenderer.sharedMaterials[i]);
				}
			}

			p_meshFilter.sharedMesh.SetSubMeshes(subMeshes, UnityEngine.Rendering.MeshUpdateFlags.DontRecalculateBounds);
			p_meshRenderer.sharedMaterials = materials.ToArray();

			return true;
		}

		/// <summary>
		/// Entities without a scene part are skipped. Dictionary.Add throws if two entities share a
		/// scene part.
		/// </summary>
		public static Dictionary<int, SceneEntity> BuildScenePartToEntity(this IEnumerable<SceneEntity> p_entities)
		{
			Dictionary<int, SceneEntity> scenePartToEntity = new Dictionary<int, SceneEntity>();

			foreach (SceneEntity entity in p_entities)
			{
				if (entity.ScenePart != null)
				{
					scenePartToEntity.Add(entity.ScenePart.GetInstanceID(), entity);
				}
			}

			return scenePartToEntity;
		}

		/// <summary>
		/// Walks the subtree depth first. A missing key in the entity-to-node map or in p_uidToGo
		/// throws KeyNotFoundException. A manager's operation begins only if it is not already in
		/// p_managers, and UpdateSceneParts runs once per manager after all entities are bound.
		/// </summary>
		public static void DistributeScenePart(this SceneEntity p_entity, Dictionary<int, GameObject> p_uidToGo, CombinedBehaviour p_behaviour, HashSet<IEntityManager> p_managers)
		{
			Stack<SceneEntity> entities = new Stack<SceneEntity>();
			Dictionary<IEntityManager, List<Entity>> managerToEntityList = new Dictionary<IEntityManager, List<Entity>>();
			entities.Push(p_entity);

			Dictionary<int, int> idSceneToEntityDico = p_behaviour.BuildMap(CombinedBehaviour.CombinedMapType.ENTITY_TO_NODE);

			while (entities.Count > 0)
			{
				SceneEntity entity = entities.Pop();

				int gameObjectId = idSceneToEntityDico[entity.Id];
				GameObject entityGo = p_uidToGo[gameObjectId];

				IEntityManager manager = entity.Manager;

				if (!p_managers.Contains(manager))
				{
					manager.BeginOperation(EntityOperation.UPDATE_GAME_OBJECT);
					p_managers.Add(manager);
				}

				if (!managerToEntityList.ContainsKey(manager))
				{
					managerToEntityList.Add(manager, new List<Entity>());
				}

				entity.BindScenePart(entityGo, false);

				if (entity.EntityType == EntityType.MODEL && entity.ScenePart && entity.ScenePart.GetComponent<Collider>() == null)
				{
					entity.ScenePart.AddComponent<MeshCollider>();
				}

				// This check does not depend on the previous one, so a model can receive both
				// collider components.
				if (entity.EntityType == EntityType.MODEL && entity.ScenePart && entity.HasRigidbodyInParents())
				{
					entity.ScenePart.AddComponent<RalmeTor.Core.XdeMeshCollider>();
				}

				managerToEntityList[manager].Add(entity);

				foreach (SceneEntity child in entity.Children)
				{
					entities.Push(child);
				}
			}

			foreach (IEntityManager manager in managerToEntityList.Keys)
			{
				manager.UpdateSceneParts(managerToEntityList[manager]);
			}
		}

		private static bool IsLocalCombinable(Entity p_entity)
		{
			return p_entity.EntityType == EntityType.NODE || p_entity.EntityType == EntityType.MODEL;
		}
	}
}
