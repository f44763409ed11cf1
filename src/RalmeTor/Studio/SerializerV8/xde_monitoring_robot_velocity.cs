/*
 * Holds two serializers for the same velocity monitor component. The first stores only which robot
 * is monitored and, on reading, resets currentVelocity to a zeroed array sized for that robot. The
 * second stores the current velocity values themselves as a count followed by one double per
 * joint, and reuses the existing array when its length matches. Each serializer has its own
 * version field, so each format is checked separately.
 */
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Robots.Monitoring;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class XdeRobotVelocityMonitorSerializer :ComponentSerializer<XdeRobotVelocityMonitor> {
    
    static int version = 0; //, current version is 0

    public override int Size(XdeRobotVelocityMonitor comp) {
      int size = 0;
      // Two items: version and robot reference.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(2);
      size += xde_int.size(ref version);
      size += ComponentIdSerializer.Size<XdeRobot>(comp.robot);
      return size;
    }
    public override int Serialize(byte[] dest, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += ComponentIdSerializer.Serialize<XdeRobot>(dest, comp.robot, offset);
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize "+comp.GetType()+" : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      offset += ComponentIdSerializer.Deserialize<XdeRobot>(src, ref comp.robot, offset, null);
      // One slot per degree of freedom of the robot just read; with no robot the array has length
      // 0.
      comp.currentVelocity = new double[comp.robot?.NumDofs ?? 0];
      return offset - start;
    }
  }

  /// <summary>
  /// Writes only the changing velocity values, not the robot reference. It is a second format for
  /// the same component type, separate from the serializer above.
  /// </summary>
  public class XdeRobotVelocityMonitorRecorder :ComponentSerializer<XdeRobotVelocityMonitor> {
    
    static int version = 0; //, current version is 0

    public override int Size(XdeRobotVelocityMonitor comp) {
      int size = 0;
      // currentVelocity must be non-null here and in Serialize.
      int dofs = comp.currentVelocity.Length;
      // Version, the count, then each value: 6 joints give 2+6 = 8 items.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(2+dofs);
      size += xde_int.size(ref version);
      size += xde_int.size(ref dofs);
      for (int i=0;i<comp.currentVelocity.Length;++i) {
        size += xde_double.size(ref comp.currentVelocity[i]);
      }
      return size;
    }
    public override int Serialize(byte[] dest, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      int dofs = comp.currentVelocity.Length;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2+dofs, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += xde_int.serialize(dest, dofs, offset);
      for (int i=0;i<dofs;++i) {
        offset += xde_double.serialize(dest, comp.currentVelocity[i], offset);
      }
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize "+comp.GetType()+" : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeRobotVelocityMonitor comp, int offset) {
      int start = offset;
      int dofs = 0;
      offset += xde_int.deserialize(src, ref dofs, offset);
      // The array is kept when it already has dofs slots, so repeated reads into the same monitor
      // reuse it. A null array or a change in length allocates a new one.
      if (comp.currentVelocity==null || comp.currentVelocity.Length!=dofs) {
        comp.currentVelocity = new double[dofs];
      }
      for (int i=0;i<dofs;++i) {
        // Each value is read in place into its array slot through ref.
        offset += xde_double.deserialize(src, ref comp.currentVelocity[i], offset);
      }
      return offset - start;
    }
  }
}
