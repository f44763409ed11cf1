/*
 * Wraps a byte array plus a used length so that byte sequences, such as topic names taken from
 * strings or ZMQ frames, can serve as dictionary keys compared by content. The hash is cached in a
 * field and recomputed by every method that changes the bytes through the class. ByteKeyComparer
 * returns that cached value and hands equality to ByteKey.Equals, which compares only the first
 * size bytes. A key may own a larger array than it uses, so one preallocated instance can be
 * refilled from message after message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ZMQ;

namespace xde.client {
  /// <summary>
  /// Walks only the first size bytes of the buffer; position starts at -1 so the first MoveNext
  /// lands on index 0.
  /// </summary>
  public struct ByteKeyEnumerator : IEnumerator
  {
    public byte[] buffer;
    public int size;

    int position;

    public ByteKeyEnumerator(byte[] data, int _size)
    {
      buffer = data;
      size = _size;
      position = -1;
    }

    //IEnumerator
    public bool MoveNext()
    {
      position++;
      return (position < size);
    }

    //IEnumerator
    public void Reset(){ position = -1; }

    //IEnumerator
    object IEnumerator.Current {
      get { return Current; }
    }

    public byte Current {
      get {
        try {
          return buffer[position];
        }
        catch (IndexOutOfRangeException) {
          throw new InvalidOperationException();
        }
      }
    }
  }

  public class ByteKey : IEnumerable     {

    public byte[] data;
    public int size;
    /// <summary>
    /// Cached result of ComputeHash, -1 when nothing has been hashed yet; after writing into data
    /// directly, call RecomputeHash before using the key in a dictionary.
    /// </summary>
    public int hash;

    public ByteKey(String str) {
        data = Encoding.ASCII.GetBytes(str);
        size = data.Length;
        hash = ComputeHash();
    }

    public ByteKey(ByteKey key) {
      size = key.size;
      data = new byte[size];
      CopyData(key.data, size);
    }

    public ByteKey(int bufsize){
        data = new byte[bufsize];
        size = 0;
        hash = -1;
    }

    public ByteKey() {
      data = null;
      size = 0;
      hash = -1;
    }

    public void SetNewData(byte[] buffer, int s) {
      data = buffer;
      size = s;
      hash = ComputeHash();
    }

    /// <summary>
    /// Throws when s exceeds the existing array length; the array is never grown, so its size must
    /// be chosen up front.
    /// </summary>
    public void CopyData(byte[] buffer, int s) {
      if (Capacity < s) {
        throw new InsufficientMemoryException();
      }

      Buffer.BlockCopy(buffer, 0, data, 0, s);
      size = s;
      hash = ComputeHash();
    }

    public int Capacity{
      get
      {
        return data.Length;
      }
    }

    public override String ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append("(");
      sb.Append(hash);
      sb.Append(")");
      for (int i = 0; i < size; i++) {
        sb.Append(data[i]);
        sb.Append("/");
      }

      return sb.ToString();
    }

    //IEnumerable
    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public ByteKeyEnumerator GetEnumerator()
    {
      return new ByteKeyEnumerator(data, size);
    }

    public bool Equals(ByteKey other)
    {
      if (other.size != size) {
        return false;
      }

      for (int i = 0; i < size; i++) {
        if (data[i] != other.data[i]) {
          return false;
        }
      }

      return true;
    }

    public int ComputeHash() {
      if (data == null) return -1;

      // Example: "ab" gives 5381*33+97 = 177670, then 177670*33+98 = 5863208; longer inputs wrap
      // silently in the default unchecked context.
      int hash = 5381;
      for (int i = 0; i < size; i++) {
        hash = ((hash << 5) + hash) + data[i]; /* hash * 33 + c */
      }

      return hash;
    }

    public void RecomputeHash() {
      hash = ComputeHash();
    }

    public int GetHash() {
      return hash;
    }


    /// <summary>
    /// The size check runs before any copy, so an oversized frame throws and leaves the previous
    /// bytes, size and hash unchanged.
    /// </summary>
    public void ReadMessage(ref Message m) {
      if (Capacity < (int)m.Size) {
        throw new System.InsufficientMemoryException();
      }
      m.GetBytes(data);
      size = (int)m.Size;
      RecomputeHash();
    }

  }

  public class ByteKeyComparer : EqualityComparer<ByteKey>
  {
     public override bool Equals(ByteKey left, ByteKey right)
     {
        // Two nulls count as equal and one null as unequal, so ByteKey.Equals is only reached with
        // two real keys.
        if (left == null || right == null)
        {
            return left == right;
        }
        return left.Equals(right);
     }

     public override int GetHashCode(ByteKey key)
     {
        if (key == null)
            throw new ArgumentNullException("key");

        return key.GetHash();
     }
  }
}
