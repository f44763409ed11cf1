/*
 * Writes and reads a TorquesDisplayer as one versioned array: a version number, the id of its
 * torque monitor, then reductionRatio and sphereScale as floats. Size must return exactly the byte
 * count that Serialize writes. DeserializeV0 must read the same items in the same order. A field
 * added to one of the three methods therefore has to be added to all of them.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class TorquesDisplayerSerializer :ComponentSerializer<TorquesDisplayer> {
    
    static int version = 0; //, current version is 0

    public override int Size(TorquesDisplayer comp) {
      int size = 0;
      // The array holds 4 items: version, monitor id, reductionRatio and sphereScale.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
      size += xde_int.size(ref version);
      size += ComponentIdSerializer.Size<XdeRobotTorqueMonitor>(comp.monitor);
      size += xde_float.size(ref comp.reductionRatio);
      size += xde_float.size(ref comp.sphereScale);
      return size;
    }
    public override int Serialize(byte[] dest, TorquesDisplayer comp, int offset) {
      int start = offset;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += ComponentIdSerializer.Serialize<XdeRobotTorqueMonitor>(dest, comp.monitor, offset);
      offset += xde_float.serialize(dest, comp.reductionRatio, offset);
      offset += xde_float.serialize(dest, comp.sphereScale, offset);
      return offset - start;
    }
    public override int Deserialize(byte[] src, TorquesDisplayer comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = 0;
      offset += xde_int.deserialize(src, ref ver, offset);
      // Only version 0 is read. On any other version an error is logged, the fields keep their
      // values, and only the header and version bytes count as consumed.
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize TorquesDisplayer : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, TorquesDisplayer comp, int offset) {
      int start = offset;
      offset += ComponentIdSerializer.Deserialize<XdeRobotTorqueMonitor>(src, ref comp.monitor, offset, null);
      offset += xde_float.deserialize(src, ref comp.reductionRatio, offset);
      offset += xde_float.deserialize(src, ref comp.sphereScale, offset);
      return offset - start;
    }
  }
}
