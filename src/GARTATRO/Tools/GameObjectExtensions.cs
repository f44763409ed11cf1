/*
 * Extension helpers for GameObject and Transform. They make a reflection-based copy of an object's
 * components and merge submeshes that share a material. They also measure bounds in world, mesh or
 * screen space, find children by regex, and get or add a component. The methods are independent
 * except that GetScreenBounds builds on GetWorldBounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using GARTATRO.Tools;

namespace GARTATRO.Tools
{
	public static class GameObjectExtensions
	{
		public static GameObject Clone(this GameObject p_target)
		{
			// The clone is a new root object with no children; world position and rotation are
			// copied, and the source's local scale is applied as-is.
			GameObject clone = new GameObject();
			clone.transform.position = p_target.transform.position;
			clone.transform.rotation = p_target.transform.rotation;
			clone.transform.localScale = p_target.transform.localScale;
			clone.name = p_target.name;
			foreach (var compo in p_target.GetComponents<Component>())
			{
				// The new object already has its own Transform, so only the other components are
				// added.
				if(compo.GetType() == typeof(Transform))continue;
				var newCompo = clone.AddComponent(compo.GetType());
				// Copy the values
				for (var type = compo.GetType(); type != null && type != typeof(UnityEngine.Object); type = type.BaseType)
				foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public |  System.Reflection.BindingFlags.NonPublic |  System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly))
				{
					// Constants are skipped; every other instance field, including readonly ones,
					// is assigned, and reference-type fields end up pointing at the same objects
					// as the source.
					if (field.IsLiteral && !field.IsInitOnly) continue;
					field.SetValue(newCompo, field.GetValue(compo));
				}
			}
			return clone;
		}

		public static void MergeByMaterial(this GameObject p_target)
		{
			// Groups renderers by shared mesh so each mesh is rewritten once; the mesh is edited
			// in place, so every object using it sees the change.
			var lookup = p_target.GetComponentsInChildren<MeshFilter>().ToLookup(p_filter => p_filter.sharedMesh, p_filter => p_filter.GetComponent<MeshRenderer>());

			foreach(var grouping in lookup)
			{
				var mesh = grouping.Key;

				// Null meshes and meshes with a single submesh have nothing to merge.
				if (mesh == null || mesh.subMeshCount < 2)
				{
					continue;
				}

				// The first non-null renderer's materials are taken as the layout for every
				// renderer sharing this mesh.
				MeshRenderer firstRenderer = grouping.FirstOrDefault(p_renderer => p_renderer != null);
				var materials = firstRenderer.sharedMaterials;

				var materialToTriangles = new Dictionary<Material, List<int>>();
				
				// Submesh i pairs with material i, and only the shorter of the two counts is read.
				var subMeshCount = Mathf.Min(mesh.subMeshCount, materials.Length);
				
				for (int i = 0; i < subMeshCount; i++)
				{
					var material = materials[i];
					var triangles = mesh.GetTriangles(i);
					
					// Example: materials [A, B, A] put the triangles of submeshes 0 and 2 under A
					// and submesh 1 under B, giving two submeshes.
					if (materialToTriangles.ContainsKey(material))
					{
						materialToTriangles[material].AddRange(triangles);
					}
					else
					{
						materialToTriangles.Add(material, new List<int>(triangles));
					}
				}

				int newSubMeshCount = 0;

				var newMaterials = new Material[materialToTriangles.Count];

				foreach (var kp in materialToTriangles)
				{
					// Submesh index and material index advance together, so newMaterials[i] always
					// matches submesh i; the new count never exceeds the old one, so each index is
					// valid.
					mesh.SetTriangles(kp.Value, newSubMeshCount);
					newMaterials[newSubMeshCount] = kp.Key;
					newSubMeshCount++;
				}

				// Shrinking the count after rewriting drops the leftover trailing submeshes.
				mesh.subMeshCount = newSubMeshCount;

				foreach (var meshRenderer in grouping)
				{
					if (meshRenderer == null)
					{
						continue;
					}

					meshRenderer.sharedMaterials = newMaterials;
				}
				
			}
		}
		
		public static Bounds GetWorldBounds(this GameObject obj)
		{
			// Passing false excludes inactive children; only MeshRenderers contribute.
			MeshRenderer[] renderers = obj.GetComponentsInChildren<MeshRenderer>(false);

			if (renderers.Length > 0)
			{
				// Starting from the first renderer's bounds avoids pulling the origin in; with no
				// renderers a zero-size box at the origin is returned.
				Bounds bounds = renderers[0].bounds;
				for (int i = 1; i < renderers.Length; i++)
				{
					bounds.Encapsulate(renderers[i].bounds);
				}
				return bounds;
			}
			else
			{
				return new Bounds();
			}
		}

		public static Bounds GetLocalBounds(this GameObject obj)
		{
			// Bounds here are each mesh's own space, merged without applying child transforms, so
			// child offsets and scales are not reflected.
			MeshFilter[] filters = obj.GetComponentsInChildren<MeshFilter>();
	
			if(filters.Length > 0)
			{
				Bounds bounds = filters[0].sharedMesh.bounds;

				for (int i = 1; i < filters.Length; i ++)
				{
					bounds.Encapsulate(filters[i].sharedMesh.bounds);
				}

				return bounds;
			}
			else
			{
				return new Bounds();
			}
		}

		public static Rect GetScreenBounds(this GameObject obj, Camera cam, out float dist)
		{
			Bounds bounds = obj.GetWorldBounds();

			Vector3[] bPoints = new Vector3[]{
				// Get bottom face coordinates
				cam.WorldToScreenPoint(bounds.center - bounds.extents.x() - bounds.extents.y() - bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center + bounds.extents.x() - bounds.extents.y() - bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center - bounds.extents.x() - bounds.extents.y() + bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center + bounds.extents.x() - bounds.extents.y() + bounds.extents.z()),
				// Get top face coordinates
				cam.WorldToScreenPoint(bounds.center - bounds.extents.x() + bounds.extents.y() - bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center + bounds.extents.x() + bounds.extents.y() - bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center - bounds.extents.x() + bounds.extents.y() + bounds.extents.z()),
				cam.WorldToScreenPoint(bounds.center + bounds.extents.x() + bounds.extents.y() + bounds.extents.z())
			};

			// The rect starts at the first projected corner with zero size, and each remaining
			// corner is folded in. dist is the mean screen-space z, i.e. the average distance of
			// the eight corners from the camera.
			Rect rect = new Rect(bPoints[0], Vector2.zero);
			dist = bPoints.Sum(p => p.z) / 8f;

			for (int i = 1; i < bPoints.Length; i ++)
			{
				rect = rect.Encapsulate(bPoints[i]);
			}
			return rect;
		}

		/// <summary>
		/// Only direct children are checked, in child order; IsMatch is unanchored, so pattern
		/// "Arm" also matches "LeftArm", and the break adds a child once even if several patterns
		/// match.
		/// </summary>
		public static Transform[] FindAll(this Transform self, params string[] parts)
		{
			var orderedChilds = new List<Transform>();
			for (int i = 0; i < self.childCount; i++)
			{
				var child = self.GetChild(i);

				foreach (var part in parts)
				{
					if(System.Text.RegularExpressions.Regex.IsMatch(child.name, part))
					{
						orderedChilds.Add(child);
						break;
					}
				}
			}
			return orderedChilds.ToArray();
		}

		public static Transform[] FindAllEnumerate(this Transform self, string baseName)
		{
			var orderedChilds = new List<Transform>();
			// baseName is inserted unescaped. On each side it must meet either the string edge or
			// a run containing digits. For "Wheel", both "Wheel" and "Wheel_01" match, while
			// "Wheels" and "FrontWheel" do not.
			var matcher = new System.Text.RegularExpressions.Regex("([^0-9]*[0-9]+[^0-9]*|^)"+baseName+"([^0-9]*[0-9]+[^0-9]*|$)");
			for (int i = 0; i < self.childCount; i++)
			{
				var match = matcher.Match(self.GetChild(i).name);
				if (match.Success)
				{
					orderedChilds.Add(self.GetChild(i));
				}

			}
			return orderedChilds.ToArray();
		}

		public static T AddUniqueComponent<T>(this GameObject self) where T : Component
		{
			// Reuses an existing component of type T so repeated calls never stack duplicates.
			T comp = self.GetComponent<T>();
			if (comp == null) comp = self.AddComponent<T>();
			return comp;
		}
	}
}
