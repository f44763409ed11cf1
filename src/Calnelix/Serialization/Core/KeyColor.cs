/*
 * Animation key holding an RGB color at its inherited Time. Equals compares the three channels and
 * Time with exact float equality, and GetHashCode XORs the same four hashes, so equal keys hash
 * alike.
 */
using System;
using ProtoBuf;

namespace Calnelix.Serialization.Core
{
  [ProtoContract]
  public class KeyColor : KeyBase, IEquatable<KeyColor>
  {
    /// <summary>
    /// Initialized to a ColorRGB because Equals and GetHashCode read its channels directly.
    /// </summary>
    [ProtoMember(1)]
    public ColorRGB KeyColorRGB { get; set; } = new ColorRGB();

    public bool Equals(KeyColor other)
    => this.KeyColorRGB.R == other.KeyColorRGB.R && 
       this.KeyColorRGB.G == other.KeyColorRGB.G &&
       this.KeyColorRGB.B == other.KeyColorRGB.B &&
       this.Time          == other.Time;
    public override int GetHashCode() => this.KeyColorRGB.R.GetHashCode() ^
                                         this.KeyColorRGB.G.GetHashCode() ^
                                         this.KeyColorRGB.B.GetHashCode() ^
                                         this.Time         .GetHashCode();
  }
}
