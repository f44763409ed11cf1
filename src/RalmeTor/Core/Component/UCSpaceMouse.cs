/*
 * Adapts a space mouse behaviour to a SpaceMouse client component that acts as a velocity device.
 * Configure copies speeds and mode switches, and the Set and Enable calls change them later, doing
 * nothing while no component exists. Read polls the button state, records the device index and
 * hands the buttons to UpdateButtons, which turns changes into pressed and released events. The
 * previous-button buffer persists across reads until Destroy resets it.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using xde.client.core;
using xde.client;

using ICC_vector_bool=xde_types.vector_bool;
using ICC_spacemouse_state=xde_types.core.spacemouse_state;

namespace RalmeTor.Core.Component
{
  public class UCSpaceMouse
    : UnityComponent<SpaceMouse, XdeSpaceMouse>
    , IVelocityDeviceComponent
  {

    /// <summary>
    /// -1 until a Read reports an index, and again after Destroy.
    /// </summary>
    private int spacemouseIndex = -1;
    private string spacemouseType;

    private ICC_spacemouse_state buttons = new ICC_spacemouse_state();
    private ICC_vector_bool previousButtons = new ICC_vector_bool();

    public long GetDeviceId()
    {
      return m_icc.getId();
    }

    public VelocityProvider GetDeviceComponent()
    {
      return m_icc;
    }

    public override void Configure()
    {
      m_icc.p_linear_speed=m_behaviour.linearSpeed;
      m_icc.p_angular_speed=m_behaviour.angularSpeed;
      m_icc.p_rotation_on=m_behaviour.rotationOn;
      m_icc.p_translation_on=m_behaviour.translationOn;
      m_icc.p_dominating_mode_on=m_behaviour.dominatingModeOn;
    }

    public override void Destroy()
    {
      this.spacemouseIndex=-1;
      this.spacemouseType=null;
      this.buttons=new ICC_spacemouse_state();
      this.previousButtons=new ICC_vector_bool();
      base.Destroy();
    }

    public int GetIndex()
    {
      return this.spacemouseIndex;
    }

    /// <summary>
    /// Fetched once and cached; a null or empty result leaves it to be fetched on a later call.
    /// </summary>
    public async Task RefreshSpacemouseType()
    {
      if (string.IsNullOrEmpty(this.spacemouseType)==true && this.m_icc!=null)
        this.spacemouseType=await this.m_icc.call_get_typeAsync();
    }

    public string GetSpacemouseType()
    {
      return this.spacemouseType;
    }

    public override void Read()
    {
      if (this.m_icc==null)
        return;

      this.m_icc.read_buttons(ref this.buttons);
      this.spacemouseIndex=this.buttons.index;
      if (this.buttons.buttons.data!=null)
        this.UpdateButtons(ref this.buttons.buttons);
    }

    public void UpdateButtons(ref ICC_vector_bool buttons)
    {
      // A list with zero capacity is ignored and the stored state stays untouched.
      if (buttons.data.Capacity==0)
        return;
      // The first usable read only records the states, so buttons already held then raise no
      // Pressed event.
      if (this.previousButtons.data==null)
      {
        this.previousButtons.data=new XSMList<bool>(buttons.data.Capacity);
        for (int i=0;i<buttons.data.Count;i++)
          this.previousButtons.data[i]=buttons.data[i];
        return;
      }

      // Only transitions fire: previous false and current true gives Pressed for index i, true
      // then false gives Released, and unchanged buttons give nothing. The stored state changes
      // only when an event fires.
      for (int i=0;i<buttons.data.Count;i++)
      {
        if (buttons.data[i]==true && this.previousButtons.data[i]==false)
        {
          this.previousButtons.data[i]=buttons.data[i];
          m_behaviour.OnButtonChanged(XdeDevice.DeviceType.SPACEMOUSE, this.spacemouseIndex, i, XdeDevice.ButtonState.Pressed);
        }

        if (buttons.data[i]==false && this.previousButtons.data[i]==true)
        {
          this.previousButtons.data[i]=buttons.data[i];
          m_behaviour.OnButtonChanged(XdeDevice.DeviceType.SPACEMOUSE, this.spacemouseIndex, i, XdeDevice.ButtonState.Released);
        }
      }
    }

    public async Task SetLinearSpeed(double speed)
    {
      if (this.m_icc!=null)
        await m_icc.call_set_linear_speedAsync(speed);
    }

    public async Task SetAngularSpeed(double speed)
    {
      if (this.m_icc!=null)
        await m_icc.call_set_angular_speedAsync(speed);
    }

    public async Task EnableDominatingMode(bool value)
    {
      if (this.m_icc!=null)
        await m_icc.call_enable_dominating_modeAsync(value);
    }

    public async Task EnableTranslation(bool value)
    {
      if (this.m_icc!=null)
        await m_icc.call_enable_translationAsync(value);
    }

    public async Task EnableRotation(bool value)
    {
      if (this.m_icc!=null)
        await m_icc.call_enable_rotationAsync(value);
    }

  }//UCSpaceMouse

}
