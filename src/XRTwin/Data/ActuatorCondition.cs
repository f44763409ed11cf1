/*
 * A model condition that holds for a rigid-body entity whose part type is among the allowed flags
 * and that has no ACTUATOR feature yet.
 */
using System;
using UnityEngine;
namespace XRTwin.Data
{
    [Serializable]
    public class ActuatorCondition : IModelCondition
	{
		[Flags]
		public enum ActuatorRule
		{
			/// <summary>
			/// Every value is a separate bit, so rules combine with |. NONE is 1, not 0.
			/// </summary>
			NONE		= 1,
			MOBILE		= 2,
			FIXED		= 4,
			HINGE		= 8,
			PRISMATIC	= 16,
			MIMIC		= 32,
			BALL		= 64,
			HELICAL		= 128,
			WELDABLE	= 256,
		}

		[SerializeField]
		private ActuatorRule m_actuatorRule;

		public Scope Scope => Scope.SELF;

		public ActuatorCondition(ActuatorRule p_actuatorRule)
        {
			m_actuatorRule = p_actuatorRule;
        }
  
        public bool Evaluate(Entity p_entity)
		{
			if (p_entity is not RigidBodyEntity)
				return false;
			var rb = (RigidBodyEntity)p_entity;
			// The part type is converted by name, so the name must match an ActuatorRule member or
			// Enum.Parse throws. For example, a rule of HINGE|MIMIC accepts a HINGE part.
			var partType = (ActuatorRule)System.Enum.Parse(typeof(ActuatorRule), rb.RigidBodyHandler.PartType.ToString());
			return m_actuatorRule.HasFlag(partType) && !p_entity.HasFeature(Feature.ACTUATOR);
		}
	}
}
