/*
 * Stores XdeControlModel in layout version 0: a version int, the root body's game object instance
 * ID (-1 when there is no root), then useGravity. Size and Serialize must cover the same fields in
 * the same order. On load, the stored ID is mapped through SceneSerializer.oldUidToNewGO to the
 * recreated object.
 */
using UnityEngine;
using RalmeTor.Core;
using xde_types;

using Model = RalmeTor.Control.XdeControlModel;

namespace RalmeTor.Studio.SerializerV7
{
  public class XdeControlModelSerializer : SerializerV8.ComponentSerializer<Model>
  {
    /// <summary>
    /// The layout version written by Size and Serialize. Deserialize accepts only 0.
    /// </summary>
    static int version = 0;
    
    /// <summary>
    /// Must match Serialize byte for byte, since the size is computed separately from the write.
    /// </summary>
    public override int Size(Model model)
    {
      // version
      int result = xde_int.size(ref version);

      // root body
      int rootBodyId = -1;
      if (model.rootBody)
      {
        rootBodyId = model.rootBody.gameObject.GetInstanceID();
      }
      result += xde_int.size(ref rootBodyId);

      // bool
      result += xde_bool.size(ref model.useGravity);

      return result;
    }

    public override int Serialize(byte[] dest, Model model, int offset)
    {
      int originalOffset = offset;

      // version
      offset += xde_int.serialize(dest, version, offset);

      // root body
      int rootBodyId = -1;
      if (model.rootBody)
      {
        rootBodyId = model.rootBody.gameObject.GetInstanceID();
      }
      offset += xde_int.serialize(dest, rootBodyId, offset);

      // bool
      offset += xde_bool.serialize(dest, model.useGravity, offset);

      return offset - originalOffset;
    }

    public override int Deserialize(byte[] src, Model model, int offset)
    {
      int originalOffset = offset;

      // Version
      int versionUsed = 0;
      offset += xde_int.deserialize(src, ref versionUsed, offset);

      // For an unsupported version only the version int is consumed, and the returned count covers
      // just those bytes.
      if (versionUsed == 0)
        offset += DeserializeV0(src, model, offset);
      else
        Debug.LogError($"Cannot deserialize XdeControlModel : version {versionUsed} not supported");


      return offset - originalOffset;
    }

    static private int DeserializeV0(byte[] src, Model model, int offset)
    {
      int originalOffset = offset;

      int id = -1;
      offset += xde_int.deserialize(src, ref id, offset);

      // The stored value is an instance ID from the saved scene. If it has no match, rootBody
      // stays unchanged, but useGravity is still read so the offset stays aligned.
      if (SceneSerializer.oldUidToNewGO.ContainsKey(id))
      {
        model.rootBody = SceneSerializer.oldUidToNewGO[id].GetComponent<XdeRigidBody>();
        model.UpdateBodies();
      }
      else
        Debug.Log($"There was a missing rootBody reference when deserializing XdeControlModel {model.name}");
      // bool
      offset += xde_bool.deserialize(src, ref model.useGravity, offset);

      return offset - originalOffset;
    }
  }
}
