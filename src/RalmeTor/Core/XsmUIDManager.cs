/*
 * Gives XsmUniqueBehaviour objects unique int ids and keeps two static maps, object to id and id
 * to object, in step. RegisterID only queues a behaviour in the suspects list. UpdateNewItems,
 * reached through Update, then processes queued items that belong to an open scene or sub-scene.
 * It first raises the counter past every id those items already carry, then checks each item: the
 * item keeps its id when the id is free, already its own, or left by a destroyed object, and
 * otherwise gets a new one. Items treated as prefabs leave the queue without ids, while destroyed
 * items and items outside open scenes stay queued.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

using UnityEngine;

namespace RalmeTor.Core
{
    public static class XsmUIDManager
    {
		private static bool trace = false;

		/// <summary>
		/// Next candidate for GenerateUID; it starts at 1. CheckBehaviour treats an id of 0 as
		/// unassigned.
		/// </summary>
		private static int uidNext = 1;
		private static Dictionary<XsmUniqueBehaviour, int> m_ObjToID = new Dictionary<XsmUniqueBehaviour, int>();
		private static Dictionary<int, XsmUniqueBehaviour> m_IDtoObj = new Dictionary<int, XsmUniqueBehaviour>();
		private static List<XsmUniqueBehaviour> suspects = new List<XsmUniqueBehaviour>();
		/// <summary>
		/// Collects the behaviours given a new id during one UpdateNewItems pass. It is created
		/// there, so AttributeID relies on that pass having run first.
		/// </summary>
		private static List<XsmUniqueBehaviour> modified;


		/// <summary>
		/// Loops until the result is non-zero, because 0 marks an unassigned id.
		/// </summary>
		public static int GenerateUIDRandom()
		{
			System.Random rd = new System.Random();
			int res;
			do
			{
				res = rd.Next();
			} while (res == 0);
			return res;
		}

		public static int GenerateUID()
		{
			return uidNext++;
		}

		/// <summary>
		/// Skips ids already in the map. For example, with uidNext 5 and ids 5 and 6 taken, it
		/// returns 7 and leaves uidNext at 8.
		/// </summary>
		public static int GetSafeUID()
        {
			int res;
			do
			{
				res = GenerateUID();

			}
			while (m_IDtoObj.ContainsKey(res));
			return res;
		}

        public static bool NewItems
        {
			get
			{
				for (int i = 0; i < suspects.Count; i++)
				{
					// Destroyed Unity objects compare equal to null, so queued entries for deleted
					// behaviours do not count.
					if (suspects[i] != null)
                    {
						return true;
                    }
				}
				return false;
			}
        }
        public static XsmUniqueBehaviour GetBehaviourFromId(int id)
        {
			XsmUniqueBehaviour beh;
			if (m_IDtoObj.TryGetValue(id, out beh))
			{
				// An entry whose object was destroyed is reported as null, the same as a missing
				// id.
				if (beh!=null)
                {
					return beh;
                }
				else
                {
					return null;
                }
			}
			else
				return null;
		}

		public static void Clear()
        {
			m_ObjToID.Clear();
			m_IDtoObj.Clear();
			ResetIDNext();
		}

		static void ResetIDNext()
		{
			uidNext = -2;	
		}


		/// <summary>
		/// Gives a fresh id and registers it in both maps. An id already in the map is never handed
		/// out, so the Add succeeds. The behaviour is queued in modified so the caller can report
		/// the change.
		/// </summary>
		static void AttributeID(XsmUniqueBehaviour aID)
		{
			int outID = aID.Id;
			
			aID.Id = GetSafeUID();
			m_IDtoObj.Add(aID.Id, aID);
			if (m_ObjToID.ContainsKey(aID)) m_ObjToID.Remove(aID);
			m_ObjToID.Add(aID, aID.Id);
			modified.Add(aID);
			if (trace) Debug.Log(String.Format("attributed id {0} instead of {1} to {2}:{3}", aID.Id, outID, aID.name, aID.GetType().Name), aID.gameObject);

		}

		public static void UpdateNewItems(out List<XsmUniqueBehaviour> modifiedElmts, out List<XsmUniqueBehaviour> modifiedPrefabs)
		{
			modified = new List<XsmUniqueBehaviour>();
			modifiedElmts = new List<XsmUniqueBehaviour>();
			modifiedPrefabs = new List<XsmUniqueBehaviour>();
			// The early return leaves both output lists empty.
			if (!NewItems) return;
			List<Scene> open_scenes = new List<Scene>();
			for (int ii = 0; ii < SceneManager.sceneCount; ii++)
			{
				open_scenes.Add(SceneManager.GetSceneAt(ii));
			}
			List<bool> filter = new List<bool>();
			List<bool> filter2 = new List<bool>();
			List<bool> isPrefab = new List<bool>();
			for (int i = 0; i < suspects.Count; i++)
			{
				if (suspects[i] == null) 
						{ 
							filter.Add(false); 
							filter2.Add(false);
							isPrefab.Add(false);
						} // item was deleted
				else
				{
					// Counted as a prefab, and dropped later without an id, when its scene has a
					// name but no path.
					bool is_prefab = suspects[i].gameObject.scene.path == null || suspects[i].gameObject.scene.path == "";
					is_prefab &= !(suspects[i].gameObject.scene.name == null || suspects[i].gameObject.scene.name == "");
					filter2.Add(is_prefab);
					if (is_prefab) { filter.Add(false); isPrefab.Add(false); } // this is a prefab
					else
					{
						bool prf = suspects[i].gameObject.scene.isSubScene;
						isPrefab.Add(prf);
						// isPrefab records isSubScene here, and those results go to
						// modifiedPrefabs.
						filter.Add(prf || open_scenes.Contains(suspects[i].gameObject.scene)); // it belongs to an open scene
					}
				}
			}

				// first bump uids
				for (int i = 0; i < suspects.Count; i++)
				{
					if (filter[i])
					{
						// Bumping first keeps fresh ids above every id in this batch. With
						// suspects carrying 3 and 10, uidNext becomes 11, so a conflicting 3 gets
						// 11 rather than clashing with the 10 not yet registered.
						XsmUIDManager.BumpId(suspects[i].Id);
					}
				}

				// then adjust items
				for (int i = 0; i < suspects.Count; i++)
				{
					if (filter[i])
					{
						// Cleared for each suspect so that its own new ids go to either the prefab
						// list or the element list.
						modified.Clear();
						XsmUIDManager.CheckBehaviour(suspects[i]);
						if (isPrefab[i])
						{
							modifiedPrefabs.AddRange(modified);
						}
						else
						{
							modifiedElmts.AddRange(modified);
						}
					}
				}

			// final cleaning
			for (int i = suspects.Count-1; i>=0; i--)
            {
				// Walking backwards keeps RemoveAt from shifting entries not yet visited.
				// Processed items and prefabs are removed.
				if (filter[i]) suspects.RemoveAt(i);
				else if (filter2[i])
                {
					suspects[i].Id = suspects[i].Id;
					suspects.RemoveAt(i);
                }
            }

        }

		private static void BumpId(int nVal)
		{
			// Only ever raises the counter: with uidNext 5, a value of 9 gives 10, while 3 leaves
			// it at 5.
			if (nVal >= uidNext) uidNext = nVal + 1; 
		}

		/// <summary>
		/// An id of 0 gets a fresh id first. An object already in the maps takes its stored id over
		/// its own field. Otherwise the object's id is kept when it is free, already its own, or
		/// held by a destroyed object; when another live object holds it, the object gets a new id.
		/// </summary>
		private static void CheckBehaviour(XsmUniqueBehaviour aID)
		{
			if (aID.Id == 0) AttributeID(aID);

			int objectId;
			if (m_ObjToID.TryGetValue(aID, out objectId)) // si objet stocké, qu'on prenne son ID pour s'assurer de sa validité
			{
				aID.Id = objectId;
				if (!m_IDtoObj.ContainsKey(objectId)) m_IDtoObj.Add(objectId, aID);
			}
			else //sinon 
			{
				XsmUniqueBehaviour maybe_duplicate;
				if (!m_IDtoObj.TryGetValue(aID.Id, out maybe_duplicate)) //regarde si l'id contenu dans l'objet est déjà utilisé
				{
					m_IDtoObj.Add(aID.Id, aID);//sinon on l'ajoute
					m_ObjToID.Add(aID, aID.Id);
					BumpId(aID.Id);
				}
				else if (maybe_duplicate == aID) // c'est nous qui devons avoir l'id
				{
					m_ObjToID.Add(aID, aID.Id);
					BumpId(aID.Id);
				}
				else if (maybe_duplicate == null) // une référence était détruite
				{
					m_IDtoObj[aID.Id]=aID;
					m_ObjToID.Add(aID, aID.Id);
					BumpId(aID.Id);
				}
				else// l'id est déjà pris par un autre objet, il nous faut un nouvel id
				{
					AttributeID(aID);
				}



			}
		}

		static public void RegisterID(XsmUniqueBehaviour aID)
		{
			suspects.Add(aID);
		}

		static public void UnregisterID(XsmUniqueBehaviour aID)
		{
			m_IDtoObj.Remove(aID.Id);
			m_ObjToID.Remove(aID);
			
			// Once no ids remain registered, the counter is reset.
			if (m_IDtoObj.Count == 0) ResetIDNext();

		}

        public static void Update()
        {
			if (NewItems)
			{
				List<XsmUniqueBehaviour> modifiedElmts, modifiedPrefabs;
				// The output lists are discarded here, so callers that need them call
				// UpdateNewItems directly.
				UpdateNewItems(out modifiedElmts, out modifiedPrefabs);
			}
        }
    }
}
