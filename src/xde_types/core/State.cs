/*
 * Defines joint-state and joint-controller records and, for each, an ISerializer companion that
 * encodes it as an array of fields and decodes it again. Each companion has two parallel paths.
 * The static size, serialize and deserialize work on a byte array at an offset and return a byte
 * count. The instance Write and Read work on a Stream through Registry. On both paths a record
 * becomes an array header holding its field count, followed by the fields in one fixed order, and
 * a nested record counts as one element. The enum companions store each enum as its int through
 * xde_int on the byte path and through Registry's enum helpers on the Stream path.
 */
using System;
using almedor.serialization.msgpack;

namespace xde_types.core
{

    /// <summary>
    /// Encodes joint_state as a two-element array: the positions list, then the velocities list,
    /// each a counted list of doubles. A byte[] passed by value cannot be reallocated here, so dest
    /// must already be large enough; size gives the count for a value whose lists are non-null.
    /// </summary>
    public class xde_joint_state : ISerializer<joint_state>
    {
        /// <summary>
        /// Number of doubles random_value puts in each list, so a random joint state always holds
        /// three positions and three velocities.
        /// </summary>
        private const int RandomListLength = 3;

        /// <summary>
        /// Sums the outer two-field header and each list's own encoded size. It walks the same
        /// header and lists in the same order as serialize. Example: two lists of three doubles
        /// with a fixed double size give headerSize3(2) + 2 × (headerSize3(3) + 3 × one double's
        /// size).
        /// </summary>
        public static int size(ref joint_state _value)
        {
            int total = xsm_headers.headerSize3(2);
            // listSize counts a null list as 0 bytes and an empty list as its header alone.
            total += listSize(_value.positions);
            total += listSize(_value.velocities);
            return total;
        }

        /// <summary>
        /// Writes the header and then both lists, starting at offset. written is a running total,
        /// so each part starts right after the previous one. The return value is the number of
        /// bytes used, which a caller adds to its own offset to place the next value.
        /// </summary>
        public static int serialize(byte[] dest, joint_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 2, offset + written);
            // serializeList reads list.Count directly, so both lists must be non-null on this
            // path.
            written += serializeList(dest, value.positions, offset + written);
            written += serializeList(dest, value.velocities, offset + written);
            return written;
        }

        /// <summary>
        /// Reverses serialize. It reads the header, then decodes both lists in place through ref,
        /// keeping their storage when it is large enough. It returns the bytes consumed. _value
        /// must be non-null because its fields are passed by ref.
        /// </summary>
        public static int deserialize(byte[] src, ref joint_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            // The header's element count lands in fieldCount but is not consulted. The two lists
            // are always read in the fixed order that serialize wrote them.
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            read += deserializeList(src, ref _value.positions, offset + read);
            read += deserializeList(src, ref _value.velocities, offset + read);
            return read;
        }

        /// <summary>
        /// False because each list carries its own length, so two joint states can encode to
        /// different byte counts.
        /// </summary>
        public static bool fixedSize
        {
            get { return false; }
        }

        /// <summary>
        /// Returns empty lists rather than nulls, so serializeList, which reads Count without a
        /// null check, has a list to read, and the default encodes as a header plus two empty-list
        /// headers.
        /// </summary>
        public static joint_state default_value()
        {
            return new joint_state
            {
                positions = new XSMList<double>(),
                velocities = new XSMList<double>()
            };
        }

        /// <summary>
        /// Each call builds new lists of RandomListLength doubles taken from
        /// xde_double.random_value.
        /// </summary>
        public static joint_state random_value()
        {
            joint_state result = new joint_state();
            result.positions = randomList(RandomListLength);
            result.velocities = randomList(RandomListLength);
            return result;
        }

        /// <summary>
        /// The Stream counterpart of serialize writes the same two-element header. It then hands
        /// each list to Registry.Write for XSMList&lt;double&gt;, so the element encoding here
        /// comes from the serializer that Registry holds for that type, not from serializeList.
        /// </summary>
        public void Write(System.IO.Stream dest, joint_state value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<XSMList<double>>(dest, value.positions);
            Registry.Write<XSMList<double>>(dest, value.velocities);
        }

        /// <summary>
        /// Skips the header without checking its count, then lets Registry fill the two lists by
        /// ref in the order Write put them. value must be non-null.
        /// </summary>
        public void Read(System.IO.Stream src, ref joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<XSMList<double>>(src, ref value.positions);
            Registry.Read<XSMList<double>>(src, ref value.velocities);
        }

        /// <summary>
        /// Instance form of default_value, reachable through the ISerializer interface.
        /// </summary>
        public joint_state DefaultValue()
        {
            return default_value();
        }

        /// <summary>
        /// Returns the byte count of one encoded list: an array header sized for Count elements
        /// plus the elements. When the double encoding is fixed-size, the first element's size is
        /// multiplied by Count; for Count 4 that gives headerSize3(4) + 4 × size(list[0]).
        /// Otherwise every element is sized in turn. A null list gives 0, and an empty list gives
        /// only its header.
        /// </summary>
        private static int listSize(XSMList<double> list)
        {
            if (ReferenceEquals(list, null))
            {
                return 0;
            }
            int total = xsm_headers.headerSize3(list.Count);
            if (list.Count > 0)
            {
                if (xde_double.fixedSize)
                {
                    // Copied into a local so it can be passed by ref to xde_double.size.
                    double first = list[0];
                    total += list.Count * xde_double.size(ref first);
                }
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Each element is copied into a local before sizing, for the same by-ref
                        // reason as above.
                        double item = list[i];
                        total += xde_double.size(ref item);
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Writes a header carrying list.Count, then each double in index order at the running
        /// offset. Only the first Count entries are written, whatever the list's capacity. It
        /// returns the header bytes plus the element bytes.
        /// </summary>
        private static int serializeList(byte[] dest, XSMList<double> list, int offset)
        {
            int written = xsm_headers.serializeArrayHeader(dest, list.Count, offset);
            for (int i = 0; i < list.Count; i++)
            {
                written += xde_double.serialize(dest, list[i], offset + written);
            }
            return written;
        }

        /// <summary>
        /// Reads a list header into count and makes the list hold exactly count doubles, then
        /// decodes each one by ref into list.Data. A null list is replaced by a new one with
        /// capacity count and every slot set to the double default. A list with Capacity below
        /// count is grown, and only the slots from the old capacity upward are defaulted. A list
        /// that is already large enough keeps its storage. Example: Capacity 2 and count 5 raise
        /// Capacity to 5 and default slots 2, 3 and 4.
        /// </summary>
        private static int deserializeList(byte[] src, ref XSMList<double> list, int offset)
        {
            int count = 0;
            int read = xsm_headers.deserializeArrayHeader(src, offset, ref count);
            if (ReferenceEquals(list, null))
            {
                // The new list is allocated with capacity count, so the loop below can assign
                // slots 0 to count−1 before Count is set.
                list = new XSMList<double>(count);
                for (int i = 0; i < count; i++)
                {
                    list[i] = xde_double.default_value();
                }
            }
            else if (list.Capacity < count)
            {
                // The old capacity is kept so that only the slots gained by the growth are
                // defaulted; slots below it keep their earlier values until decoding overwrites
                // them.
                int oldCapacity = list.Capacity;
                list.Capacity = count;
                for (int i = oldCapacity; i < count; i++)
                {
                    list[i] = xde_double.default_value();
                }
            }
            // Count is set after any growth, so the list reports exactly the decoded length. With
            // Capacity 8 and count 3, slots 3 to 7 stay allocated but lie beyond Count and are not
            // overwritten.
            list.Count = count;
            for (int i = 0; i < count; i++)
            {
                // Decodes straight into the backing array Data at index i and relies on the steps
                // above to have made room for count entries. read advances by each element's
                // encoded size.
                read += xde_double.deserialize(src, ref list.Data[i], offset + read);
            }
            return read;
        }

        /// <summary>
        /// Creates a list with capacity count and appends count random doubles through Add, so
        /// Count ends equal to count.
        /// </summary>
        private static XSMList<double> randomList(int count)
        {
            XSMList<double> list = new XSMList<double>(count);
            for (int i = 0; i < count; i++)
            {
                list.Add(xde_double.random_value());
            }
            return list;
        }
    }

    /// <summary>
    /// Single-axis joint state holding a position, a velocity and a welded flag, with value
    /// equality over all three.
    /// </summary>
    public class unit_joint_state
    {
        public double position;
        public double velocity;
        public bool welded;

        /// <summary>
        /// Uses double.Equals, under which NaN equals NaN. Operator == below uses the == operator
        /// on doubles, under which NaN equals nothing, so the two can give different answers for a
        /// state holding NaN.
        /// </summary>
        public override bool Equals(object obj)
        {
            // as yields null for an argument of another type, which makes Equals return false.
            unit_joint_state other = obj as unit_joint_state;
            return !ReferenceEquals(other, null)
                && position.Equals(other.position)
                && velocity.Equals(other.velocity)
                && welded.Equals(other.welded);
        }

        /// <summary>
        /// XORs the field hashes, so equal states hash equally. Because XOR ignores order, states
        /// that differ only by swapping position and velocity also share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return position.GetHashCode() ^ velocity.GetHashCode() ^ welded.GetHashCode();
        }

        /// <summary>
        /// Two nulls compare equal and one null does not. Otherwise each field is compared with ==.
        /// </summary>
        public static bool operator ==(unit_joint_state left, unit_joint_state right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            return left.position == right.position
                && left.velocity == right.velocity
                && left.welded == right.welded;
        }

        /// <summary>
        /// Defined as the negation of ==, so the two operators give opposite results for every
        /// pair.
        /// </summary>
        public static bool operator !=(unit_joint_state left, unit_joint_state right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Encodes unit_joint_state as a three-element array of position, velocity and welded. Every
    /// path below uses that order, so changing it on one path alone would shift every later field.
    /// </summary>
    public class xde_unit_joint_state : ISerializer<unit_joint_state>
    {
        /// <summary>
        /// Returns the header for three fields plus each field's encoded size. The fields are
        /// passed by ref to the element sizers, so _value must be non-null.
        /// </summary>
        public static int size(ref unit_joint_state _value)
        {
            return xsm_headers.headerSize3(3)
                + xde_double.size(ref _value.position)
                + xde_double.size(ref _value.velocity)
                + xde_bool.size(ref _value.welded);
        }

        /// <summary>
        /// Each field is written at offset + written, so the header and fields sit back to back.
        /// </summary>
        public static int serialize(byte[] dest, unit_joint_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 3, offset + written);
            written += xde_double.serialize(dest, value.position, offset + written);
            written += xde_double.serialize(dest, value.velocity, offset + written);
            written += xde_bool.serialize(dest, value.welded, offset + written);
            return written;
        }

        /// <summary>
        /// Reads the fields back in the order serialize wrote them. The header count lands in
        /// fieldCount without being checked.
        /// </summary>
        public static int deserialize(byte[] src, ref unit_joint_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            read += xde_double.deserialize(src, ref _value.position, offset + read);
            read += xde_double.deserialize(src, ref _value.velocity, offset + read);
            read += xde_bool.deserialize(src, ref _value.welded, offset + read);
            return read;
        }

        /// <summary>
        /// The three-field header is constant, so the record is fixed-size exactly when both the
        /// double and bool encodings are.
        /// </summary>
        public static bool fixedSize
        {
            get { return xde_double.fixedSize && xde_bool.fixedSize; }
        }

        /// <summary>
        /// Each field takes the default of its element serializer rather than a literal, so the
        /// record default follows those serializers.
        /// </summary>
        public static unit_joint_state default_value()
        {
            return new unit_joint_state
            {
                position = xde_double.default_value(),
                velocity = xde_double.default_value(),
                welded = xde_bool.default_value()
            };
        }

        public static unit_joint_state random_value()
        {
            return new unit_joint_state
            {
                position = xde_double.random_value(),
                velocity = xde_double.random_value(),
                welded = xde_bool.random_value()
            };
        }

        /// <summary>
        /// Stream path: writes the same three-element header, then each field through Registry's
        /// serializer for its type.
        /// </summary>
        public void Write(System.IO.Stream dest, unit_joint_state value)
        {
            xsm_headers.WriteArrayHeader(3, dest);
            Registry.Write<double>(dest, value.position);
            Registry.Write<double>(dest, value.velocity);
            Registry.Write<bool>(dest, value.welded);
        }

        /// <summary>
        /// Skips the header, then fills each field by ref in Write order. value must be non-null.
        /// </summary>
        public void Read(System.IO.Stream src, ref unit_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.position);
            Registry.Read<double>(src, ref value.velocity);
            Registry.Read<bool>(src, ref value.welded);
        }

        public unit_joint_state DefaultValue()
        {
            return default_value();
        }
    }

    /// <summary>
    /// Ball-joint state holding only a Vector3d velocity, with equality delegated to that vector.
    /// </summary>
    public class ball_joint_state
    {
        public xde.unity.math.Vector3d velocity;

        public override bool Equals(object obj)
        {
            ball_joint_state other = obj as ball_joint_state;
            // The cast to object selects the Equals(object) overload on Vector3d.
            return !ReferenceEquals(other, null) && velocity.Equals((object)other.velocity);
        }

        public override int GetHashCode()
        {
            // The hash is the vector's own hash, so it agrees with Equals only as far as
            // Vector3d's Equals and GetHashCode agree.
            return velocity.GetHashCode();
        }

        public static bool operator ==(ball_joint_state left, ball_joint_state right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            // Uses the == that Vector3d defines, not its Equals.
            return left.velocity == right.velocity;
        }

        public static bool operator !=(ball_joint_state left, ball_joint_state right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Encodes ball_joint_state as a one-element array that wraps the velocity. Size, fixed-size
    /// status and the element encoding all defer to xde_vector3d.
    /// </summary>
    public class xde_ball_joint_state : ISerializer<ball_joint_state>
    {
        public static int size(ref ball_joint_state _value)
        {
            // Even a single field gets its own array header, so the size is the header for one
            // element plus the vector's size.
            return xsm_headers.headerSize3(1) + xde_vector3d.size(ref _value.velocity);
        }

        public static int serialize(byte[] dest, ball_joint_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 1, offset + written);
            written += xde_vector3d.serialize(dest, value.velocity, offset + written);
            return written;
        }

        public static int deserialize(byte[] src, ref ball_joint_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            // The header count is read into fieldCount and not consulted; exactly one vector
            // follows.
            read += xde_vector3d.deserialize(src, ref _value.velocity, offset + read);
            return read;
        }

        public static bool fixedSize
        {
            get { return xde_vector3d.fixedSize; }
        }

        public static ball_joint_state default_value()
        {
            return new ball_joint_state { velocity = xde_vector3d.default_value() };
        }

        public static ball_joint_state random_value()
        {
            return new ball_joint_state { velocity = xde_vector3d.random_value() };
        }

        /// <summary>
        /// Writes a one-element header, then sends the vector through Registry's Vector3d
        /// serializer.
        /// </summary>
        public void Write(System.IO.Stream dest, ball_joint_state value)
        {
            xsm_headers.WriteArrayHeader(1, dest);
            Registry.Write<xde.unity.math.Vector3d>(dest, value.velocity);
        }

        public void Read(System.IO.Stream src, ref ball_joint_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<xde.unity.math.Vector3d>(src, ref value.velocity);
        }

        public ball_joint_state DefaultValue()
        {
            return default_value();
        }
    }

    /// <summary>
    /// Friction state holding a desired velocity and an enabled flag, with value equality over
    /// both.
    /// </summary>
    public class dry_friction_state
    {
        public double desired_velocity;
        public bool enabled;

        /// <summary>
        /// double.Equals treats NaN as equal to NaN, unlike the == used in the operator below.
        /// </summary>
        public override bool Equals(object obj)
        {
            dry_friction_state other = obj as dry_friction_state;
            return !ReferenceEquals(other, null)
                && desired_velocity.Equals(other.desired_velocity)
                && enabled.Equals(other.enabled);
        }

        public override int GetHashCode()
        {
            // Hash is the XOR of both field hashes, so equal states always hash equally.
            return desired_velocity.GetHashCode() ^ enabled.GetHashCode();
        }

        public static bool operator ==(dry_friction_state left, dry_friction_state right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            return left.desired_velocity == right.desired_velocity
                && left.enabled == right.enabled;
        }

        public static bool operator !=(dry_friction_state left, dry_friction_state right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Encodes dry_friction_state as a two-element array: desired_velocity, then enabled.
    /// </summary>
    public class xde_dry_friction_state : ISerializer<dry_friction_state>
    {
        public static int size(ref dry_friction_state _value)
        {
            // Returns the header for two fields plus one double and one bool.
            return xsm_headers.headerSize3(2)
                + xde_double.size(ref _value.desired_velocity)
                + xde_bool.size(ref _value.enabled);
        }

        public static int serialize(byte[] dest, dry_friction_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 2, offset + written);
            written += xde_double.serialize(dest, value.desired_velocity, offset + written);
            written += xde_bool.serialize(dest, value.enabled, offset + written);
            return written;
        }

        /// <summary>
        /// Reads the double and then the bool, matching serialize. The header count is not checked.
        /// </summary>
        public static int deserialize(byte[] src, ref dry_friction_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            read += xde_double.deserialize(src, ref _value.desired_velocity, offset + read);
            read += xde_bool.deserialize(src, ref _value.enabled, offset + read);
            return read;
        }

        public static bool fixedSize
        {
            get { return xde_double.fixedSize && xde_bool.fixedSize; }
        }

        public static dry_friction_state default_value()
        {
            return new dry_friction_state
            {
                desired_velocity = xde_double.default_value(),
                enabled = xde_bool.default_value()
            };
        }

        public static dry_friction_state random_value()
        {
            return new dry_friction_state
            {
                desired_velocity = xde_double.random_value(),
                enabled = xde_bool.random_value()
            };
        }

        /// <summary>
        /// Stream path: the same two-element header, then each field through Registry.
        /// </summary>
        public void Write(System.IO.Stream dest, dry_friction_state value)
        {
            xsm_headers.WriteArrayHeader(2, dest);
            Registry.Write<double>(dest, value.desired_velocity);
            Registry.Write<bool>(dest, value.enabled);
        }

        public void Read(System.IO.Stream src, ref dry_friction_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.desired_velocity);
            Registry.Read<bool>(src, ref value.enabled);
        }

        public dry_friction_state DefaultValue()
        {
            return default_value();
        }
    }

    /// <summary>
    /// PD-controller state for one joint: desired position and velocity, the gains Kp and Kd, an
    /// initial desired position and an enabled flag. All six fields take part in equality and
    /// hashing.
    /// </summary>
    public class unit_joint_PD_state
    {
        public double desired_position;
        public double desired_velocity;
        public double Kp;
        public double Kd;
        public double initial_desired_position;
        public bool enabled;

        /// <summary>
        /// As in the other records, Equals uses double.Equals (NaN equals NaN) while operator ==
        /// uses the == operator on doubles (NaN equals nothing).
        /// </summary>
        public override bool Equals(object obj)
        {
            unit_joint_PD_state other = obj as unit_joint_PD_state;
            return !ReferenceEquals(other, null)
                && desired_position.Equals(other.desired_position)
                && desired_velocity.Equals(other.desired_velocity)
                && Kp.Equals(other.Kp)
                && Kd.Equals(other.Kd)
                && initial_desired_position.Equals(other.initial_desired_position)
                && enabled.Equals(other.enabled);
        }

        public override int GetHashCode()
        {
            // XOR of all six field hashes. Equal states always match, but any two fields holding
            // swapped values leave the hash unchanged.
            return desired_position.GetHashCode() ^ desired_velocity.GetHashCode()
                ^ Kp.GetHashCode() ^ Kd.GetHashCode()
                ^ initial_desired_position.GetHashCode() ^ enabled.GetHashCode();
        }

        public static bool operator ==(unit_joint_PD_state left, unit_joint_PD_state right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            return left.desired_position == right.desired_position
                && left.desired_velocity == right.desired_velocity
                && left.Kp == right.Kp
                && left.Kd == right.Kd
                && left.initial_desired_position == right.initial_desired_position
                && left.enabled == right.enabled;
        }

        public static bool operator !=(unit_joint_PD_state left, unit_joint_PD_state right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Encodes unit_joint_PD_state as a six-element array. Every path writes and reads
    /// desired_position, desired_velocity, Kp, Kd, initial_desired_position and enabled in that
    /// order.
    /// </summary>
    public class xde_unit_joint_PD_state : ISerializer<unit_joint_PD_state>
    {
        public static int size(ref unit_joint_PD_state _value)
        {
            // Returns the header for six fields plus five doubles and one bool.
            return xsm_headers.headerSize3(6)
                + xde_double.size(ref _value.desired_position)
                + xde_double.size(ref _value.desired_velocity)
                + xde_double.size(ref _value.Kp)
                + xde_double.size(ref _value.Kd)
                + xde_double.size(ref _value.initial_desired_position)
                + xde_bool.size(ref _value.enabled);
        }

        /// <summary>
        /// Six sequential writes at the running offset. The returned total is what the enclosing
        /// PID serializer adds to place its next field.
        /// </summary>
        public static int serialize(byte[] dest, unit_joint_PD_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 6, offset + written);
            written += xde_double.serialize(dest, value.desired_position, offset + written);
            written += xde_double.serialize(dest, value.desired_velocity, offset + written);
            written += xde_double.serialize(dest, value.Kp, offset + written);
            written += xde_double.serialize(dest, value.Kd, offset + written);
            written += xde_double.serialize(dest, value.initial_desired_position, offset + written);
            written += xde_bool.serialize(dest, value.enabled, offset + written);
            return written;
        }

        /// <summary>
        /// Reads the six fields in order into an existing instance. The nested call from the PID
        /// deserializer relies on this, so _value must be non-null.
        /// </summary>
        public static int deserialize(byte[] src, ref unit_joint_PD_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            read += xde_double.deserialize(src, ref _value.desired_position, offset + read);
            read += xde_double.deserialize(src, ref _value.desired_velocity, offset + read);
            read += xde_double.deserialize(src, ref _value.Kp, offset + read);
            read += xde_double.deserialize(src, ref _value.Kd, offset + read);
            read += xde_double.deserialize(src, ref _value.initial_desired_position, offset + read);
            read += xde_bool.deserialize(src, ref _value.enabled, offset + read);
            return read;
        }

        /// <summary>
        /// The six-field header is constant, so the record is fixed-size when both the double and
        /// bool encodings are.
        /// </summary>
        public static bool fixedSize
        {
            get { return xde_double.fixedSize && xde_bool.fixedSize; }
        }

        public static unit_joint_PD_state default_value()
        {
            return new unit_joint_PD_state
            {
                desired_position = xde_double.default_value(),
                desired_velocity = xde_double.default_value(),
                Kp = xde_double.default_value(),
                Kd = xde_double.default_value(),
                initial_desired_position = xde_double.default_value(),
                enabled = xde_bool.default_value()
            };
        }

        public static unit_joint_PD_state random_value()
        {
            return new unit_joint_PD_state
            {
                desired_position = xde_double.random_value(),
                desired_velocity = xde_double.random_value(),
                Kp = xde_double.random_value(),
                Kd = xde_double.random_value(),
                initial_desired_position = xde_double.random_value(),
                enabled = xde_bool.random_value()
            };
        }

        /// <summary>
        /// Stream path: writes the six-element header, then each field through Registry in the same
        /// order as serialize.
        /// </summary>
        public void Write(System.IO.Stream dest, unit_joint_PD_state value)
        {
            xsm_headers.WriteArrayHeader(6, dest);
            Registry.Write<double>(dest, value.desired_position);
            Registry.Write<double>(dest, value.desired_velocity);
            Registry.Write<double>(dest, value.Kp);
            Registry.Write<double>(dest, value.Kd);
            Registry.Write<double>(dest, value.initial_desired_position);
            Registry.Write<bool>(dest, value.enabled);
        }

        public void Read(System.IO.Stream src, ref unit_joint_PD_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            Registry.Read<double>(src, ref value.desired_position);
            Registry.Read<double>(src, ref value.desired_velocity);
            Registry.Read<double>(src, ref value.Kp);
            Registry.Read<double>(src, ref value.Kd);
            Registry.Read<double>(src, ref value.initial_desired_position);
            Registry.Read<bool>(src, ref value.enabled);
        }

        public unit_joint_PD_state DefaultValue()
        {
            return default_value();
        }
    }

    /// <summary>
    /// PID-controller state: a nested PD state plus an integral gain, an enable flag for the
    /// integral and the accumulated integral term.
    /// </summary>
    public class unit_joint_PID_state
    {
        public unit_joint_PD_state PD_state;
        public double Ki;
        public bool enable_integral;
        public double integral_term;

        /// <summary>
        /// Calls through this instance's PD_state, so it must be non-null. A null other.PD_state
        /// makes the PD Equals return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            unit_joint_PID_state other = obj as unit_joint_PID_state;
            return !ReferenceEquals(other, null)
                && PD_state.Equals((object)other.PD_state)
                && Ki.Equals(other.Ki)
                && enable_integral.Equals(other.enable_integral)
                && integral_term.Equals(other.integral_term);
        }

        /// <summary>
        /// Also calls PD_state.GetHashCode, so PD_state must be non-null. The PD hash is XORed with
        /// the three scalar hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return PD_state.GetHashCode() ^ Ki.GetHashCode()
                ^ enable_integral.GetHashCode() ^ integral_term.GetHashCode();
        }

        public static bool operator ==(unit_joint_PID_state left, unit_joint_PID_state right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            if (ReferenceEquals(right, null))
            {
                return false;
            }
            // Compares PD_state with the PD == operator, which accepts null on either side. This
            // path therefore also works when a PD_state is null.
            return left.PD_state == right.PD_state
                && left.Ki == right.Ki
                && left.enable_integral == right.enable_integral
                && left.integral_term == right.integral_term;
        }

        public static bool operator !=(unit_joint_PID_state left, unit_joint_PID_state right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Encodes unit_joint_PID_state as a four-element array whose first element is the whole PD
    /// state, itself a six-element array.
    /// </summary>
    public class xde_unit_joint_PID_state : ISerializer<unit_joint_PID_state>
    {
        /// <summary>
        /// The sizes nest: headerSize3(4) + [headerSize3(6) + five doubles + one bool] + Ki +
        /// enable_integral + integral_term. That totals two headers, seven doubles and two bools.
        /// </summary>
        public static int size(ref unit_joint_PID_state _value)
        {
            return xsm_headers.headerSize3(4)
                + xde_unit_joint_PD_state.size(ref _value.PD_state)
                + xde_double.size(ref _value.Ki)
                + xde_bool.size(ref _value.enable_integral)
                + xde_double.size(ref _value.integral_term);
        }

        public static int serialize(byte[] dest, unit_joint_PID_state value, int offset)
        {
            int written = 0;
            written += xsm_headers.serializeArrayHeader(dest, 4, offset + written);
            // The nested serializer returns its own byte count, which advances written past the
            // whole PD sub-array.
            written += xde_unit_joint_PD_state.serialize(dest, value.PD_state, offset + written);
            written += xde_double.serialize(dest, value.Ki, offset + written);
            written += xde_bool.serialize(dest, value.enable_integral, offset + written);
            written += xde_double.serialize(dest, value.integral_term, offset + written);
            return written;
        }

        public static int deserialize(byte[] src, ref unit_joint_PID_state _value, int offset)
        {
            int read = 0;
            int fieldCount = 0;
            read += xsm_headers.deserializeArrayHeader(src, offset + read, ref fieldCount);
            // Passes PD_state by ref, so the nested deserializer fills the existing PD object; it
            // must already be non-null.
            read += xde_unit_joint_PD_state.deserialize(src, ref _value.PD_state, offset + read);
            read += xde_double.deserialize(src, ref _value.Ki, offset + read);
            read += xde_bool.deserialize(src, ref _value.enable_integral, offset + read);
            read += xde_double.deserialize(src, ref _value.integral_term, offset + read);
            return read;
        }

        /// <summary>
        /// Fixed-size only when the nested PD state and both the double and bool encodings are
        /// fixed-size.
        /// </summary>
        public static bool fixedSize
        {
            get
            {
                return xde_unit_joint_PD_state.fixedSize
                    && xde_double.fixedSize
                    && xde_bool.fixedSize;
            }
        }

        /// <summary>
        /// Builds a fresh nested PD default, so each default PID state owns its own PD object.
        /// </summary>
        public static unit_joint_PID_state default_value()
        {
            return new unit_joint_PID_state
            {
                PD_state = xde_unit_joint_PD_state.default_value(),
                Ki = xde_double.default_value(),
                enable_integral = xde_bool.default_value(),
                integral_term = xde_double.default_value()
            };
        }

        public static unit_joint_PID_state random_value()
        {
            return new unit_joint_PID_state
            {
                PD_state = xde_unit_joint_PD_state.random_value(),
                Ki = xde_double.random_value(),
                enable_integral = xde_bool.random_value(),
                integral_term = xde_double.random_value()
            };
        }

        public void Write(System.IO.Stream dest, unit_joint_PID_state value)
        {
            xsm_headers.WriteArrayHeader(4, dest);
            // The nested state goes through Registry's entry for unit_joint_PD_state, not through
            // xde_unit_joint_PD_state directly.
            Registry.Write<unit_joint_PD_state>(dest, value.PD_state);
            Registry.Write<double>(dest, value.Ki);
            Registry.Write<bool>(dest, value.enable_integral);
            Registry.Write<double>(dest, value.integral_term);
        }

        public void Read(System.IO.Stream src, ref unit_joint_PID_state value)
        {
            xsm_headers.ReadArrayHeader(src);
            // Registry fills value.PD_state by ref, so the nested object must exist before Read is
            // called.
            Registry.Read<unit_joint_PD_state>(src, ref value.PD_state);
            Registry.Read<double>(src, ref value.Ki);
            Registry.Read<bool>(src, ref value.enable_integral);
            Registry.Read<double>(src, ref value.integral_term);
        }

        public unit_joint_PID_state DefaultValue()
        {
            return default_value();
        }
    }

    /// <summary>
    /// Encodes persistence_mode as its underlying int through xde_int on the byte path. The Stream
    /// path goes through Registry.WriteEnum and ReadEnum instead.
    /// </summary>
    public class xde_persistence_mode : ISerializer<persistence_mode>
    {
        public static int size(ref persistence_mode value)
        {
            // The enum is cast to int and stored in a local because xde_int.size takes a ref int.
            int raw = (int)value;
            return xde_int.size(ref raw);
        }

        public static bool fixedSize
        {
            get { return xde_int.fixedSize; }
        }

        public static int serialize(byte[] dest, persistence_mode value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref persistence_mode value, int offset)
        {
            int raw = 0;
            int read = xde_int.deserialize(src, ref raw, offset);
            // The cast back applies no range check, so an int that matches no member still becomes
            // a persistence_mode value.
            value = (persistence_mode)raw;
            return read;
        }

        public void Write(System.IO.Stream dest, persistence_mode value)
        {
            Registry.WriteEnum<persistence_mode>(dest, value);
        }

        public void Read(System.IO.Stream src, ref persistence_mode value)
        {
            Registry.ReadEnum<persistence_mode>(src, ref value);
        }

        public persistence_mode DefaultValue()
        {
            return default_value();
        }

        public static persistence_mode default_value()
        {
            return persistence_mode.FILE;
        }

        /// <summary>
        /// Returns the same member on every call, so random instances always carry RAM while the
        /// default is FILE.
        /// </summary>
        public static persistence_mode random_value()
        {
            return persistence_mode.RAM;
        }
    }

    /// <summary>
    /// Uses the same int-backed scheme as xde_persistence_mode, applied to collision_solver.
    /// </summary>
    public class xde_collision_solver : ISerializer<collision_solver>
    {
        public static int size(ref collision_solver value)
        {
            int raw = (int)value;
            return xde_int.size(ref raw);
        }

        public static bool fixedSize
        {
            get { return xde_int.fixedSize; }
        }

        public static int serialize(byte[] dest, collision_solver value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref collision_solver value, int offset)
        {
            int raw = 0;
            int read = xde_int.deserialize(src, ref raw, offset);
            // Any decoded int is cast through unchecked, including values that match no defined
            // member.
            value = (collision_solver)raw;
            return read;
        }

        public void Write(System.IO.Stream dest, collision_solver value)
        {
            Registry.WriteEnum<collision_solver>(dest, value);
        }

        public void Read(System.IO.Stream src, ref collision_solver value)
        {
            Registry.ReadEnum<collision_solver>(src, ref value);
        }

        public collision_solver DefaultValue()
        {
            return default_value();
        }

        public static collision_solver default_value()
        {
            return collision_solver.LMD;
        }

        /// <summary>
        /// Returns the same member on every call: CDDIF, where the default is LMD.
        /// </summary>
        public static collision_solver random_value()
        {
            return collision_solver.CDDIF;
        }
    }

    /// <summary>
    /// Uses the same int-backed scheme, applied to gvm_evolution.
    /// </summary>
    public class xde_gvm_evolution : ISerializer<gvm_evolution>
    {
        public static int size(ref gvm_evolution value)
        {
            int raw = (int)value;
            return xde_int.size(ref raw);
        }

        public static bool fixedSize
        {
            get { return xde_int.fixedSize; }
        }

        public static int serialize(byte[] dest, gvm_evolution value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref gvm_evolution value, int offset)
        {
            int raw = 0;
            int read = xde_int.deserialize(src, ref raw, offset);
            value = (gvm_evolution)raw;
            return read;
        }

        public void Write(System.IO.Stream dest, gvm_evolution value)
        {
            Registry.WriteEnum<gvm_evolution>(dest, value);
        }

        public void Read(System.IO.Stream src, ref gvm_evolution value)
        {
            Registry.ReadEnum<gvm_evolution>(src, ref value);
        }

        public gvm_evolution DefaultValue()
        {
            return default_value();
        }

        public static gvm_evolution default_value()
        {
            return gvm_evolution.Dynamic;
        }

        /// <summary>
        /// Returns the same member on every call: QuasiStatic, where the default is Dynamic.
        /// </summary>
        public static gvm_evolution random_value()
        {
            return gvm_evolution.QuasiStatic;
        }
    }

    /// <summary>
    /// Uses the same int-backed scheme, applied to contact_type.
    /// </summary>
    public class xde_contact_type : ISerializer<contact_type>
    {
        public static int size(ref contact_type value)
        {
            int raw = (int)value;
            return xde_int.size(ref raw);
        }

        public static bool fixedSize
        {
            get { return xde_int.fixedSize; }
        }

        public static int serialize(byte[] dest, contact_type value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref contact_type value, int offset)
        {
            int raw = 0;
            int read = xde_int.deserialize(src, ref raw, offset);
            value = (contact_type)raw;
            return read;
        }

        public void Write(System.IO.Stream dest, contact_type value)
        {
            Registry.WriteEnum<contact_type>(dest, value);
        }

        public void Read(System.IO.Stream src, ref contact_type value)
        {
            Registry.ReadEnum<contact_type>(src, ref value);
        }

        public contact_type DefaultValue()
        {
            return default_value();
        }

        public static contact_type default_value()
        {
            return contact_type.Signorini;
        }

        /// <summary>
        /// Returns the same member on every call: Coulomb, where the default is Signorini.
        /// </summary>
        public static contact_type random_value()
        {
            return contact_type.Coulomb;
        }
    }

    /// <summary>
    /// Uses the same int-backed scheme, applied to performance_timer_data.
    /// </summary>
    public class xde_performance_timer_data : ISerializer<performance_timer_data>
    {
        public static int size(ref performance_timer_data value)
        {
            int raw = (int)value;
            return xde_int.size(ref raw);
        }

        public static bool fixedSize
        {
            get { return xde_int.fixedSize; }
        }

        public static int serialize(byte[] dest, performance_timer_data value, int offset)
        {
            return xde_int.serialize(dest, (int)value, offset);
        }

        public static int deserialize(byte[] src, ref performance_timer_data value, int offset)
        {
            int raw = 0;
            int read = xde_int.deserialize(src, ref raw, offset);
            // As with the other enums, any decoded int is accepted by the cast.
            value = (performance_timer_data)raw;
            return read;
        }

        public void Write(System.IO.Stream dest, performance_timer_data value)
        {
            Registry.WriteEnum<performance_timer_data>(dest, value);
        }

        public void Read(System.IO.Stream src, ref performance_timer_data value)
        {
            Registry.ReadEnum<performance_timer_data>(src, ref value);
        }

        public performance_timer_data DefaultValue()
        {
            return default_value();
        }

        public static performance_timer_data default_value()
        {
            return performance_timer_data.TIME_STEP;
        }

        /// <summary>
        /// Returns the same member on every call: CD_TIME, where the default is TIME_STEP.
        /// </summary>
        public static performance_timer_data random_value()
        {
            return performance_timer_data.CD_TIME;
        }
    }
}
