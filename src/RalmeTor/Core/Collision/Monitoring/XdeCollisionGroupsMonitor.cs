/*
 * Scene-side front end for a collision monitor. It holds the monitoring settings (enable flag,
 * type, filter, tolerance, body and group pairs) and forwards changes to the injected
 * UCNeoCollisionMonitor. Zenject injects that component and then calls Register, which hands this
 * behaviour over only when it is enabled in the hierarchy. Each setter comes as an awaitable
 * ...Async method plus an async void wrapper for callers that cannot await. Contact results are
 * read through ContactPoints, and CallEvents passes them and the interference list to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using Zenject;

namespace RalmeTor.Core.Collision.Monitoring
{
	[AddComponentMenu("XDE/Collision/Xde Collision Groups Monitor")]
	public class XdeCollisionGroupsMonitor : XdeBehaviour
	{

		/// <summary>
		/// Filled by Zenject. Every forwarding method checks it for null before using it.
		/// </summary>
		[Inject]
		private UCNeoCollisionMonitor m_component;
	
		public bool enableMonitoring = true;
		public xde_types.core.monitoring_type type;
		public xde_types.core.monitoring_filter filter;
		[Tooltip("Contact points with gaps above that tolerance will not be published (but they will still be considered by the server)")]
		public float tolerance = 0.05f;
		
		public XdeBody[] bodies;
		public BodyPair[] bodyPairs;
		
		public XdeCollisionGroup[] groups;
		public GroupPair[] groupPairs;

		private XdeCollisionRuleSet ruleSet;
		
		/// <summary>
		/// Zenject calls [Inject] methods after field injection, so m_component is already set
		/// here.
		/// </summary>
		[Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}
		
		public UCNeoCollisionMonitor Component{
			get{
				return m_component;
			}
		}			

		public override IUnityComponent UnityComponent{
			get{
				return m_component;
			}
		}

		void Reset()
		{
			//lookup ruleset
			ruleSet = FindObjectOfType<XdeCollisionRuleSet>();
		}
		
		[Serializable]
		public struct BodyPair
		{
			public XdeBody bodyA;
			public XdeBody bodyB;
		};

		[Serializable]
		public struct GroupPair
		{
			public XdeCollisionGroup groupA;
			public XdeCollisionGroup groupB;
		};
		
		/// <summary>
		/// Null when there is no component. Otherwise it is whatever the component currently holds.
		/// </summary>
		public xde_types.core.group_contact_events ContactPoints{
			get{
				if (m_component==null)
				{
					return null;
				}
				return m_component.ContactPoints;
			}
		}
		
		public delegate void ContactHandler(xde_types.core.group_contact_events points);	

		public event ContactHandler OnReadContacts;
		
		/// <summary>
		/// One pair of interfering bodies with the mesh colliders involved. The meshes list starts
		/// empty.
		/// </summary>
		public class InterferenceInfo
		{
			public XdeBody body1;
			public XdeBody body2;
			public List<XdeMeshCollider> meshes;
			
			public InterferenceInfo()
			{
				meshes = new List<XdeMeshCollider>();
			}
		};

		/// <summary>
		/// This class never adds to the list itself; it only hands it to OnNewInterference
		/// subscribers.
		/// </summary>
		private XSMList<InterferenceInfo> m_interinfos = new XSMList<InterferenceInfo>();
		
		public XSMList<InterferenceInfo> Interferences{
			get{
				return m_interinfos;
			}
		}
		
		public delegate void InterferenceHandler(XSMList<InterferenceInfo> interferences);
		
		public event InterferenceHandler OnNewInterference;
		
		/// <summary>
		/// Contacts are raised first, then interferences. Each event fires only when it has
		/// subscribers. The interference event gets the stored list, not anything derived from
		/// points.
		/// </summary>
		public void CallEvents(xde_types.core.group_contact_events points)
		{
			if (OnReadContacts!=null)
			{
				OnReadContacts(points);
			}
			
			if (OnNewInterference!=null)
			{
				OnNewInterference(m_interinfos);
			}
		}

		/// <summary>
		/// Fire-and-forget wrapper: it returns before the update finishes, and exceptions from the
		/// task are not passed back to the caller.
		/// </summary>
		public async void UpdateMonitorings()
		{
			await UpdateMonitoringsAsync();
		}

		public async void SetFilter(xde_types.core.monitoring_filter mfilter)
		{
			await SetFilterAsync(mfilter);
		}

		public async void SetTolerance(float value)
		{
			await SetToleranceAsync(value);
		}

		public async void SetType(xde_types.core.monitoring_type mtype)
		{
			await SetTypeAsync(mtype);
		}

		public async void EnableMonitoring(bool value)
		{
			await EnableMonitoringAsync(value);
		}

		public async void EnableBodyMonitoring(XdeBody body, bool value)
		{
			await EnableBodyMonitoringAsync(body, value);
		}

		public async void EnableBodyXBodyMonitoring(XdeBody body, XdeBody body2, bool value)
		{
			await EnableBodyXBodyMonitoringAsync(body, body2, value);
		}

		public async void EnableGroupMonitoring(XdeCollisionGroup group, bool value)
		{
			await EnableGroupMonitoringAsync(group, value);
		}

		public async void EnableGroupXGroupMonitoring(XdeCollisionGroup group, XdeCollisionGroup group2, bool value)
		{
			await EnableGroupXGroupMonitoringAsync(group, group2, value);
		}

		public async Task UpdateMonitoringsAsync()
		{
			if (m_component!=null)
			{
				await m_component.UpdateMonitorings();
			}
		}

		/// <summary>
		/// The field changes only when a component exists. Without one, the inspector value stays
		/// as it was.
		/// </summary>
		public async Task SetFilterAsync(xde_types.core.monitoring_filter mfilter)
		{
			if (m_component!=null)
			{
				this.filter = mfilter;
				await m_component.SetFilter(this.filter);
			}
		}

		/// <summary>
		/// Unlike the filter and type setters, this stores the tolerance even when there is no
		/// component to forward it to.
		/// </summary>
		public async Task SetToleranceAsync(float value)
		{
			this.tolerance = value;
			if (m_component!=null)
			{
				await m_component.SetTolerance(value);
			}

		}

		public async Task SetTypeAsync(xde_types.core.monitoring_type mtype)
		{
			if (m_component!=null)
			{
				this.type = mtype;
				await m_component.SetType(this.type);
			}
		}

		public async Task EnableMonitoringAsync(bool value)
		{
			if (m_component!=null)
			{
				enableMonitoring = value;
				await m_component.EnableMonitoring(value);
			}
		}

		/// <summary>
		/// This also overwrites the component-wide enableMonitoring field with value before the
		/// per-body request is forwarded. The pair and group variants below do the same.
		/// </summary>
		public async Task EnableBodyMonitoringAsync(XdeBody body, bool value)
		{
			if (m_component!=null)
			{
				this.enableMonitoring = value;
				await m_component.EnableBodyMonitoring(body, value);
			}
		}

		public async Task EnableBodyXBodyMonitoringAsync(XdeBody body, XdeBody body2, bool value)
		{
			if (m_component!=null)
			{
				this.enableMonitoring = value;
				await m_component.EnableBodyXBodyMonitoring(body, body2, value);
			}
		}

		public async Task EnableGroupMonitoringAsync(XdeCollisionGroup group, bool value)
		{
			if (m_component!=null)
			{
				enableMonitoring = value;
				await m_component.EnableGroupMonitoring(group, value);
			}
		}

		public async Task EnableGroupXGroupMonitoringAsync(XdeCollisionGroup group, XdeCollisionGroup group2, bool value)
		{
			if (m_component!=null)
			{
				this.enableMonitoring = value;
				await m_component.EnableGroupXGroupMonitoring(group, group2, value);
			}
		}
	}
}
