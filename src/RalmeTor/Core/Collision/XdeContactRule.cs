/*
 * Contact rule asset that maps pairs of contact materials to ContactInfo laws. The infos list
 * holds the stored data. matrix is a symmetric lookup indexed by position in materials, built
 * lazily by GetInfo or explicitly by UpdateMatrix, and it must be rebuilt or reset whenever
 * materials change. CopyMaterialLaws, CleanUp and CopyFrom edit the lists and then rebuild or drop
 * the matrix.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RalmeTor.Core.Collision
{
	[CreateAssetMenu(fileName="ContactRule",menuName="XDE/ContactRule",order=1)]
	public class XdeContactRule : ScriptableObject
	{
		[HideInInspector]
		public string ruleName;

		public List<XdeContactMaterial> materials = new List<XdeContactMaterial>();
		public List<ContactInfo> infos = new List<ContactInfo>();
		
		/// <summary>
		/// Private and not serialized, so it is null after loading until GetInfo or UpdateMatrix
		/// builds it.
		/// </summary>
		ContactInfo[,] matrix;

		/// <summary>
		/// Linear search by reference. Returns -1 for a null or unlisted material.
		/// </summary>
		public int GetGroupIndex(XdeContactMaterial g)
		{
			if (g==null) return -1;
			for(int i = 0; i<materials.Count;i++)
			{
				if (g==materials[i]) return i;
			}
			return -1;
		}

		public void ResetMatrix()
		{
			matrix = null;
		}
		
		/// <summary>
		/// Infos whose materials are not in materials are skipped. When two infos cover the same
		/// pair, the later one wins: with infos (A,B) then (B,A), both write [0,1] and [1,0], and
		/// the second one stays.
		/// </summary>
		public void UpdateMatrix()
		{
			matrix = new ContactInfo[materials.Count,materials.Count];

			foreach (ContactInfo info in infos)
			{
				int i = GetGroupIndex(info.materialA);
				int j = GetGroupIndex(info.materialB);
				if (i>=0 && j>=0)
				{
					matrix[i,j] = info;
					matrix[j,i] = info;
				}
			}
		}

		/// <summary>
		/// i and j are not checked and must be valid material indices while the matrix exists. When
		/// matrix is null, the info is only appended and appears at the next build.
		/// </summary>
		public void AddInfo(ContactInfo ci, int i, int j)
		{
			infos.Add(ci);
			if (matrix!=null)
			{
				matrix[i,j] = ci;
				matrix[j,i] = ci;
			}
		}

		/// <summary>
		/// Out-of-range indices return null, as does a pair that has no info.
		/// </summary>
		public ContactInfo GetInfo(int i, int j)
		{
			if (matrix==null)
				UpdateMatrix();
			
			if (i>=0 && i<materials.Count && j>=0 && j<materials.Count)
				return matrix[i,j];
			
			return null;
		}

		/// <summary>
		/// Adds a copy of every law that involves from, with to substituted. For example, laws
		/// (F,X) and (F,F) produce (T,X), (T,F) and (T,T). to must already be in materials for the
		/// rebuilt matrix to include the copies.
		/// </summary>
		public void CopyMaterialLaws(XdeContactMaterial from, XdeContactMaterial to)
		{
			List<ContactInfo> newInfos = new List<ContactInfo>();
			
			foreach (ContactInfo info in infos)
			{
				XdeContactMaterial other = null;
				if (info.materialA==from)
				{
					other = info.materialB;
				}
				if (info.materialB==from)
				{
					other = info.materialA;
				}
				if (other!=null)
				{
					ContactInfo ci = new ContactInfo(info);
					ci.materialA = to;
					ci.materialB = other;
					newInfos.Add(ci);
					
					if (info.materialA==info.materialB)
					{
						ContactInfo ci2 = new ContactInfo(info);
						ci2.materialA = to;
						ci2.materialB = to;
						newInfos.Add(ci2);
					}
				}
			}
			
			infos.AddRange(newInfos);
			UpdateMatrix();
		}


		/// <summary>
		/// Drops null infos, infos with null or unlisted materials, and duplicate pairs, keeping
		/// the first info for each unordered pair. With cleanMaterials it also removes null and
		/// repeated materials.
		/// </summary>
		public void CleanUp(bool cleanMaterials = false)
		{
			//des null d'abords
			Dictionary<XdeContactMaterial,bool> dict = new Dictionary<XdeContactMaterial, bool>();
			foreach (XdeContactMaterial mat in materials)
			{
				if (mat!=null)
				dict[mat] = true;
			}

			if (cleanMaterials)
			{
				this.materials = new List<XdeContactMaterial>(dict.Keys);
			}

			List<ContactInfo> newInfos = new List<ContactInfo>(this.infos.Count);
			Dictionary<string,ContactInfo> tInfos = new Dictionary<string, ContactInfo>();
			foreach (ContactInfo ci in this.infos)
			{
				if (ci==null) continue;
				if (ci.materialA==null || ci.materialB==null) continue;
				if (dict.ContainsKey(ci.materialA) && dict.ContainsKey(ci.materialB))
				{
					int ahash = ci.materialA.Id.GetHashCode();
					int bhash = ci.materialB.Id.GetHashCode();
					// Puts the Id with the smaller hash first, so (A,B) and (B,A) produce the same
					// key.
					string st = ahash<bhash ? ci.materialA.Id+"/"+ci.materialB.Id : ci.materialB.Id+"/"+ci.materialA.Id;
					if (!tInfos.ContainsKey(st))
					{
						tInfos.Add(st,ci);
						newInfos.Add(ci);
					}
				}
			}
			
			this.infos = newInfos;
			UpdateMatrix();
		}
		
		/// <summary>
		/// Materials are copied by reference, while ContactInfos are cloned so that edits do not
		/// touch the source rule. The matrix is dropped and rebuilt lazily.
		/// </summary>
		public void CopyFrom(XdeContactRule rule)
		{
			materials = new List<XdeContactMaterial>(rule.materials);
			infos = new List<ContactInfo>(rule.infos.Count);
			foreach (ContactInfo ci in rule.infos)
			{
				this.infos.Add(new ContactInfo(ci));
			}
			
			ResetMatrix();
		}
	}
}
