/*
 * Holds three static type lookup tables that link the parts of each simulated element: UC
 * component types to their Xde behaviour types, xde.client.core client types to the same behaviour
 * types, and client types to UC types. Each public property returns its backing dictionary after
 * probing, through Type.GetType with an assembly-qualified name, whether the optional human
 * assemblies can be loaded. When they can, it adds or overwrites one morphological-parameters
 * entry. The property returns the static dictionary itself, not a copy, so that entry stays in the
 * shared table, and any change a caller makes to the returned dictionary is seen by every later
 * caller.
 */
using System;
using System.Collections.Generic;
using Zenject;
using UnityEngine;

using xde.client;
using xde.client.core;

using RalmeTor.Core.Component;

using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core
{
  public class UCBehaviourMap
  {

    /* mapping between UC and Behaviour classes */
    static Dictionary<Type, Type> UC2BMapCore = new Dictionary<Type, Type>()
    {
      {typeof(UCRigidBody),typeof(XdeRigidBody)}
    , {typeof(UCMeshCollider),typeof(XdeMeshCollider)}
    , {typeof(UCFreeJoint),typeof(XdeFreeJoint)}
    , {typeof(UCFixedJoint),typeof(XdeFixedJoint)}
    , {typeof(UCHingeJoint),typeof(XdeHingeJoint)}
    , {typeof(UCPrismaticJoint),typeof(XdePrismaticJoint)}
    , {typeof(UCWeldableJoint),typeof(XdeWeldableJoint)}
    , {typeof (UCRigidBodyVelocityMonitor ),typeof(XdeRigidBodyVelocityMonitor) }
    , {typeof(UCScene),typeof(XdeScene)}
    , {typeof(UCVelocityBasedManipulator),typeof(XdeVelocityBasedManipulator) }
    , {typeof(UCPositionBasedManipulator),typeof(XdePositionBasedManipulator) }
    , {typeof(UCCartesianPDCoupling),typeof(XdeCartesianPDcoupling) }
    , {typeof(UCInternalPDCoupling),typeof(XdeInternalPDcoupling) }
    , {typeof(UCMappedJoint),typeof(XdeMappedJoint) }
    , {typeof(UCMappedJointMonitor),typeof(XdeMappedJointMonitor) }
    , {typeof(UCSerialHinge2),typeof(XdeSerialHinge2)}
    , {typeof(UCSerialHinge3),typeof(XdeSerialHinge3)}
    , {typeof(UCBallJoint),typeof(XdeBallJoint)}
    , {typeof(UCUnitJointMonitor),typeof(XdeUnitJointMonitor)}
    , {typeof(UCUnitJointPDController),typeof(XdeUnitJointPDController)}
    };

    /// <summary>
    /// Looks up the behaviour class for a UC component. Keys are compared as exact Type objects, so
    /// a lookup with a subclass of a listed UC type finds nothing.
    /// </summary>
    public static Dictionary<Type,Type> UC2BMap 
    {
      get {
         // The local refers to UC2BMapCore itself, so the assignment below writes into the static
         // table. A second call sets the same key to the same value again, so the table does not
         // grow.
         Dictionary<Type,Type> UC2BMap = UC2BMapCore;

        /* human assembly special */
        Type hType = Type.GetType("RalmeTor.Human.Component.UCMorphologicalParameters, xsm_human_unity");
        // Type.GetType returns null when the named assembly or type cannot be loaded, so without
        // the human assembly only the core entries are returned.
        if(hType != null)
        {
          UC2BMap[Type.GetType("RalmeTor.Human.Component.UCMorphologicalParameters, xsm_human_unity")] = Type.GetType("RalmeTor.Human.XdeMorphologicalParameters, xsm_human_unity");
        }
        return UC2BMap;
      }
    }

    /// <summary>
    /// Client core types map to the same behaviour classes as their UC counterparts. Collider maps
    /// to XdeMeshCollider, and CollisionLayerMatrix maps to XdeLayers.
    /// </summary>
    static Dictionary<Type,Type> CC2BMapCore =  new Dictionary<Type,Type>()
    {
        {typeof(xde.client.core.RigidBody),typeof(XdeRigidBody)}
      , {typeof(xde.client.core.Collider),typeof(XdeMeshCollider)}
      , {typeof(xde.client.core.FreeJoint),typeof(XdeFreeJoint)}
      , {typeof(xde.client.core.FixedJoint),typeof(XdeFixedJoint)}
      , {typeof(xde.client.core.HingeJoint),typeof(XdeHingeJoint)}
      , {typeof(xde.client.core.PrismaticJoint),typeof(XdePrismaticJoint)}
      , {typeof(xde.client.core.WeldableJoint),typeof(XdeWeldableJoint)}
      , {typeof(xde.client.core.RigidBodyVelocityMonitor),typeof (XdeRigidBodyVelocityMonitor) }
      , {typeof(xde.client.core.Scene),typeof(XdeScene)}
      , {typeof(xde.client.core.VelocityBasedManipulator),typeof(XdeVelocityBasedManipulator) }
      , {typeof(xde.client.core.PositionBasedManipulator),typeof(XdePositionBasedManipulator) }
      , {typeof(xde.client.core.CartesianPDCoupling),typeof(XdeCartesianPDcoupling) }
      , {typeof(xde.client.core.InternalPDCoupling),typeof(XdeInternalPDcoupling) }
      , {typeof(xde.client.core.SerialHinge2),typeof(XdeSerialHinge2)}
      , {typeof(xde.client.core.SerialHinge3),typeof(XdeSerialHinge3)}
      , {typeof(xde.client.core.BallJoint),typeof(XdeBallJoint)}
      , {typeof(xde.client.core.MappedJoint),typeof(XdeMappedJoint)}
      , {typeof(xde.client.core.MappedJointMonitor),typeof(XdeMappedJointMonitor)}
      , {typeof(xde.client.core.UnitJointMonitor),typeof(XdeUnitJointMonitor)}
      , {typeof(xde.client.core.UnitJointController),typeof(XdeUnitJointPDController)}
      , {typeof(xde.client.core.CollisionLayerMatrix),typeof(XdeLayers)}
    };

    public static Dictionary<Type,Type> CC2BMap 
    {
      get
      {
        // As in UC2BMap, the local is the static table, so the human entry is stored permanently
        // once it has been found.
        Dictionary<Type,Type> CC2BMap = CC2BMapCore;

        // The key is probed in the human SDK assembly, but the value below comes from the human
        // unity assembly, so the two assemblies are resolved independently.
        Type hType = Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs");
        if (hType != null)
        {
          CC2BMap[Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs")] = Type.GetType("RalmeTor.Human.XdeMorphologicalParameters, xsm_human_unity");
        }
        return CC2BMap;
      }
    }



    /// <summary>
    /// Used together with CC2BMap, this gives both halves for a client type. For example,
    /// HingeJoint gives UCHingeJoint here and XdeHingeJoint there, and UC2BMap maps UCHingeJoint to
    /// XdeHingeJoint, so all three tables agree.
    /// </summary>
    static Dictionary<Type,Type> CC2UCMapCore =  new Dictionary<Type,Type>()
    {
        {typeof(xde.client.core.RigidBody),typeof(UCRigidBody)}
      , {typeof(xde.client.core.Collider),typeof(UCMeshCollider)}
      , {typeof(xde.client.core.FreeJoint),typeof(UCFreeJoint)}
      , {typeof(xde.client.core.FixedJoint),typeof(UCFixedJoint)}
      , {typeof(xde.client.core.HingeJoint),typeof(UCHingeJoint)}
      , {typeof(xde.client.core.PrismaticJoint),typeof(UCPrismaticJoint)}
      , {typeof(xde.client.core.WeldableJoint),typeof(UCWeldableJoint)}
      , {typeof(xde.client.core.RigidBodyVelocityMonitor),typeof(UCRigidBodyVelocityMonitor) }
      , {typeof(xde.client.core.Scene),typeof(UCScene)}
      , {typeof(xde.client.core.VelocityBasedManipulator),typeof(UCVelocityBasedManipulator) }
      , {typeof(xde.client.core.PositionBasedManipulator),typeof(UCPositionBasedManipulator) }
      , {typeof(xde.client.core.CartesianPDCoupling),typeof(UCCartesianPDCoupling) }
      , {typeof(xde.client.core.InternalPDCoupling),typeof(UCInternalPDCoupling) }
      , {typeof(xde.client.core.SerialHinge2),typeof(UCSerialHinge2)}
      , {typeof(xde.client.core.SerialHinge3),typeof(UCSerialHinge3)}
      , {typeof(xde.client.core.BallJoint),typeof(UCBallJoint)}
      , {typeof(xde.client.core.MappedJoint),typeof(UCMappedJoint)}
      , {typeof(xde.client.core.MappedJointMonitor),typeof(UCMappedJointMonitor)}
      , {typeof(xde.client.core.UnitJointMonitor),typeof(UCUnitJointMonitor)}
      , {typeof(xde.client.core.UnitJointController),typeof(UCUnitJointPDController)}
      , {typeof(xde.client.core.CollisionLayerMatrix),typeof(UCLayerMatrix)}
    };
    public static Dictionary<Type,Type> CC2UCMap 
    {
      get
      {
        // Same pattern as the other two getters: the static table is returned and updated in
        // place.
        Dictionary<Type,Type> CC2UCMap = CC2UCMapCore;

        Type hType = Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs");
        if (hType != null)
        {
          // The key is a type from the human SDK assembly, and the value is the human UC component
          // type from the human unity assembly.
          CC2UCMap[Type.GetType("xde.client.human.MorphologicalParameters, xsm_human_sdk_cs")] = Type.GetType("RalmeTor.Human.Component.UCMorphologicalParameters, xsm_human_unity");
        }
        return CC2UCMap;
      }
    }

  }

}
