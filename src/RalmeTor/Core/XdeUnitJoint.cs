using System.Threading.Tasks;
using UnityEngine;

namespace RalmeTor.Core
{
  /*! The common base class of all CAD based unit joints
  */
  [AddComponentMenu("")]
  public abstract class XdeUnitJoint : XdeJoint
  {
    /*! Return the scale at which the joint motor is running
    */
    public abstract float Scale { get; }

    /*! Returns true if the joint is hold at a fixed position.
    */
    public abstract bool Welded { get; }

    // welds / unwelds this joint as soon as the simulation is active, i.e. from file
    public abstract Task WeldAsync(bool value);

    // Normalized position setter, maps to -1.0:1.0
    public abstract System.Threading.Tasks.Task SetPositionAsync(double value);

    // Normalized velocity setter, maps to -1.0:1.0
    public abstract System.Threading.Tasks.Task SetVelocityAsync(double value);

    // Normalized friction limit setter, maps to 0.0:1.0
    public abstract System.Threading.Tasks.Task SetDryFrictionLimitAsync(double value);

    //Min limit control
    public abstract Task<bool> SetUseMinAsync(bool value);
    /// <summary>
    /// The boolean result reports whether the simulation accepted the change.
    /// </summary>
    public abstract Task<bool> SetMinValueAsync(float value);
    public abstract Task<bool> SetUseMaxAsync(bool value);
    public abstract Task<bool> SetMaxValueAsync(float value);

    /// <summary>
    /// Fire-and-forget wrappers for UI events. Exceptions from the awaited tasks are not observed
    /// by the caller.
    /// </summary>
    public async void Weld(bool value) {await WeldAsync(value);}
    public async void SetPosition(double value) {await SetPositionAsync(value);}
    public async void SetVelocity(double value) {await SetVelocityAsync(value);}
    public async void SetDryFrictionLimit(double value) {await SetDryFrictionLimitAsync(value);}

    public async void SetUseMin(bool value) {await SetUseMinAsync(value);}
    public async void SetMinValue(float value) {await SetMinValueAsync(value);}
    public async void SetUseMax(bool value) {await SetUseMaxAsync(value);}
    public async void SetMaxValue(float value) {await SetMaxValueAsync(value);}
  }

}
