/*
 * A Unity component for a two-axis (U and V) cardan joint that forwards position and velocity
 * reads and writes to an injected UCCardanJoint. Registration runs when injection calls Register.
 * State loading deserializes a generic joint state from bytes, converts it from radians to
 * degrees, and stores it as the initial and reference angles. The editor resolve path builds a
 * separate UCCardanJoint instance that is held apart from the injected one.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
[AddComponentMenu("XDE/Joints/Xde Cardan Joint")]
public class XdeCardanJoint : XdeJoint, IXdeStateLoader, IXdeEditorBehaviour
{
    [Inject]
    private UCCardanJoint m_component;
    public UCCardanJoint Component
    { get { return m_component; } }

    [Tooltip("Joint axis is specified in this transform's space")]
    public Transform configurationTransform = null;

    [HideInInspector]
    public bool useMinU = false;
    [HideInInspector]
    public bool useMaxU = false;
    [HideInInspector]
    public bool useMinV = false;
    [HideInInspector]
    public bool useMaxV = false;

    public Vector2 referenceAngles = Vector2.zero;

    public Vector2 initialAngles = Vector2.zero;
    
    [Tooltip("[degree/s]")]
    public Vector2 initialVelocity = Vector2.zero;

    [HideInInspector]
    public double minValueU = -90;
    [HideInInspector]
    public double maxValueU = 90;
    [HideInInspector]
    public double minValueV = -90;
    [HideInInspector]
    public double maxValueV = 90;

    public bool useDamping = false;

    public Vector2 damping = Vector2.zero;
    
    [Inject]
    private void Register()
    {
        // Only a joint enabled in the hierarchy registers with both the component and the base
        // joint. A disabled one stays unregistered.
        if ( EnabledInHierarchy(this) )
        {
            m_component.RegisterBehaviour(this);
            base.Register(m_component);
        } 
    }

    // Reset to default values.
    void Reset ()
    {
        base.Reset();
        // By default the joint axis is expressed in this object's own transform.
        configurationTransform = gameObject.transform;
    }

    public async Task<Vector2> GetPositionsAsync()
    {
        Vector2 retv;
        // If there is no component or no client component, the method returns (0,0) at once and
        // awaits nothing.
        if ( m_component != null && m_component.ClientComponent != null)
            retv = await m_component.GetPosition();
        else
            retv = new Vector2(0,0);
        return retv;
    }

    public async Task SetPositionAsync(Vector2 value)
    {
        // Without an injected component the call does nothing and completes.
        if(m_component==null) return;
        await m_component.SetPosition(value);
    }

    public async Task SetVelocityAsync(Vector2 value)
    {
        if ( m_component == null ) return;
        await m_component.SetVelocity(value);
    }

    #region IXdeEditorBehaviour
    private UCCardanJoint m_component_for_resolve;    
    public UCCardanJoint ComponentForResolve { get { return m_component_for_resolve; } }

    /// <summary>
    /// This throws a NullReferenceException unless GetComponentForResolve has run first, because
    /// the resolve component stays null until then.
    /// </summary>
    public override xde.client.IClientComponent GetClientComponentForResolve()
    {
        return m_component_for_resolve.ClientComponent;
    }

    public IUnityEditorComponent GetComponentForResolve()
    {
        // Each call creates and registers a new instance, which replaces the one from any earlier
        // call.
        m_component_for_resolve = new UCCardanJoint();
        m_component_for_resolve.RegisterBehaviour(this);

        return m_component_for_resolve;
    }
    #endregion

    #region IXdeStateLoader
    public bool ApplyState(object o, bool apply_velocity)
    {        
        // The match must be exact, so a subclass is rejected. A null argument throws from GetType.
        if ( o.GetType() == typeof(xde_types.core.generic_joint_state) )
        {
            xde_types.core.generic_joint_state sstate = (xde_types.core.generic_joint_state)o;
            Vector2 p = new Vector2((float)sstate.r_position.x, (float)sstate.r_position.y);
            // Incoming angles are in radians, so an x of π/2 becomes 90 degrees. The reference
            // angles are set to the same values so that the reference matches the loaded pose.
            initialAngles = Mathf.Rad2Deg * p;
            referenceAngles = initialAngles;

            if ( apply_velocity )
            {
                Vector2 v = new Vector2((float)sstate.r_velocity.x, (float)sstate.r_velocity.y);            
                initialVelocity = Mathf.Rad2Deg * v;
            }
            else 
            {
                // Resetting to zero keeps a stale velocity from an earlier load from surviving.
                initialVelocity = Vector2.zero;
            }

            return true;
        }

        return false;
    }
    
    public int ApplySerializedState(byte[]src, int offset, bool apply_velocity)
    {
        xde_types.core.generic_joint_state sstate = xde_types.core.xde_generic_joint_state.default_value();
        // The caller receives the deserialize result unchanged. ApplyState's bool is ignored, and
        // it is true here because the exact type always matches.
        int retv = xde_types.core.xde_generic_joint_state.deserialize(src, ref sstate, offset);

        ApplyState(sstate, apply_velocity);

        return retv;
    }
    #endregion 
}
}
