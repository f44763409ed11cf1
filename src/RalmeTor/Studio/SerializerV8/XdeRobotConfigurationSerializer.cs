/*
 * Saves and restores an XdeRobotConfiguration as a versioned array. The array holds a rigid-body
 * target reference, a robot reference for gripperSupport, a segment name and six doubles. Size,
 * Serialize and DeserializeV0 walk the same ten items in the same order, and Size must match
 * Serialize byte for byte.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class XdeRobotConfigurationSerializer :ComponentSerializer<XdeRobotConfiguration> {
    
    static int version = 0; //, current version is 0

    public override int Size(XdeRobotConfiguration robot) {
      int size = 0;
      // Ten items: version, target, gripperSupport, segmentName, then kt, kr, bt, br, forceFactor
      // and speedFactor.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(10);
      size += xde_int.size(ref version);
      size += ComponentIdSerializer.Size<XdeRigidBody>(robot.target);
      size += ComponentIdSerializer.Size<RalmeTor.Robots.XdeRobot>(robot.gripperSupport);
      size += xde_string.size(ref robot.segmentName);
      size += xde_double.size(ref robot.kt);
      size += xde_double.size(ref robot.kr);
      size += xde_double.size(ref robot.bt);
      size += xde_double.size(ref robot.br);
      size += xde_double.size(ref robot.forceFactor);
      size += xde_double.size(ref robot.speedFactor);
      return size;
    }
    public override int Serialize(byte[] dest, XdeRobotConfiguration conf, int offset) {
      int start = offset;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 10, offset);
      offset += xde_int.serialize(dest, version, offset);
      // The type arguments are inferred from conf.target and conf.gripperSupport. They match the
      // XdeRigidBody and XdeRobot written out in Size and DeserializeV0 only while the field types
      // stay as they are.
      offset += ComponentIdSerializer.Serialize(dest, conf.target, offset);
      offset += ComponentIdSerializer.Serialize(dest, conf.gripperSupport, offset);
      offset += xde_string.serialize(dest, conf.segmentName, offset);
      offset += xde_double.serialize(dest, conf.kt, offset);
      offset += xde_double.serialize(dest, conf.kr, offset);
      offset += xde_double.serialize(dest, conf.bt, offset);
      offset += xde_double.serialize(dest, conf.br, offset);
      offset += xde_double.serialize(dest, conf.forceFactor, offset);
      offset += xde_double.serialize(dest, conf.speedFactor, offset);
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeRobotConfiguration value, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      // The element count read into size is not checked; the version alone picks the layout. On an
      // unknown version an error is logged and value is left unchanged.
      if (ver==0) offset+= DeserializeV0(src,value,offset);
      else Debug.LogError("Cannot deserialize XdeRobotConfiguration : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeRobotConfiguration conf, int offset) {
      int start = offset;
      // Both references are read before the string and the doubles because Serialize wrote them in
      // that order. Reordering any line here shifts every later offset.
      offset += ComponentIdSerializer.Deserialize<XdeRigidBody>(src, ref conf.target, offset, null);
      offset += ComponentIdSerializer.Deserialize<RalmeTor.Robots.XdeRobot>(src, ref conf.gripperSupport, offset, null);
      offset += xde_string.deserialize(src, ref conf.segmentName, offset);
      offset += xde_double.deserialize(src, ref conf.kt, offset);
      offset += xde_double.deserialize(src, ref conf.kr, offset);
      offset += xde_double.deserialize(src, ref conf.bt, offset);
      offset += xde_double.deserialize(src, ref conf.br, offset);
      offset += xde_double.deserialize(src, ref conf.forceFactor, offset);
      offset += xde_double.deserialize(src, ref conf.speedFactor, offset);
      return offset - start;
    }
  }
}
