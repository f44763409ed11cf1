/*
 * Holds the gains and pose transforms for a Cartesian PD coupling and mirrors them to an injected
 * UCCartesianPDCoupling. Most setters store the value on this behaviour and then forward it to the
 * component when one exists. The async void wrappers give fire-and-forget versions of the Task
 * methods. Update writes the component every frame. The permission check relies on an
 * IXdePermissionFilter found on the same GameObject in Awake. Saved state carries only the
 * enable-on-start flag.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
[AddComponentMenu("XDE/Bodies/Xde Cartesian PD Coupling")]
public class XdeCartesianPDcoupling : 
XdeBehaviour, 
IXdeStateLoader, 
IXdePermissionUser
{
    [Inject]
    private UCCartesianPDCoupling m_component; 
    public UCCartesianPDCoupling Component
    { get { return m_component; } }
    
    /// <summary>
    /// These defaults apply until SetGainsAsync replaces all four. Its parameter order is kt, kr,
    /// bt, br, which differs from the declaration order here.
    /// </summary>
    public double kr = 50;
    public double kt = 300;
    public double br = 10;
    public double bt = 100;
    
    public XdeRigidBody targetRigidBody;
    
    [HideInInspector]
    public bool enableOnStart = true;
    
    public Transform H_ic_0_t0;    /// desired pose of i-frame with respect to c-frame
    public Transform H_jc_0_t0;    /// desired pose of j-frame with respect to c-frame
    public Transform H_ref;    /// desired relative pose of j-frame with respect to i-frame
    [HideInInspector]
    public double maxLinearVelocity;
    [HideInInspector]
    public double maxAngularVelocity;
    [HideInInspector]
    public bool saturationEnabled;
    [HideInInspector]
    public double linearSaturationThreshold;
    [HideInInspector]
    public double angularSaturationThreshold;
    
    [HideInInspector]
    [Obsolete]
    public string clientId = "";

    [Inject]
    private void Register()
    {
        if ( EnabledInHierarchy(this) )
            m_component.RegisterBehaviour(this);
        // The enabled flag is seeded from enableOnStart even when registration was skipped.
        couplingEnabled = enableOnStart;
    }

    private IXdePermissionFilter permissionFilter;
    private bool couplingEnabled;

    public override IUnityComponent UnityComponent
    { get { return m_component; } }

    void Awake() 
    {
        // The filter is looked up once here. A filter added later is seen only after
        // UpdatePermission is called again.
        UpdatePermission();
    }

    // Reset to default values.
    void Reset ()
    {        
        if ( targetRigidBody == null )
            this.targetRigidBody = this.GetComponent<XdeRigidBody>();
    }

    #region IXdePermissionUser implementation
    public bool CheckPermission()
    {
        bool retv = true;
        // With no filter present, permission is granted.
        if ( permissionFilter != null )
            retv = permissionFilter.HasPermission();

        return retv;
    }

    public void UpdatePermission()
    {
        permissionFilter = GetComponent<IXdePermissionFilter>();
    }
    #endregion

    void Update()
    {
        // The component is written every frame while it exists, so the latest H_ref and gains are
        // pushed continuously.
        if(m_component!=null)        
            m_component.Write();
    }

    public bool CouplingEnabled
    {
        get
        {
            return couplingEnabled;
        }
    }

    /// <summary>
    /// Callers cannot await an async void method or catch its exceptions, so use
    /// EnableCouplingAsync when ordering matters.
    /// </summary>
    public async void EnableCoupling(bool value)
    {
        await EnableCouplingAsync(value);
    }

    public async Task EnableCouplingAsync(bool value)
    {
      if ( m_component != null )
      {
        // The flag changes only when a component exists. Without one, the call has no effect at
        // all.
        couplingEnabled = value;
        if ( value )
          await m_component.EnableCoupling();
        else 
          await m_component.DisableCoupling();    
      }
    }

    public async Task SetTargetAsync(XdeRigidBody target)
    {        
        // The || short-circuits: with no component the target is stored directly. Otherwise it is
        // stored only when SetTarget returns true.
        if ( m_component == null || (await m_component.SetTarget(target) ) )
            targetRigidBody = target;
    }

    public async void SetGains(double kt, double kr, double bt, double br)
    {
        await SetGainsAsync(kt, kr, bt, br);
    }
    public async Task SetGainsAsync(double kt, double kr, double bt, double br)
    {
        // The fields are updated before the null check, so the values persist even without a
        // component.
        this.kt = kt;
        this.kr = kr;
        this.bt = bt;
        this.br = br;

        if ( m_component != null )
        {
            await m_component.SetGains(kt,kr,bt,br);
        }
    }

    public async Task SetH_refAsync(Transform value)
    {
        H_ref = value;
        if ( m_component != null )
        {
            await m_component.SetH_ref(value);
        }
    }

    public async void SetH_ic_i(Transform t)
    {
        await SetH_ic_iAsync(t);
    }
    public async Task SetH_ic_iAsync(Transform t)
    {
        // Unlike H_ref, these transforms are not stored on this behaviour, only forwarded.
        if ( m_component != null )
        {
            await m_component.SetH_ic_i(t);
        }
    }

    public async void SetH_jc_j(Transform t)
    {
        await SetH_jc_jAsync(t);
    }
    public async Task SetH_jc_jAsync(Transform t)
    {
        if ( m_component != null )
        {
            await m_component.SetH_jc_j(t);
        }
    }


    public void WriteDesiredValue(Transform value) 
    {
      // Writing here pushes the value immediately instead of waiting for the next Update.
      H_ref = value;
      if ( m_component != null )
      {
        m_component.Write();
      }
    }

    public bool ApplyState(object o, bool apply_velocity)
    {        
        // Only a bool is accepted. It sets enableOnStart but leaves the current couplingEnabled
        // unchanged.
        if ( o.GetType() == typeof(bool) )
        {
            enableOnStart = (bool)o;
            return true;
        }

        return false;
    }

    public int ApplySerializedState(byte[]src, int offset, bool apply_velocity)
    {
        bool sstate = false;
        // The apply_velocity flag has no effect for this state type.
        int retv = xde_types.xde_bool.deserialize(src, ref sstate, offset);

        ApplyState(sstate, apply_velocity);

        return retv;
    }
}
}
