/*
 * Stores two per-joint limits, maxVelocity and maxTorque, as a versioned array of three items.
 */
using UnityEngine;
using RalmeTor.Robots;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class XdeUnitJointAdditionalParametersSerializer :ComponentSerializer<XdeUnitJointAdditionalParameters> {

    static int version = 0; //, current version is 0

    public override int Size(XdeUnitJointAdditionalParameters comp) {
      int size = 0;
      // Three items: the version and the two doubles. A new field means raising this count in both
      // Size and Serialize.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(3);
      size += xde_int.size(ref version);
      size += xde_double.size(ref comp.maxVelocity);
      size += xde_double.size(ref comp.maxTorque);
      return size;
    }
    public override int Serialize(byte[] dest, XdeUnitJointAdditionalParameters comp, int offset) {
      int start = offset;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += xde_double.serialize(dest, comp.maxVelocity, offset);
      offset += xde_double.serialize(dest, comp.maxTorque, offset);
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeUnitJointAdditionalParameters comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      // The header's element count is read but not compared with 3. Only version 0 is understood;
      // other versions are logged without touching comp.
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize "+comp.GetType()+" : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeUnitJointAdditionalParameters comp, int offset) {
      int start = offset;
      // The read order matches the write order in Serialize, maxVelocity before maxTorque.
      // Swapping these two lines would silently exchange the two limits.
      offset += xde_double.deserialize(src, ref comp.maxVelocity, offset);
      offset += xde_double.deserialize(src, ref comp.maxTorque, offset);
      return offset - start;
    }
  }
}
