/*
 * Wraps msgpack and other serializers so each single value travels as one ZMQ frame. Every send
 * computes the encoded size, asks the socket for a work buffer of that size, serializes at offset
 * 0 and sends exactly size bytes, adding SNDMORE when more frames of the same message follow. Most
 * recv methods receive into the socket's reusable gcbuffer and deserialize from offset 0; xde_bin
 * instead receives a Message and copies it into a work buffer. Because each value is its own
 * frame, sender and receiver must agree on the number and order of frames, as LVC's command and
 * reply sequences do.
 */
using System;
using UnityEngine;
using lvc_command = xde_types.lvc_command;
using xde.unity.math;

using ZMQ;

namespace xde_types_zmq
{
  public class xde_bool
  {
    /// <summary>
    /// Only this send gives sendmore a default of false; LVC sends a lone false for a missing
    /// topic, and true with SNDMORE when a version and frames follow.
    /// </summary>
    public static void send(Socket socket, bool value, bool sendmore = false)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_bool.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_bool.serialize(buffer, value, 0);
      // Only the first size bytes are sent, so a work buffer longer than the encoding adds no
      // trailing bytes to the frame.
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref bool value)
    {
      // buf is passed by ref so Recv may hand back a different array; deserialization then reads
      // that local, not the socket field.
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_bool.deserialize(buf, ref value, 0);
    }
  }

  public class xde_int
  {
    /// <summary>
    /// Carries LVC's versions and acknowledgements and, through xde_lvc_command, every command
    /// code.
    /// </summary>
    public static void send(Socket socket, int value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_integer.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_integer.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref int value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_integer.deserialize(buf, ref value, 0);
    }
  }

  public class xde_uint32
  {
    /// <summary>
    /// Encodes with xmp_fixed32_integer, a separate encoder from xde_int's xmp_integer; read it
    /// back with xde_uint32.recv.
    /// </summary>
    public static void send(Socket socket, UInt32 value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_fixed32_integer.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_fixed32_integer.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref UInt32 value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_fixed32_integer.deserialize(buf, ref value, 0);
    }
  }

  public class xde_bin
  {
    /// <summary>
    /// Serialized by xde_types.xde_bin rather than the msgpack helpers used by the other wrappers.
    /// </summary>
    public static void send(Socket socket, byte[] value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = xde_types.xde_bin.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      xde_types.xde_bin.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    /// <summary>
    /// Reads a full Message rather than using gcbuffer, so the frame's size is known and sets the
    /// work buffer size before the bytes are copied and deserialized.
    /// </summary>
    public static void recv(Socket socket, ref byte[] value)
    {
      var msg = ZMQ.Message.Init();
      msg.Recv(socket, 0);
      // Convert.ToInt32 throws OverflowException rather than truncating when the frame size does
      // not fit an int.
      var buffer = socket.GetWorkBuffer(Convert.ToInt32(msg.Size));
      msg.GetBytes(buffer);
      xde_types.xde_bin.deserialize(buffer, ref value, 0);
      // The message is released only after its bytes have been copied into the work buffer.
      msg.Dispose();
    }
  }

  // same as long integer
  public class xde_ref
  {
    /// <summary>
    /// Encoded with xmp_long_integer, exactly as xde_tick does, so both produce identical frames
    /// for the same Int64.
    /// </summary>
    public static void send(Socket socket, System.Int64 value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_long_integer.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_long_integer.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref System.Int64 value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_long_integer.deserialize(buf, ref value, 0);
    }
  }

  public class xde_tick
  {
    /// <summary>
    /// The body matches xde_ref line for line, so either class's recv decodes the other's frames.
    /// </summary>
    public static void send(Socket socket, System.Int64 value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_long_integer.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_long_integer.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref System.Int64 value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_long_integer.deserialize(buf, ref value, 0);
    }
  }

  public class xde_float
  {
    /// <summary>
    /// Sent through xmp_float; xde_double uses the separate xmp_double encoder, so read each frame
    /// back with the wrapper that wrote it.
    /// </summary>
    public static void send(Socket socket, float value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_float.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_float.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref float value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_float.deserialize(buf, ref value, 0);
    }
  }

  public class xde_double
  {
    /// <summary>
    /// Double-precision counterpart of xde_float, one frame per value through xmp_double.
    /// </summary>
    public static void send(Socket socket, double value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_double.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_double.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref double value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_double.deserialize(buf, ref value, 0);
    }
  }

  public class xde_string
  {
    /// <summary>
    /// LVC sends subscribe, buffered and connect arguments this way, whereas topics for version and
    /// clear requests go as raw frames.
    /// </summary>
    public static void send(Socket socket, string value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_string.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_string.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    /// <summary>
    /// value is passed by ref so the deserializer can replace the caller's string; LVC presets an
    /// empty string before calling.
    /// </summary>
    public static void recv(Socket socket, ref string value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_string.deserialize(buf, ref value, 0);
    }
  }

  public class xde_vector3f
  {
    /// <summary>
    /// Vector3 here is UnityEngine's single-precision vector; xde_vector3d below takes Vector3d
    /// with its own encoder.
    /// </summary>
    public static void send(Socket socket, Vector3 value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_vector3f.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_vector3f.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    /// <summary>
    /// The struct is passed by ref so the deserializer fills the caller's variable in place.
    /// </summary>
    public static void recv(Socket socket, ref Vector3 value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_vector3f.deserialize(buf, ref value, 0);
    }
  }

  public class xde_vector3d
  {
    /// <summary>
    /// Double-precision vector sent through xmp_vector3d; pair it with xde_vector3d.recv.
    /// </summary>
    public static void send(Socket socket, Vector3d value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_vector3d.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_vector3d.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Vector3d value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_vector3d.deserialize(buf, ref value, 0);
    }
  }

  public class xde_vector2f
  {
    /// <summary>
    /// Two-component counterpart of xde_vector3f, using xmp_vector2f.
    /// </summary>
    public static void send(Socket socket, Vector2 value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_vector2f.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_vector2f.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Vector2 value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_vector2f.deserialize(buf, ref value, 0);
    }
  }

  public class xde_vector2d
  {
    /// <summary>
    /// Sent through xmp_vector2d, separate from the float encoder used by xde_vector2f.
    /// </summary>
    public static void send(Socket socket, Vector2d value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_vector2d.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_vector2d.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Vector2d value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_vector2d.deserialize(buf, ref value, 0);
    }
  }

  public class xde_quaternionf
  {
    /// <summary>
    /// Quaternion is UnityEngine's float quaternion; xde_quaterniond uses xmp_quaterniond for
    /// Quaterniond.
    /// </summary>
    public static void send(Socket socket, Quaternion value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_quaternionf.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_quaternionf.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Quaternion value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_quaternionf.deserialize(buf, ref value, 0);
    }
  }

  public class xde_quaterniond
  {
    /// <summary>
    /// Double-precision quaternion in one frame through xmp_quaterniond.
    /// </summary>
    public static void send(Socket socket, Quaterniond value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_quaterniond.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_quaterniond.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Quaterniond value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_quaterniond.deserialize(buf, ref value, 0);
    }
  }

  public class xde_displacementf
  {
    /// <summary>
    /// The whole displacement goes in one frame via xmp_displacementf, so the receiver reads it
    /// with one xde_displacementf.recv at the same frame position.
    /// </summary>
    public static void send(Socket socket, Displacement value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_displacementf.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_displacementf.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Displacement value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_displacementf.deserialize(buf, ref value, 0);
    }
  }

  public class xde_displacementd
  {
    /// <summary>
    /// Double-precision counterpart of xde_displacementf, using xmp_displacementd.
    /// </summary>
    public static void send(Socket socket, Displacementd value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_displacementd.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_displacementd.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Displacementd value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_displacementd.deserialize(buf, ref value, 0);
    }
  }

  public class xde_twistd
  {
    /// <summary>
    /// xmp_twist encodes the whole Twist as a single frame.
    /// </summary>
    public static void send(Socket socket, Twist value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_twist.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_twist.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Twist value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_twist.deserialize(buf, ref value, 0);
    }
  }

  public class xde_wrenchd
  {
    /// <summary>
    /// Wrench goes through xmp_wrench in one frame, following the same size, buffer, serialize and
    /// send steps.
    /// </summary>
    public static void send(Socket socket, Wrench value, bool sendmore)
    {
      var snd_more = sendmore ? Socket.SNDMORE : 0;
      var size = almedor.serialization.msgpack.xmp_wrench.size(ref value);
      var buffer = socket.GetWorkBuffer(size);
      almedor.serialization.msgpack.xmp_wrench.serialize(buffer, value, 0);
      socket.Send(buffer, 0, size, snd_more);
    }

    public static void recv(Socket socket, ref Wrench value)
    {
      var buf = socket.gcbuffer;
      socket.Recv(ref buf);
      almedor.serialization.msgpack.xmp_wrench.deserialize(buf, ref value, 0);
    }
  }

  public class xde_lvc_command
  {
    /// <summary>
    /// The enum goes out as its int value through xde_int, so a command frame is indistinguishable
    /// from an integer frame.
    /// </summary>
    public static void send(Socket socket, lvc_command value, bool sendmore)
    {
      xde_int.send(socket, (int)value, sendmore);
    }

    public static void recv(Socket socket, ref lvc_command value)
    {
      var v = 0;
      xde_int.recv(socket, ref v);
      // The cast does no range check: any received int becomes an lvc_command, and LVC.OnCommand
      // matches none of its branches for unknown values.
      value = (lvc_command)v;
    }
  }
}
