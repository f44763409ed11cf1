/*
 * Animation key holding a float alpha A at its inherited Time. Equality compares A and Time
 * exactly, and the hash XORs the same two hashes.
 */
using System;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class KeyAlpha : KeyBase, IEquatable<KeyAlpha>
  {
    [ProtoMember(1)]
    public float A { get; set; }

    public bool Equals(KeyAlpha other)
        => this.A == other.A &&
           this.Time == other.Time;

    public override int GetHashCode() => this.A.GetHashCode() ^
                                         this.Time.GetHashCode();
  }
}
