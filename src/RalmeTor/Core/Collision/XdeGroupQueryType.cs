/*
 * Lets a collision group's intersection query type be chosen in the inspector and sent to the
 * injected UCGroupQueryType component. Register hands this behaviour to the component when it is
 * enabled in the hierarchy. UpdateQueryTypeAsync sends queryType through the component's client
 * and returns the client's result.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision
{
	[AddComponentMenu("XDE/Bodies/Xde Group Query Type")]
	public class XdeGroupQueryType : XdeBehaviour
	{
		[Tooltip("This enum defines different flags used to configure intersection query.\n"+
		         "Default value is INTERSECT_BOOL_MESH_QUERY.\n"+
		         "INTERSECT_BOOL_QUERY : Boolean query between composites.\n"+
		         "INTERSECT_BOOL_MESH_QUERY : Boolean query between triMeshes associated with composites.\n"+
		         "INTERSECT_EXACT_QUERY : All intersections between primitives are computed.\n"+
		         "INTERSECT_BOOL_OFFSET_QUERY : Boolean query between composites with dilated primitives.\n"+
		         "INTERSECT_BOOL_MESH_OFFSET_QUERY : Boolean query between triMeshes associated with composites with dilated primitives.\n"+
		         "INTERSECT_EXACT_OFFSET_QUERY : All intersections between dilated primitives are computed.\n"+
		         "INTERSECT_NO_QUERY : Empty type." )]
		public xde_types.core.intersect_query_type queryType = xde_types.core.intersect_query_type.INTERSECT_BOOL_MESH_QUERY;
		
		[Inject]
		private UCGroupQueryType m_component;
		
		public XdeCollisionGroup group;
		
		public override IUnityComponent UnityComponent{
			get{
				return m_component;
			}
		}
		
		[Inject]
		void Register()
		{
			if (XdeBehaviour.EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}
		
		/// <summary>
		/// True only when both the injected component and its client exist.
		/// </summary>
		private bool HasComponent{
			get{
				return m_component!=null && m_component.ClientComponent!=null;
			}
		}

		/// <summary>
		/// Fire-and-forget wrapper that discards the bool result.
		/// </summary>
		public async void UpdateQueryType()
		{
			await UpdateQueryTypeAsync();
		}

		public async Task<bool> UpdateQueryTypeAsync()
		{
			// The && short-circuits, so with no client the call is never made and false is
			// returned at once. Otherwise the result of call_setQueryTypeAsync is returned.
			return HasComponent && await m_component.ClientComponent.call_setQueryTypeAsync(queryType);
		}
	}
}
