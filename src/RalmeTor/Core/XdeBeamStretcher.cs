/*
 * Lengthens a circular beam in small steps while the beam is at rest. InitState must run first. It
 * records the beam's reference displacements, length, node count, and first and last node
 * positions. IncreaseLength only sets a target relative stretch and starts the run. Each Update
 * then calls CheckStrech, which waits out a five-frame cooldown after every step. If every linear
 * speed from the monitor is within speedThreshold, it adds intermediateSizeIncrement and rebuilds
 * evenly spaced node positions, which are exposed through StretchedPositions.
 */
using System;
using UnityEngine;
using Zenject;

using xde.unity.math;

using RalmeTor.Core.Component;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core
{
  [AddComponentMenu("XDE/Xde Beam Stretcher")]
  public class XdeBeamStretcher: XdeBehaviour, IXdePermissionUser
  {

    public enum StretchMode {RelativeSize, Length };
    /* component */
    [Inject]
    UCBeamStretcher m_component;

    public XdeCircularBeam beam;
    public XdeBeamVelocityMonitor velMonitor;

    [Tooltip("In RelativeSize  mode, the length added to the beam when a lengthen command is called")]
    public float relativeSizeIncrement = 0.1f;

    [Tooltip("Speed above which the stretcher won't try to add more length to a beam")]
    public float speedThreshold = 0.001f;
    [Tooltip("Operation mode for beam stretching, relative to initial length or in absolute value")]
    public StretchMode stretchMode;
    [Tooltip("In Length mode, the length added to the beam when a lengthen command is called")]
    public float lengthIncrement;

    [Tooltip("Amount of relative beam length added in atomic steps with speed threshold checks in between")]
    public float intermediateSizeIncrement = 0.01f;
    [ReadOnly]
    public float relStretching;
    [ReadOnly]
    public float targetStretching;
    [ReadOnly]
    public bool runStretch;

    /// <summary>
    /// Counts the running frames to skip before the next velocity check. It is set to 5 after each
    /// step so the simulation can settle.
    /// </summary>
    int coolDownSteps;

    // to recover infos
    float initialLength;
    int nbNodes;
    UnityEngine.Vector3 straightStart;
    UnityEngine.Vector3 straightEnd;


    xde_types.vector_displacementd originalReferences;

    xde_types.vector_displacementd strechedReferences;

    /* main methods */
    public override IUnityComponent UnityComponent => m_component;

    [Inject]
    void Register()
    {
      if(EnabledInHierarchy(this))
      {
        m_component.RegisterBehaviour(this);
      }
    }

    public void Reset()
    {
      beam = gameObject.GetComponent<XdeCircularBeam>();
    }

    IXdePermissionFilter permissionFilter;


    void Awake() => UpdatePermission();

    /* readonly property to be fed to the circular beam */
    public xde_types.vector_displacementd StretchedPositions
    {
      get{return strechedReferences;}
    }

    public float CurrentLength
    {
      // Example: with relStretching 0.2 and initialLength 2, the current length is 2.4.
      get{return (1+relStretching)*initialLength;}
    }

    public void InitState()
    {
      if (!EnabledInHierarchy(velMonitor))
        Debug.LogWarning("<XdeBeam Stretcher> Beam velocity monitor not available, stretching can't't be performed",this);

      relStretching = 0;
      /* get the original references from the beam */
      Displacement[] displacements = beam.ReferenceDisplacement;
      originalReferences = xde_types.xde_vector_displacementd.default_value();
      strechedReferences = xde_types.xde_vector_displacementd.default_value();

      // On null displacements, relStretching and both reference lists are already reset, but
      // initialLength, nbNodes and the end points keep their earlier values.
      if(displacements == null)
      {
        Debug.LogError("Xde Beam Stretcher : invalid start configuration, aborting",this);
        return;
      }

      foreach(Displacement d in displacements)
      {
        originalReferences.positions.Add(Displacementd.CastAndNormalize(d));
      }

      beam.UpdateLengths();
      initialLength = beam.BeamLength;
      nbNodes = beam.NbNodes;
      straightStart = displacements[0].position;
      // The straight line used for stretching runs from the first reference node to the last, at
      // index nbNodes-1, so the reference array must hold at least nbNodes entries.
      straightEnd = displacements[nbNodes-1].position;
    }

    public void IncreaseLength()
    {
      if (!CheckPermission())
        return;

      if (!EnabledInHierarchy(velMonitor))
        return;

      if (stretchMode == StretchMode.RelativeSize)
      {
        // The target is relative to the current stretch, so a second call during a run extends
        // from where the beam is. With the default increment of 0.1, a stretch of 0 targets 0.1.
        targetStretching = relStretching + relativeSizeIncrement;
      }
      else
      {
        // Length mode converts an absolute length to a relative one. For example, lengthIncrement
        // 0.5 with initialLength 2 adds 0.25 to the target.
        targetStretching = relStretching  + lengthIncrement/initialLength;
      }
      runStretch = true;
    }

    void IncrementalIncreaseLength()
    {
      if (!CheckPermission())
        return;

      if (!EnabledInHierarchy(velMonitor))
        return;

      relStretching += intermediateSizeIncrement;


      // Node spacing is the new total length divided by the segment count. For example,
      // initialLength 2, 5 nodes and relStretching 0.01 give 2.02/4 = 0.505.
      float length = (relStretching+1)*initialLength/(nbNodes-1);
      Vector3 dir =  Vector3.Normalize(straightEnd - straightStart);


      strechedReferences.positions.Clear();

      for(int i=0 ; i < nbNodes; i++)
      {
        Displacementd d = originalReferences.positions[i];
        // Only the position is replaced. Each node keeps the rotation from its original reference,
        // and all nodes are laid on the straight start-to-end line whatever the beam's current
        // shape.
        d.position =  (Vector3d)(straightStart + i*length*dir);
        strechedReferences.positions.Add(d);
      }

      // Tells the component that new positions are ready in StretchedPositions.
      m_component.UpdatePositions();
      coolDownSteps = 5;
    }

    bool CheckStrech()
    {
      // Stops only once the target is reached, so the stretch can overshoot by up to one step. For
      // example, a target of 0.105 with steps of 0.01 ends at 0.11.
      if (relStretching < targetStretching)
      {
        /* allow some computations */
        if(coolDownSteps > 0)
        {
          coolDownSteps--;
          return false;
        }

        // When the beam is still moving, no cooldown is set, so velocities are checked again on
        // the next frame.
        if(CheckVelocities())
          IncrementalIncreaseLength();
        return false;
      }
      return true;
    }

    bool CheckVelocities()
    {
      // A missing or inactive monitor counts as not at rest, so no step is taken.
      if (!EnabledInHierarchy(velMonitor))
        return false;

      foreach(Twist vel in velMonitor.velocities)
      {
        Vector3 linVel = vel.linearVelocity;
        // Only linear speed is tested. Angular velocity does not block a step.
        if (linVel.magnitude > speedThreshold)
        {
          return false;
        }
      }
      return true;
    }


    void Update()
    {
      if(runStretch)
      {
        if(CheckStrech())
        {
          runStretch = false;
        }
      }
    }

    #region permission

    public  bool CheckPermission()
    {
      bool ret=true;
      // With no filter on the object, every action is permitted.
      if(permissionFilter!=null)
      {
        ret = permissionFilter.HasPermission();
      }
      return ret;
    }


    public void UpdatePermission()
    {
      // The filter is looked up in Awake, so a filter added to the object afterwards is not seen
      // unless this method is called again.
      permissionFilter = gameObject.GetComponent<IXdePermissionFilter>();
    }

    #endregion 

  }
}
