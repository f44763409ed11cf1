/*
 * Saves and restores an articular trajectory recorder's settings: the robot it records, a file
 * name, a period, and two flags for recording at start and saving at stop. Size, Serialize and
 * DeserializeV0 cover the same six items in one fixed order. Deserialize calls DeserializeV0 only
 * when the stored version is 0. Only these settings are written here, not any recorded trajectory.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class XdeTrajectoryRecorderSerializer :ComponentSerializer<XdeRobotArticularTrajectoryRecorder> {

    static int version = 0; //, current version is 0

    public override int Size(XdeRobotArticularTrajectoryRecorder comp) {
      int size = 0;
      // Six items: version, robot, filename, period, recordAtStart, saveAtStop.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(6);
      size += xde_int.size(ref version);
      size += ComponentIdSerializer.Size<XdeRobot>(comp.robot);
      size += xde_string.size(ref comp.filename);
      size += xde_double.size(ref comp.period);
      size += xde_bool.size(ref comp.recordAtStart);
      size += xde_bool.size(ref comp.saveAtStop);
      return size;
    }
    public override int Serialize(byte[] dest, XdeRobotArticularTrajectoryRecorder comp, int offset) {
      int start = offset;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += ComponentIdSerializer.Serialize<XdeRobot>(dest, comp.robot, offset);
      // filename goes through the string encoder, so its byte cost in Size depends on the string's
      // current content. Size must be computed on the same state that is then serialized.
      offset += xde_string.serialize(dest, comp.filename, offset);
      offset += xde_double.serialize(dest, comp.period, offset);
      offset += xde_bool.serialize(dest, comp.recordAtStart, offset);
      offset += xde_bool.serialize(dest, comp.saveAtStop, offset);
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeRobotArticularTrajectoryRecorder comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      // On any other version the error names the runtime component type, and the fields stay
      // unchanged.
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize "+comp.GetType()+" : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeRobotArticularTrajectoryRecorder comp, int offset) {
      int start = offset;
      offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref comp.robot, offset, null);
      offset += xde_string.deserialize(src, ref comp.filename, offset);
      offset += xde_double.deserialize(src, ref comp.period, offset);
      offset += xde_bool.deserialize(src, ref comp.recordAtStart, offset);
      offset += xde_bool.deserialize(src, ref comp.saveAtStop, offset);
      return offset - start;
    }
  }
}
