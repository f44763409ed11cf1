/*
 * Adapts bool to ISerializer. The static calls forward to xmp_bool, the stream reads and writes go
 * to Registry, and DefaultValue defers to default_value.
 */
using System.IO;
using almedor.serialization.msgpack;

namespace xde_types
{
   public class xde_bool: ISerializer<System.Boolean> 
   {
      public static bool fixedSize { get { return xmp_bool.fixedSize; } }

      public static int size(ref bool v) { return xmp_bool.size(ref v); }
      /// <summary>
      /// Value overload that passes its own copy by ref, so the caller's variable is never
      /// involved.
      /// </summary>
      public static int size(bool v) { return xmp_bool.size(ref v); }

      public static int serialize(byte[] dest, bool value, int offset) {
         return xmp_bool.serialize(dest, value, offset);
      }

      public static int deserialize(byte[] src, ref bool value, int offset) {
         return xmp_bool.deserialize(src, ref value, offset);
      }
      
      public void Write(System.IO.Stream dest, bool value) {
         Registry.Write(dest, value);
      }

      public void Read(System.IO.Stream src, ref bool value) {
         Registry.Read(src, ref value);
      }

      public System.Boolean DefaultValue() { return default_value(); }

      public static bool default_value() { return false; }

      /// <summary>
      /// The sample is true, the opposite of the false default.
      /// </summary>
      public static bool random_value() { return true; }
   } // xde_bool
}
