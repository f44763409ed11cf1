/*
 * Holds the scene's contact rules and override ContactInfos, registers with the injected
 * UCContactRuleSet, and forwards law changes to it. CreateNewRule replaces a slot with a fresh
 * rule holding one default material in contact with itself, using Coulomb friction and a compliant
 * normal law. Reset uses it to start with a single rule. PrepareInteractionData merges the
 * materials of all rules by Id into UniqueMaterials and sets InvalidMaterials when two different
 * objects share an Id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using UnityEngine.SceneManagement;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision
{
	[AddComponentMenu("XDE/Collision/Xde Contact Rule Set")]
	public class XdeContactRuleSet : XdeBehaviour
	{
		public List<XdeContactRule> rules = new List<XdeContactRule>();
		
		public List<ContactInfo> overrideRules = new List<ContactInfo>();

		[Inject]
		private UCContactRuleSet m_ruleset;
		
		[Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_ruleset.RegisterBehaviour(this);
			}
		}

		void Reset()
		{
			// The slot must exist first, because CreateNewRule only replaces an existing index.
			rules.Clear();
			rules.Add(null);
			
			CreateNewRule(0,false);
		}
		
		public UCContactRuleSet Component{
			get{
				return m_ruleset;
			}
		}
		
		public override IUnityComponent UnityComponent{
			get{
				return m_ruleset;
			}
		}
		
		/// <summary>
		/// Both this flag and materialList are set by PrepareInteractionData. They stay false and
		/// null until it runs.
		/// </summary>
		private bool invalidMat = false;
		public bool InvalidMaterials{
			get{ return invalidMat; }
		}

		private List<XdeContactMaterial> materialList;
		public List<XdeContactMaterial> UniqueMaterials{
			get{
				return materialList;
			}
		}

		/// <summary>
		/// Returns null for an index out of range. With loadDefaultMaterial, the material comes
		/// from Resources and may be null, which leaves the rule with no materials and no infos.
		/// Otherwise a new in-memory material is created.
		/// </summary>
		public XdeContactRule CreateNewRule(int index, bool loadDefaultMaterial=false)
		{
			if (index<0 || index>= rules.Count)
				return null;
			
			XdeContactRule cr = ScriptableObject.CreateInstance<XdeContactRule>();
			cr.name = SceneManager.GetActiveScene().name+"_Contacts";
			this.rules[index] = cr;
			
			XdeContactMaterial mat = null;
			
			if (loadDefaultMaterial)
			{
				mat = Resources.Load("Collision/Materials/DefaultMaterial") as XdeContactMaterial;
			}else
			{
				mat = ScriptableObject.CreateInstance<XdeContactMaterial>();
				mat.name = "DefaultMaterial";
			}
        
			if (mat!=null)
			{
				cr.materials.Add(mat);
				ContactInfo info = new ContactInfo();
				info.materialA = mat;
				info.materialB = mat;
				info.frictionLaw = xde_types.core.contact_friction_law.FCoulomb;
				info.normalLaw = xde_types.core.contact_normal_law.NCompliant;
        
				// The default self-contact uses friction factor 0.2 and a zero radius.
				info.frictionFactor = 0.2f;
				info.radius = 0.0f;
				cr.infos = new List<ContactInfo>();
				cr.infos.Add(info);
			}
        
			return cr;
		}

		public void PrepareInteractionData()
		{
			invalidMat = false;
			// create list of contact materials
			materialList = new List<XdeContactMaterial>();
			Dictionary<string,XdeContactMaterial> dmaterials = new Dictionary<string, XdeContactMaterial>();
			foreach (XdeContactRule rule in this.rules)
			{
				if (rule==null) continue;
				foreach(XdeContactMaterial mat in rule.materials)
				{
					if (mat==null)
					{
						Debug.LogWarning("null contact material in rules");
						continue;
					}
					string id = mat.Id;
					// The first object seen for an Id is kept. A later, different object with the
					// same Id is skipped and sets invalidMat. The same object repeated is skipped
					// silently.
					if (dmaterials.ContainsKey(id))
					{
						if (mat!=dmaterials[id])
						{
							invalidMat = true;
							continue;
						}
					}else
					{
						dmaterials[id] = mat;
						materialList.Add(mat);
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the contact law for the specified ContactInfo
		/// </summary>
		/// <param name="info">Information.</param>
		public async void SetLaw(ContactInfo info)
		{
			await SetLawAsync(info);
		}
		
		/// <summary>
		/// Sets the contact law for the specified ContactInfo
		/// </summary>
		/// <param name="info">Information.</param>
		public async Task SetLawAsync(ContactInfo info)
		{
			// Without a component, the call does nothing and completes at once.
			if (m_ruleset!=null)
			{
				await m_ruleset.SetLaw(info);
			}
		}
		
	}
}
