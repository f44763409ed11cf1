/*
 * Saves and restores an articular trajectory player: a reference to its PD controller, three flags
 * and a list of keypoints. Each keypoint holds a timing, joint positions and optional joint
 * velocities. The outer array header counts each keypoint as one item, and each keypoint is its
 * own nested array whose header counts each double. Loop and smoothing are read through
 * LoopEnabled and SmoothingEnabled and restored through EnableLoop and EnableSmoothing, not by
 * field. Reading builds a fresh keypoint list, so any keypoints present before are dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using RalmeTor.Core;
using RalmeTor.Robots;
using RalmeTor.Studio.SerializerV8;
using xde_types;

namespace RalmeTor.Studio.SerializerV8 {
  public class XdeTrajectoryPlayerSerializer :ComponentSerializer<XdeRobotArticularTrajectoryPlayer> {

    static int version = 0; //, current version is 0

    public override int Size(XdeRobotArticularTrajectoryPlayer comp) {
      int size = 0;
      int kps = comp.keypoints.Count;
      // Six fixed items (version, controller, enableAtStartup, loop, smooth, keypoint count) plus
      // one per keypoint; with 3 keypoints the header announces 9 items. keypoints must not be
      // null.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(6+kps);
      size += xde_int.size(ref version);
      size += ComponentIdSerializer.Size<XdeRobotPDController>(comp.controller);
      size += xde_bool.size(ref comp.enableAtStartup);
      // The properties are copied into locals because the size helpers take their argument by ref,
      // which a property cannot supply.
      bool loop = comp.LoopEnabled;
      size += xde_bool.size(ref loop);
      bool smooth = comp.SmoothingEnabled;
      size += xde_bool.size(ref smooth);
      size += xde_int.size(ref kps);
      for (int i=0;i<comp.keypoints.Count;++i) {
        // This calls the static keypoint overload below, not this method again, since the argument
        // is a RobotKeypoint.
        size += Size(comp.keypoints[i]);
      }
      return size;
    }
    static int Size(XdeRobotArticularTrajectoryPlayer.RobotKeypoint keypoint) {
      int size = 0;
      int dofs = keypoint.positions.Length;
      // A null velocities array is written as a count of 0 with no values, so it reads back as an
      // empty array, not null. positions must be non-null.
      int vels = keypoint.velocities != null ? keypoint.velocities.Length : 0;
      // Three fixed items (timing and the two counts) plus each double: 6 positions and no
      // velocities give 3+6+0 = 9.
      size += almedor.serialization.msgpack.xsm_headers.headerSize3(3+dofs+vels);
      size += xde_double.size(ref keypoint.timing);
      size += xde_int.size(ref dofs);
      for (int i=0;i<dofs;++i) {
        size += xde_double.size(ref keypoint.positions[i]);
      }
      size += xde_int.size(ref vels);
      for (int i=0;i<vels;++i) {
        size += xde_double.size(ref keypoint.velocities[i]);
      }
      return size;
    }
    
    public override int Serialize(byte[] dest, XdeRobotArticularTrajectoryPlayer comp, int offset) {
      int start = offset;
      int kps = comp.keypoints.Count;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 6+kps, offset);
      offset += xde_int.serialize(dest, version, offset);
      offset += ComponentIdSerializer.Serialize<XdeRobotPDController>(dest, comp.controller, offset);
      offset += xde_bool.serialize(dest, comp.enableAtStartup, offset);
      bool loop = comp.LoopEnabled;
      offset += xde_bool.serialize(dest, loop, offset);
      bool smooth = comp.SmoothingEnabled;
      offset += xde_bool.serialize(dest, smooth, offset);
      offset += xde_int.serialize(dest, kps, offset);
      for (int i=0;i<comp.keypoints.Count;++i) {
        offset += Serialize(dest, comp.keypoints[i], offset);
      }
      return offset - start;
    }
    static int Serialize(byte[] dest, XdeRobotArticularTrajectoryPlayer.RobotKeypoint keypoint, int offset) {
      int start = offset;
      int dofs = keypoint.positions.Length;
      int vels = keypoint.velocities != null ? keypoint.velocities.Length : 0;
      offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 3+dofs+vels, offset);
      offset += xde_double.serialize(dest, keypoint.timing, offset);
      offset += xde_int.serialize(dest, dofs, offset);
      for (int i=0;i<dofs;++i) {
        offset += xde_double.serialize(dest, keypoint.positions[i], offset);
      }
      offset += xde_int.serialize(dest, vels, offset);
      for (int i=0;i<vels;++i) {
        offset += xde_double.serialize(dest, keypoint.velocities[i], offset);
      }
      return offset - start;
    }
    public override int Deserialize(byte[] src, XdeRobotArticularTrajectoryPlayer comp, int offset) {
      int start = offset;
      int size = 0;
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      int ver = -1 /*, version is invalid*/;
      offset += xde_int.deserialize(src, ref ver, offset);
      if (ver==0) offset+= DeserializeV0(src,comp,offset);
      else Debug.LogError("Cannot deserialize "+comp.GetType()+" : version "+ver+" not supported");
      return offset - start;
    }
    static int DeserializeV0(byte[] src, XdeRobotArticularTrajectoryPlayer comp, int offset) {
      int start = offset;
      offset += ComponentIdSerializer.Deserialize<XdeRobotPDController>(src, ref comp.controller, offset, null);
      offset += xde_bool.deserialize(src, ref comp.enableAtStartup, offset);
      bool loop = false;
      offset += xde_bool.deserialize(src, ref loop, offset);
      comp.EnableLoop(loop);
      bool smooth = false;
      offset += xde_bool.deserialize(src, ref smooth, offset);
      comp.EnableSmoothing(smooth);
      // Keypoints are rebuilt from scratch; the list is replaced even when kps is 0.
      comp.keypoints = new List<XdeRobotArticularTrajectoryPlayer.RobotKeypoint>();
      int kps = 0;
      offset += xde_int.deserialize(src, ref kps, offset);
      for (int i=0;i<kps;++i) {
        XdeRobotArticularTrajectoryPlayer.RobotKeypoint kp = new XdeRobotArticularTrajectoryPlayer.RobotKeypoint();
        // kp is passed by ref so values written into it reach the list whether RobotKeypoint is a
        // class or a struct.
        offset += DeserializeV0(src,ref kp,offset);
        comp.keypoints.Add(kp);
      }
      return offset - start;
    }
    static int DeserializeV0(byte[] src, ref XdeRobotArticularTrajectoryPlayer.RobotKeypoint keypoint, int offset) {
      int start = offset;
      int size = 0;
      // The nested header's count is not used; positions and velocities are sized from the counts
      // stored inside the keypoint.
      offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref size);
      offset += xde_double.deserialize(src, ref keypoint.timing, offset);
      List<double> dbls = new List<double>();
      double dbl = 0;
      int arraysize = 0;
      offset += xde_int.deserialize(src, ref arraysize, offset);
      for (int i=0;i<arraysize;++i) {
        offset += xde_double.deserialize(src, ref dbl, offset);
        dbls.Add(dbl);
      }
      // ToArray copies the values, so clearing dbls lets the same list collect the velocities
      // without touching positions.
      keypoint.positions = dbls.ToArray(); dbls.Clear();
      offset += xde_int.deserialize(src, ref arraysize, offset);
      for (int i=0;i<arraysize;++i) {
        offset += xde_double.deserialize(src, ref dbl, offset);
        dbls.Add(dbl);
      }
      keypoint.velocities = dbls.ToArray();
      return offset - start;
    }    
  }
}
