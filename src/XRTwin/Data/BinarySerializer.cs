/*
 * Turns a tree of entities into the chunked binary .xrdata layout. The file starts with a 10-byte
 * header: a 4-byte size of the chunk data, then major, minor and build as ushorts, followed by one
 * chunk tree per child of the root. SerializeScene hands each top-level entity to SerializeEntity,
 * which wraps every behaviour chunk built by SerializeObject. SerializeObject reads the attributed
 * fields of an object and sends each value through the object-taking CreateFieldChunk, which picks
 * a typed SerializeField overload, SerializeEnum, SerializeArray or a nested object.
 * CreateEmptyXRData writes a header-only file, and SerializeMetadata later writes a metadata chunk
 * after the data model and rewrites the version bytes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using XRTwin.Data.Binary;

namespace XRTwin.Data
{
    public static class BinarySerializer
    {
        /// <summary>
        /// Maps a CLR type to the field tag stored in a chunk header. The checks run in order, so
        /// string is tagged STRING before the array or IList tests can match. Any type that matches
        /// nothing else is tagged OBJECT. Arrays and lists recurse on their element type to pick a
        /// fixed or dynamic variant.
        /// </summary>
        public static FieldSpecialHeader.FieldType GetFieldType(Type p_type)
        {
            // Simple values
            if (p_type == typeof(ushort)) return FieldSpecialHeader.FieldType.USHORT;
            else if (p_type == typeof(short)) return FieldSpecialHeader.FieldType.SHORT;
            else if (p_type == typeof(uint)) return FieldSpecialHeader.FieldType.UINT;
            else if (p_type == typeof(int)) return FieldSpecialHeader.FieldType.INT;
            else if (p_type == typeof(float)) return FieldSpecialHeader.FieldType.FLOAT;
            else if (p_type == typeof(string)) return FieldSpecialHeader.FieldType.STRING;
            // Compound values
            else if (p_type == typeof(Vector3)) return FieldSpecialHeader.FieldType.VECTOR3;
            else if (p_type == typeof(Color)) return FieldSpecialHeader.FieldType.COLOR;
            else if (p_type == typeof(bool)) return FieldSpecialHeader.FieldType.BOOLEAN;
            else if (p_type == typeof(Shape)) return FieldSpecialHeader.FieldType.SHAPE;
            // Enum
            else if (p_type.IsEnum) return FieldSpecialHeader.FieldType.ENUM;
            // antoher ones
            else if (p_type == typeof(ulong)) return FieldSpecialHeader.FieldType.ULONG;
            else if (p_type == typeof(DateTime)) return FieldSpecialHeader.FieldType.DATETIME;
            // Array or Collections
            else if (p_type.IsArray)
            {
                // A size of 0 from GetTypeSize marks a variable-size element. Each such element
                // then becomes its own nested chunk instead of a slot in one flat byte block.
                return FieldSpecialHeader.GetTypeSize(GetFieldType(p_type.GetElementType())) == 0
                    ? FieldSpecialHeader.FieldType.DYNAMIC_ARRAY
                    : FieldSpecialHeader.FieldType.FIXED_ARRAY;
            }
            else if (p_type.GetInterface("IList") != null)
            {
                // Takes the first generic argument as the element type, so this branch expects a
                // generic list such as List<T>.
                return FieldSpecialHeader.GetTypeSize(GetFieldType(p_type.GetGenericArguments()[0])) == 0
                    ? FieldSpecialHeader.FieldType.DYNAMIC_COLLECTION
                    : FieldSpecialHeader.FieldType.FIXED_COLLECTION;
            }
            // Object
            else return FieldSpecialHeader.FieldType.OBJECT;
        }

        /// <summary>
        /// Builds a FIELD chunk whose content is the raw value bytes. The FieldSpecialHeader
        /// carries the type tag and the binary id that identify the field.
        /// </summary>
        private static DataChunk CreateFieldChunk(int p_id, FieldSpecialHeader.FieldType p_type, byte[] p_rawValue) =>
            new(ChunkHeader.ChunkType.FIELD, p_rawValue)
            {
                SpecialHeader = new FieldSpecialHeader(p_type, p_id)
            };

        /// <summary>
        /// BitConverter writes in the platform byte order, 2 bytes for a short.
        /// </summary>
        private static DataChunk SerializeField(int p_id, short p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.SHORT, BitConverter.GetBytes(p_value));

        private static DataChunk SerializeField(int p_id, int p_value)
        {
            // Both bounds are exclusive, so only values from -32767 to 32766 are narrowed to a
            // 2-byte SHORT. For example, 1000 becomes SHORT, while 32767 and 40000 stay a 4-byte
            // INT.
            return p_value is > short.MinValue and < short.MaxValue
                ? SerializeField(p_id, (short)p_value)
                : CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.INT, BitConverter.GetBytes(p_value));
        }

        private static DataChunk SerializeField(int p_id, ushort p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.USHORT, BitConverter.GetBytes(p_value));

        private static DataChunk SerializeField(int p_id, uint p_value)
        {
            // The bound is inclusive: 65535 is written as a 2-byte USHORT, and 65536 as a 4-byte
            // UINT.
            return p_value <= ushort.MaxValue
                ? SerializeField(p_id, (ushort)p_value)
                : CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.UINT, BitConverter.GetBytes(p_value));
        }

        private static DataChunk SerializeField(int p_id, float p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.FLOAT, BitConverter.GetBytes(p_value));

        /// <summary>
        /// A ulong is never narrowed and always takes 8 bytes.
        /// </summary>
        private static DataChunk SerializeField(int p_id, ulong p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.ULONG, BitConverter.GetBytes(p_value));

        private static DataChunk SerializeField(int p_id, string p_value)
        {
            // A string with a character above 255 is written as UTF8_STRING. Otherwise each char is
            // one byte, so the byte count equals the char count, with no length prefix or
            // terminator in the content.
            if (p_value.Any(c => c > 255))
                return CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.UTF8_STRING, Encoding.UTF8.GetBytes(p_value));
            // A null string never gets here, because the object-taking CreateFieldChunk returns
            // null first.
            char[] valueCharArray = p_value.ToCharArray();
            byte[] byteValue = new byte[p_value.Length];

            // Every char is at most 255 at this point, so the byte cast keeps its value. For
            // example, 'é' (233) becomes the single byte 233.
            for (int i = 0; i < p_value.Length; i++)
                byteValue[i] = (byte)valueCharArray[i];

            return CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.STRING, byteValue);
        }

        private static DataChunk SerializeField(int p_id, Vector3 p_value)
        {
            // 12 bytes laid out as x, y, z at offsets 0, 4 and 8.
            byte[] byteValue = new byte[3 * sizeof(float)];
            BitConverter.GetBytes(p_value.x).CopyTo(byteValue, 0);
            BitConverter.GetBytes(p_value.y).CopyTo(byteValue, 4);
            BitConverter.GetBytes(p_value.z).CopyTo(byteValue, 8);
            return new DataChunk(ChunkHeader.ChunkType.FIELD, byteValue)
            {
                SpecialHeader = new FieldSpecialHeader(FieldSpecialHeader.FieldType.VECTOR3, p_id)
            };
        }

        private static DataChunk SerializeField(int p_id, Color p_value)
        {
            // 16 bytes laid out as r, g, b, a at offsets 0, 4, 8 and 12.
            byte[] byteValue = new byte[4 * sizeof(float)];
            BitConverter.GetBytes(p_value.r).CopyTo(byteValue, 0);
            BitConverter.GetBytes(p_value.g).CopyTo(byteValue, 4);
            BitConverter.GetBytes(p_value.b).CopyTo(byteValue, 8);
            BitConverter.GetBytes(p_value.a).CopyTo(byteValue, 12);

            return new DataChunk(ChunkHeader.ChunkType.FIELD, byteValue.ToArray())
            {
                SpecialHeader = new FieldSpecialHeader(FieldSpecialHeader.FieldType.COLOR, p_id)
            };
        }

        /// <summary>
        /// BitConverter.GetBytes(bool) yields a single byte.
        /// </summary>
        private static DataChunk SerializeField(int p_id, bool p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.BOOLEAN, BitConverter.GetBytes(p_value));

        /// <summary>
        /// Only the underlying value is stored, as a 4-byte int, and not the enum type. Values
        /// outside the int range, possible with uint- or long-based enums, make Convert.ToInt32
        /// throw OverflowException.
        /// </summary>
        private static DataChunk SerializeEnum(int p_id, Enum p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.ENUM, BitConverter.GetBytes(Convert.ToInt32(p_value)));

        private static DataChunk SerializeField(int p_id, Shape p_shape)
        {
            /* Shape Serialization structure
             * [shape type]     - uint (4 bytes)
             * [shape id]       - uint (4 bytes)
             * [center xyz]     - float array (12 bytes)
             * [axis xyz]       - float array (12 bytes)
             * [radius]         - float (4 bytes)
             * [line count]     - int (4 bytes)
             * [lines vector3s] - Vector3**line count each (float array - 12 bytes each vec3)
            */

            int rawDataSize = 4 + 4 + 12 + 12 + 4 + 4 + (p_shape.lines.Length * (4 * 3));
            // The fixed part takes 40 bytes, and each line adds 12. A shape with 3 lines therefore
            // needs 40 + 36 = 76 bytes.
            byte[] rawData = new byte[rawDataSize];

            // The shape type is stored through a uint cast, at offset 0.
            BitConverter.GetBytes((uint)p_shape.type).CopyTo(rawData, 0);
            BitConverter.GetBytes(p_shape.id).CopyTo(rawData, 4);

            BitConverter.GetBytes(p_shape.center.x).CopyTo(rawData, 8);
            BitConverter.GetBytes(p_shape.center.y).CopyTo(rawData, 12);
            BitConverter.GetBytes(p_shape.center.z).CopyTo(rawData, 16);

            BitConverter.GetBytes(p_shape.axis.x).CopyTo(rawData, 20);
            BitConverter.GetBytes(p_shape.axis.y).CopyTo(rawData, 24);
            BitConverter.GetBytes(p_shape.axis.z).CopyTo(rawData, 28);

            BitConverter.GetBytes(p_shape.radius).CopyTo(rawData, 32);

            // The line count is written as an int, so a reader knows how many 12-byte vectors
            // follow.
            BitConverter.GetBytes(p_shape.lines.Length).CopyTo(rawData, 36);

            // The vectors start right after the 40-byte fixed part and advance 12 bytes each.
            int start = 40;
            foreach (Vector3 vec3 in p_shape.lines)
            {
                BitConverter.GetBytes(vec3.x).CopyTo(rawData, start);
                BitConverter.GetBytes(vec3.y).CopyTo(rawData, start + 4);
                BitConverter.GetBytes(vec3.z).CopyTo(rawData, start + 8);
                start += 12;
            }

            // Checks that the write cursor ended exactly at the computed size, so the layout above
            // and the size formula stay in step.
            if(start != rawDataSize) throw new Exception($"Different size expected ({rawDataSize}) and obtained ({start}).");

            return CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.SHAPE, rawData);
        }

        /// <summary>
        /// Stores Ticks as 8 bytes; the DateTime Kind (UTC, local or unspecified) is not written.
        /// </summary>
        private static DataChunk SerializeField(int p_id, DateTime p_value) =>
            CreateFieldChunk(p_id, FieldSpecialHeader.FieldType.DATETIME, BitConverter.GetBytes(p_value.Ticks));

        /// <summary>
        /// Dispatches a boxed value to the encoder for its runtime type.
        /// </summary>
        private static DataChunk CreateFieldChunk(object p_value, int p_binaryId, bool p_inArray = false)
        {
            // Callers treat null as no chunk. SerializeObject logs a warning and skips the field,
            // and SerializeArray leaves the slot empty.
            if (p_value == null) return null; // No field to be added

            Type type = p_value.GetType();
            // && binds tighter than ||, so this branch takes non-enum value types, strings and
            // Shape.
            if (type.IsValueType && !type.IsEnum || type == typeof(string) || type == typeof(Shape))
            {
                // dynamic resolves the overload from the runtime type. For example, a boxed int
                // goes to SerializeField(int, int) and may be narrowed to SHORT. A value type with
                // no matching overload makes the runtime binder throw.
                return SerializeField(p_binaryId, (dynamic)p_value); // Serializers for all basic types
            }
            else if (type.IsEnum)
            {
                Enum realValue = p_value as Enum;
                return SerializeEnum(p_binaryId, realValue);
            }
            else if (type.IsArray)
            {
                var realValue = p_value as Array;
                return SerializeArray(p_binaryId, realValue);
            }
            else if (type.GetInterface("IList") != null)
            {
                // The list is copied into a typed array of its first generic argument, so
                // SerializeArray can handle it. The true flag switches the tag to a collection
                // variant.
                var realValue = p_value as IList;
                var arrayValue = Array.CreateInstance(
                    type.GetGenericArguments()[0], realValue.Count);
                realValue.CopyTo(arrayValue, 0);
                return SerializeArray(p_binaryId, arrayValue, true);
            }
            else
            {
                // Any other value becomes a nested OBJECT field chunk with its own attributed
                // fields.
                return SerializeObject(p_value, ChunkHeader.ChunkType.FIELD, p_binaryId);
            }
        }

        /// <summary>
        /// Fixed-size elements are packed into the chunk content: with N elements of size S, the
        /// content is N*S bytes and element i starts at offset i*S. Variable-size elements leave
        /// the content empty and are attached as nested chunks instead.
        /// </summary>
        private static DataChunk SerializeArray(int p_binaryId, Array p_array, bool p_isCollection = false)
        {
            int typeSize = FieldSpecialHeader.GetTypeSize(GetFieldType(p_array.GetType().GetElementType()));
            FieldSpecialHeader fieldSpec = new FieldSpecialHeader(
                p_isCollection
                    ? typeSize == 0
                        ? FieldSpecialHeader.FieldType.DYNAMIC_COLLECTION
                        : FieldSpecialHeader.FieldType.FIXED_COLLECTION
                    : typeSize == 0
                        ? FieldSpecialHeader.FieldType.DYNAMIC_ARRAY
                        : FieldSpecialHeader.FieldType.FIXED_ARRAY,
                p_binaryId);

            byte[] listRawValue = new byte[p_array.Length * typeSize];
            int listValueIndex = 0;
            DataChunk resultChunk = new DataChunk(ChunkHeader.ChunkType.FIELD, listRawValue)
            {
                SpecialHeader = fieldSpec
            };
            foreach (var value in p_array)
            {
                // A null element returns null here. Its slot is left zeroed for fixed-size
                // elements, and no nested chunk is added for dynamic ones.
                DataChunk nestChunk = CreateFieldChunk(value, p_binaryId, true);
                if (nestChunk == null)
                {
                    // Advancing by typeSize keeps later elements at their fixed offsets. With
                    // dynamic elements typeSize is 0, so this has no effect.
                    listValueIndex += typeSize;
                    continue;
                }
                if (typeSize != 0)
                {
                    // Only the element's content is copied, not its header. That content must fit
                    // in its slot.
                    nestChunk.Content.CopyTo(resultChunk.Content, listValueIndex);
                    listValueIndex += typeSize;
                }
                else
                    resultChunk.AddNestedChunk(nestChunk);
            }
            return resultChunk;
        }

        /// <summary>
        /// Without arguments this builds a BEHAVIOUR chunk with no content. Only FIELD chunks get a
        /// header here; for other chunk types the caller sets one. Each attributed field becomes a
        /// nested chunk keyed by its BinaryField Id.
        /// </summary>
        private static DataChunk SerializeObject(object p_object, ChunkHeader.ChunkType p_chunkType = ChunkHeader.ChunkType.BEHAVIOUR, int p_binaryId = 0)
        {
            DataChunk resultChunk = new DataChunk(p_chunkType, null);
            if (p_chunkType == ChunkHeader.ChunkType.FIELD)
                resultChunk.SpecialHeader = new FieldSpecialHeader(FieldSpecialHeader.FieldType.OBJECT, p_binaryId);
            foreach (var fieldType in BinaryDeserializer.GetFieldsAttributes(p_object.GetType()))
            {
                FieldInfo fieldInfo = fieldType.Item1;
                BinaryField binaryField = fieldType.Item2;
                object fieldValue = fieldInfo.GetValue(p_object);
                DataChunk fieldChunk = CreateFieldChunk(fieldValue, binaryField.Id);
                if (fieldChunk == null)
                {
                    // Only a null field value reaches this branch. The field is left out of the
                    // chunk rather than stored empty.
                    Debug.LogWarning($"Failed to serialize field {fieldInfo.Name}" +
                            $" of type {fieldInfo.FieldType.Name}");
                    continue;
                }
                resultChunk.AddNestedChunk(fieldChunk);
            }
            return resultChunk;
        }

        private static DataChunk SerializeBehaviour(Behaviour p_behaviour)
        {
            // The BEHAVIOUR chunk from SerializeObject gets a BehaviourSpecialHeader in place of
            // the empty one, carrying the behaviour's Feature.
            DataChunk behaviourChunk = SerializeObject(p_behaviour);
            behaviourChunk.SpecialHeader = new BehaviourSpecialHeader(p_behaviour.Feature);
            return behaviourChunk;
        }

        /// <summary>
        /// Walks the entity subtree breadth first, building one ENTITY chunk per entity that holds
        /// its behaviour chunks. Each new chunk is pushed with its parent chunk. Popping then
        /// handles entities in reverse visiting order, so deeper chunks are attached to their
        /// parents before those parents are attached in turn. Progress advances once per entity,
        /// including p_entity itself.
        /// </summary>
        private static DataChunk SerializeEntity(Entity p_entity, SerializerProgressHandler p_serializerProgressHandler)
        {
            // Create a queue and enqueue/dequeue it in a FIFO way
            Queue<(DataChunk, Entity)> entitiesToProcess = new Queue<(DataChunk, Entity)>();
            Stack<(DataChunk, DataChunk)> entityChunkToAppend = new Stack<(DataChunk, DataChunk)>();

            // The starting entity has no parent chunk. The null parent later marks it as the root
            // when popping.
            entitiesToProcess.Enqueue((null, p_entity));

            // Iterate over the queue until there aren't any element
            while (entitiesToProcess.Count > 0)
            {
                var (parentChunk, entity) = entitiesToProcess.Dequeue();

                DataChunk entityChunk = new DataChunk(ChunkHeader.ChunkType.ENTITY, null);
                entityChunk.SpecialHeader = new EntitySpecialHeader(entity.EntityType);

                // The pair is pushed before the children are queued, so a parent always sits below
                // its children on the stack.
                entityChunkToAppend.Push((parentChunk, entityChunk));

                foreach (var behaviour in entity.Behaviours)
                {
                    entityChunk.AddNestedChunk(SerializeBehaviour(behaviour));
                }


                if (entity.HasChildren)
                {
                    foreach (Entity childEntity in entity.Children)
                    {
                        entitiesToProcess.Enqueue((entityChunk, childEntity));
                    }
                }
                p_serializerProgressHandler.IncrementProgress();
            }
            // This placeholder is replaced once the null-parent entry is popped. That entry was
            // pushed first, so it comes off last and the loop breaks there.
            DataChunk rootChunk = new DataChunk(ChunkHeader.ChunkType.ENTITY, null);
            while (entityChunkToAppend.Count > 0)
            {
                var (parentChunk, childChunk) = entityChunkToAppend.Pop();
                if (parentChunk == null)
                {
                    rootChunk = childChunk;
                    break;
                }
                // Attaches the child chunk to its parent; the parent already holds its behaviour
                // chunks.
                parentChunk.InsertNestChunk(childChunk);
            }
            return rootChunk;
        }

        /// <summary>
        /// The root entity itself is not written; only its direct children become top-level chunks.
        /// Each chunk tree comes from SerializeEntity.
        /// </summary>
        public static byte[] SerializeScene(Entity p_root, SerializerProgressHandler p_serializerProgressHandler, Version p_version)
        {
            DataChunk[] rootChunks = new DataChunk[p_root.Children.Length];
            UInt32 rawDataSize = 0;
            p_serializerProgressHandler.Init(p_root.GetDeepChildren().Length);
            for (int i = 0; i < p_root.Children.Length; i++)
            {
                rootChunks[i] = SerializeEntity(p_root.Children[i], p_serializerProgressHandler);
                // Sums each tree's total size into the uint header value that leads the file.
                rawDataSize += rootChunks[i].TotalSize;
            }

            // 10 header bytes: 4 for the size and 6 for the version.
            byte[] resultSerialized = new byte[10 + rawDataSize];

            // The first 4 bytes are the size of the comping chunks
            BitConverter.GetBytes(rawDataSize).CopyTo(resultSerialized, 0);

            // The 6 next bytes are the version
            BitConverter.GetBytes((ushort)(p_version.Major)).CopyTo(resultSerialized, 4);
            BitConverter.GetBytes((ushort)(p_version.Minor)).CopyTo(resultSerialized, 6);
            // System.Version reports Build as -1 when it is unset, and the unchecked ushort cast
            // writes that as 65535.
            BitConverter.GetBytes((ushort)(p_version.Build)).CopyTo(resultSerialized, 8);

            int start = 10;
            foreach (var chunk in rootChunks)
            {
                // Chunks are written back to back. Each one starts where the previous one's
                // TotalSize ends, beginning at offset 10.
                DataChunk.GenerateRawData(ref resultSerialized, chunk, start);
                start += (int)chunk.TotalSize;
            }
            return resultSerialized;
        }

        public static bool CreateEmptyXRData(String p_path, Version p_version)
        {
            // Returns false and leaves an existing file untouched.
            if (File.Exists(p_path)) return false; // File already exist
            byte[] emptyScene = new byte[10];
            // Writes the same 10-byte header as SerializeScene with a data size of 0: an int 0 in
            // 4 bytes, then the three version ushorts.
            BitConverter.GetBytes(0).CopyTo(emptyScene, 0);
            BitConverter.GetBytes((ushort)(p_version.Major)).CopyTo(emptyScene, 4);
            BitConverter.GetBytes((ushort)(p_version.Minor)).CopyTo(emptyScene, 6);
            BitConverter.GetBytes((ushort)(p_version.Build)).CopyTo(emptyScene, 8);

            using (FileStream fs = File.Open(p_path, FileMode.Create))
            using (BinaryWriter writer = new BinaryWriter(fs))
                writer.Write(emptyScene);
            return true;
        }

        /// <summary>
        /// Writes the metadata of a project after the data model of the given .xrdata file.
        /// Updates the version header of the file.
        /// </summary>
        public static void SerializeMetadata(string p_path, XRTwinProjectMetadata p_metadata, Version p_version)
        {
            // These 6 bytes overwrite file offsets 4 to 9, leaving the data size at offset 0
            // unchanged.
            byte[] versionBytes = new byte[6];
            BitConverter.GetBytes((ushort)(p_version.Major)).CopyTo(versionBytes, 0);
            BitConverter.GetBytes((ushort)(p_version.Minor)).CopyTo(versionBytes, 2);
            BitConverter.GetBytes((ushort)(p_version.Build)).CopyTo(versionBytes, 4);

            // The metadata starts right after the 10-byte header plus the data model size read by
            // BinaryExplorer. The explorer is disposed before the file is opened again for
            // writing.
            uint metadataIndex = 10;
            using (BinaryExplorer explorer = new BinaryExplorer(p_path, null, true))
            {
                metadataIndex += explorer.DataModelSize;
            }

            // The METADATA chunk is serialized in full into its own buffer before the file is
            // opened.
            DataChunk metadataChunk = SerializeObject(p_metadata, ChunkHeader.ChunkType.METADATA);
            var metadataBytes = new byte[metadataChunk.TotalSize];
            DataChunk.GenerateRawData(ref metadataBytes, metadataChunk, 0);

            // FileMode.Open keeps the existing bytes and only overwrites the ranges written below.
            using (FileStream fs = File.Open(p_path, FileMode.Open))
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
                writer.Seek(4, SeekOrigin.Begin);
                writer.Write(versionBytes, 0, versionBytes.Length);
                // BinaryWriter.Seek takes an int offset, so the uint index is cast.
                writer.Seek((int)metadataIndex, SeekOrigin.Begin);
                writer.Write(metadataBytes);
            }
        }
    }
}
