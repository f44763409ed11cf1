/*
 * Primitive with no extra fields, so only its inherited optional Color is serialized.
 */
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class Point : Primitive {};
}
