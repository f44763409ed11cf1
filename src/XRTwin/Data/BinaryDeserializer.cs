/*
 * Reads a chunked binary scene file through BinaryExplorer and rebuilds either live scene
 * entities, a pretty-printed JSON text of them, the project metadata or the scene version. Each
 * chunk starts with a ChunkHeader and a type-specific special header, and its payload length is
 * Size minus both header offsets; loops read sub-chunks until the position reaches that end. Field
 * sub-chunks are matched by Id to members marked with BinaryField, found through a per-type
 * reflection cache; unmatched Ids are skipped, and matched values are read recursively by
 * DeserializeField and DeserializeRawField. DeserializeScene resets the static s_hasEntityId flag,
 * creates entities children-first through their managers, then walks the tree to restart
 * EntityGenerator above the highest Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using XRTwin.Data.Binary;

using FieldsAttributeList = System.Collections.Generic.List<System.Tuple<System.Reflection.FieldInfo, XRTwin.Data.BinaryField>>;

namespace XRTwin.Data
{
    public static class BinaryDeserializer
    {
        /// <summary>
        /// Per-type list of BinaryField-tagged fields, filled lazily by GetFieldsAttributes and
        /// kept for the life of the process, so each type is reflected over once.
        /// </summary>
        private static readonly Dictionary<Type, FieldsAttributeList> s_fieldsInfoCache = new();

        /// <summary>
        /// Becomes true once any entity in the current DeserializeScene run carries an explicit
        /// identity id (not -1); CreateEntity reads it to choose between stored and generated ids.
        /// Static, so it spans calls and is reset at the start of DeserializeScene.
        /// </summary>
        private static bool s_hasEntityId;
        /// <summary>
        /// Version of the last scene that DeserializeScene finished reading; failed reads leave the
        /// previous value in place.
        /// </summary>
        private static string s_lastVersion = string.Empty;

        public static string LastVersion { get => s_lastVersion; }

        /// <summary>
        /// Returns the (field, attribute) pairs for p_type from the cache, building and storing the
        /// list on first request. The order is whatever GetFields returns, and callers take the
        /// first pair whose Id matches, so a duplicated Id resolves to the earlier field in that
        /// list.
        /// </summary>
        public static FieldsAttributeList GetFieldsAttributes(Type p_type)
        {
            if (s_fieldsInfoCache.ContainsKey(p_type))
            {
                return s_fieldsInfoCache[p_type];
            }

            // Static fields are included, and so are non-public instance fields; private fields
            // declared on base classes are not returned by GetFields for a derived type.
            FieldInfo[] inspected = p_type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            FieldsAttributeList result = new();

            foreach (FieldInfo fieldInfo in inspected)
            {
                BinaryField attr = Attribute.GetCustomAttribute(fieldInfo, typeof(BinaryField)) as BinaryField;
                if (attr != null)
                {
                    result.Add(new(fieldInfo, attr));
                }
            }

            s_fieldsInfoCache.Add(p_type, result);

            return result;
        }

        /// <summary>
        /// Reads one fixed-layout value straight from the stream, with no chunk header, in the
        /// platform byte order that BitConverter uses. The byte count read per case must match the
        /// writer's layout; an unhandled p_fieldType reads nothing and yields null.
        /// </summary>
        private static object DeserializeRawField(BinaryExplorer p_explorer, Type p_dataType, FieldSpecialHeader.FieldType p_fieldType)
        {
            switch (p_fieldType)
            {
                case FieldSpecialHeader.FieldType.BOOLEAN:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(1);
                    return BitConverter.ToBoolean(data.Array!, data.Offset);
                }
                case FieldSpecialHeader.FieldType.SHORT:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(2);
                    return BitConverter.ToInt16(data.Array!, data.Offset);
                }
                case FieldSpecialHeader.FieldType.INT:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(4);
                    return BitConverter.ToInt32(data.Array!, data.Offset);
                }
                case FieldSpecialHeader.FieldType.USHORT:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(2);
                    return BitConverter.ToUInt16(data.Array!, data.Offset);
                }
                case FieldSpecialHeader.FieldType.UINT:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(4);
                    return BitConverter.ToUInt32(data.Array!, data.Offset);
                }
                case FieldSpecialHeader.FieldType.FLOAT:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(4);
                    return BitConverter.ToSingle(data.Array!, data.Offset);
                }
                // The enum is stored as a 4-byte int; a value not defined in p_dataType yields
                // null instead of an out-of-range enum value.
                case FieldSpecialHeader.FieldType.ENUM:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(4);
                    int id = BitConverter.ToInt32(data.Array!, data.Offset);
                    if (Enum.IsDefined(p_dataType, id))
                    {
                        return Enum.ToObject(p_dataType, id);
                    }

                    return null;
                }
                case FieldSpecialHeader.FieldType.ULONG:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(8);
                    return BitConverter.ToUInt64(data.Array!, data.Offset);
                }
                // Three consecutive floats for x, y, z at offsets 0, 4 and 8 of the 12 bytes;
                // COLOR below follows the same pattern with four floats for r, g, b, a.
                case FieldSpecialHeader.FieldType.VECTOR3:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(12);
                    Vector3 result;
                    result.x = BitConverter.ToSingle(data.Array!, data.Offset);
                    result.y = BitConverter.ToSingle(data.Array!, data.Offset + 4);
                    result.z = BitConverter.ToSingle(data.Array!, data.Offset + 8);
                    return result;
                }
                case FieldSpecialHeader.FieldType.COLOR:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(16);
                    Color result;
                    result.r = BitConverter.ToSingle(data.Array!, data.Offset);
                    result.g = BitConverter.ToSingle(data.Array!, data.Offset + 4);
                    result.b = BitConverter.ToSingle(data.Array!, data.Offset + 8);
                    result.a = BitConverter.ToSingle(data.Array!, data.Offset + 12);
                    return result;
                }
                // The 40-byte head is laid out as uint type at 0, int id at 4, center floats at 8
                // to 19, axis floats at 20 to 31, radius at 32 and the line count at 36, followed
                // by count times 12 bytes of points.
                case FieldSpecialHeader.FieldType.SHAPE:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(40);
                    Shape result = new()
                    {
                        type = (Shape.Type)BitConverter.ToUInt32(data.Array!, data.Offset),
                        id = BitConverter.ToInt32(data.Array!, data.Offset + 4),
                    };
                    result.center.x = BitConverter.ToSingle(data.Array!, data.Offset + 8);
                    result.center.y = BitConverter.ToSingle(data.Array!, data.Offset + 8 + 4);
                    result.center.z = BitConverter.ToSingle(data.Array!, data.Offset + 8 + 8);
                    result.axis.x = BitConverter.ToSingle(data.Array!, data.Offset + 20);
                    result.axis.y = BitConverter.ToSingle(data.Array!, data.Offset + 20 + 4);
                    result.axis.z = BitConverter.ToSingle(data.Array!, data.Offset + 20 + 8);
                    result.radius = BitConverter.ToSingle(data.Array!, data.Offset + 32);
                    Int32 size = BitConverter.ToInt32(data.Array!, data.Offset + 36);
                    // Rejects a negative count or one whose points would run past the end of the
                    // file before allocating, e.g. a count of 3 needs 36 bytes left; the long
                    // casts keep count times 12 from overflowing.
                    if (size < 0 || (long)size * 12 > (long)p_explorer.FileSize - (long)p_explorer.FilePosition)
                    {
                        throw new Exception("Shape line count exceeds the remaining data in the file");
                    }
                    result.lines = new Vector3[size];
                    for (int i = 0; i < size; i++)
                    {
                        data = p_explorer.ReadRawData(12);
                        result.lines[i].x = BitConverter.ToSingle(data.Array!, data.Offset);
                        result.lines[i].y = BitConverter.ToSingle(data.Array!, data.Offset + 4);
                        result.lines[i].z = BitConverter.ToSingle(data.Array!, data.Offset + 8);
                    }

                    return result;
                }
                case FieldSpecialHeader.FieldType.DATETIME:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(8);
                    // The 8 bytes are a tick count passed to the DateTime constructor, so the Kind
                    // is Unspecified.
                    return new DateTime(BitConverter.ToInt64(data.Array!, data.Offset));
                }
            }

            return null;
        }

        /// <summary>
        /// Deserializes one field chunk into a value of p_type. Callers that have already read the
        /// headers (to look up the field Id) pass them in so they are not read twice; otherwise
        /// both headers are read here.
        /// </summary>
        private static object DeserializeField(BinaryExplorer p_explorer, Type p_type, ChunkHeader? p_header = null, FieldSpecialHeader p_specialHeader = null)
        {
            ChunkHeader header = p_header ?? p_explorer.ReadHeader();
            FieldSpecialHeader specialHeader = p_specialHeader ?? p_explorer.ReadSpecialHeader(header.Type) as FieldSpecialHeader;

            // Payload length is the chunk size minus both header lengths, e.g. Size 30 with header
            // Offset 10 and special Offset 8 leaves 12 data bytes, and dataEnd marks where that
            // payload stops.
            uint dataSize = header.Size - (uint)(header.Offset + specialHeader!.Offset);
            uint dataEnd = p_explorer.FilePosition + dataSize;

            switch (specialHeader.Type)
            {
                // Nested object: creates p_type through its parameterless constructor, then reads
                // field sub-chunks until dataEnd and assigns each one to the member with the same
                // BinaryField Id.
                case FieldSpecialHeader.FieldType.OBJECT:
                {
                    FieldsAttributeList fieldsList = GetFieldsAttributes(p_type);
                    object target = Activator.CreateInstance(p_type);
                    while (p_explorer.FilePosition < dataEnd)
                    {
                        ChunkHeader subHeader = p_explorer.ReadHeader();
                        FieldSpecialHeader subSpecialHeader = p_explorer.ReadSpecialHeader(subHeader.Type) as FieldSpecialHeader;
                        int id = subSpecialHeader!.Id;
                        bool supported = false;
                        foreach (Tuple<FieldInfo, BinaryField> field in fieldsList)
                        {
                            if (field.Item2.Id == id)
                            {
                                field.Item1.SetValue(target, DeserializeField(p_explorer, field.Item1.FieldType, subHeader, subSpecialHeader));
                                supported = true;
                                break;
                            }
                        }

                        // An Id with no matching member skips only that sub-chunk's payload, so
                        // the next loop turn starts on the following header.
                        if (!supported)
                        {
                            p_explorer.Skip(subHeader.Size - (uint)(subHeader.Offset + subSpecialHeader.Offset));
                        }
                    }
                    return target;
                }
                // Packed array of raw values with no per-element headers; the element count comes
                // from the byte length, e.g. 12 payload bytes with an element size of 4 give 3
                // elements.
                case FieldSpecialHeader.FieldType.FIXED_ARRAY:
                {
                    FieldSpecialHeader.FieldType arrayType = BinarySerializer.GetFieldType(p_type.GetElementType());
                    int elementSize = FieldSpecialHeader.GetTypeSize(arrayType);

                    Array array = Array.CreateInstance(p_type.GetElementType()!, dataSize / elementSize);
                    int i = 0;
                    for (int j = 0; j < dataSize; j += elementSize)
                    {
                        object result = DeserializeRawField(p_explorer, p_type.GetElementType()!, arrayType);
                        array.SetValue(result, i);
                        i++;
                    }

                    return array;
                }
                // Same packed layout as FIXED_ARRAY, but the target is a generic collection whose
                // first generic argument is the element type; if it does not implement IList, the
                // elements are still read so the position advances, and null is returned.
                case FieldSpecialHeader.FieldType.FIXED_COLLECTION:
                {
                    IList list = Activator.CreateInstance(p_type) as IList;
                    FieldSpecialHeader.FieldType arrayType = BinarySerializer.GetFieldType(p_type.GetGenericArguments()[0]);
                    int elementSize = FieldSpecialHeader.GetTypeSize(arrayType);

                    for (int i = 0; i < dataSize; i += elementSize)
                    {
                        var result = DeserializeRawField(p_explorer, p_type.GetGenericArguments()[0], arrayType);
                        list?.Add(result);
                    }

                    return list;
                }
                // Each element is a full chunk with its own headers, so elements are read
                // recursively until dataEnd, gathered into a List of the element type and then
                // copied into a correctly sized array.
                case FieldSpecialHeader.FieldType.DYNAMIC_ARRAY:
                {
                    IList list = Activator.CreateInstance(typeof(List<>).MakeGenericType(p_type.GetElementType()!)) as IList;
                    while (p_explorer.FilePosition < dataEnd)
                    {
                        var result = DeserializeField(p_explorer, p_type.GetElementType());
                        list.Add(result);
                    }

                    Array array = Array.CreateInstance(p_type.GetElementType()!, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                // Like DYNAMIC_ARRAY but added directly to an instance of p_type, whose first
                // generic argument gives the element type.
                case FieldSpecialHeader.FieldType.DYNAMIC_COLLECTION:
                {
                    IList list = Activator.CreateInstance(p_type) as IList;
                    Type genericType = p_type.GetGenericArguments()[0];
                    while (p_explorer.FilePosition < dataEnd)
                    {
                        var result = DeserializeField(p_explorer, genericType);
                        list?.Add(result);
                    }

                    return list;
                }
                case FieldSpecialHeader.FieldType.STRING:
                {
                    string result = string.Empty;
                    if (dataSize > 0)
                    {
                        ArraySegment<byte> data = p_explorer.ReadRawData(dataSize);
                        for (uint i = 0; i < dataSize; i++)
                        {
                            // Each byte becomes one char with the same numeric value, so no
                            // multi-byte decoding happens here; UTF8_STRING is the decoded
                            // variant.
                            result += ((char)data.Array![data.Offset + i]).ToString();
                        }
                    }
                    return result;
                }
                case FieldSpecialHeader.FieldType.UTF8_STRING:
                {
                    ArraySegment<byte> data = p_explorer.ReadRawData(dataSize);
                    return Encoding.UTF8.GetString(data.Array!, data.Offset, data.Count);
                }
                // Scalar and struct kinds carry no nested chunks; their payload is read raw using
                // the declared field type.
                case FieldSpecialHeader.FieldType.FLOAT:
                case FieldSpecialHeader.FieldType.SHORT:
                case FieldSpecialHeader.FieldType.INT:
                case FieldSpecialHeader.FieldType.USHORT:
                case FieldSpecialHeader.FieldType.UINT:
                case FieldSpecialHeader.FieldType.BOOLEAN:
                case FieldSpecialHeader.FieldType.VECTOR3:
                case FieldSpecialHeader.FieldType.COLOR:
                case FieldSpecialHeader.FieldType.SHAPE:
                case FieldSpecialHeader.FieldType.ENUM:
                case FieldSpecialHeader.FieldType.ULONG:
                case FieldSpecialHeader.FieldType.DATETIME:
                {
                    return DeserializeRawField(p_explorer, p_type, specialHeader.Type);
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a behaviour chunk whose header the caller has already read; the behaviour type
        /// comes from the special header and is created for the owning entity type. Only FIELD
        /// sub-chunks are accepted inside it.
        /// </summary>
        private static Behaviour DeserializeBehaviour(BinaryExplorer p_explorer, ChunkHeader p_header, EntityType p_entityType)
        {
            ChunkHeader header = p_header;
            if (header.Type != ChunkHeader.ChunkType.BEHAVIOUR)
            {
                throw new ChunkHeader.WrongChunkTypeException(header.Type, ChunkHeader.ChunkType.BEHAVIOUR);
            }
            BehaviourSpecialHeader specialHeader = p_explorer.ReadSpecialHeader(header.Type) as BehaviourSpecialHeader;
            Behaviour result = Behaviour.CreateBehaviour(specialHeader!.Type, p_entityType);

            // dataEnd is computed before any field is read so the loop and the skip below both
            // know where this behaviour's payload ends.
            uint dataEnd = p_explorer.FilePosition + (header.Size - (uint)(header.Offset + specialHeader.Offset));

            if (result != null)
            {
                var fieldsList = GetFieldsAttributes(result.GetType());
                while (p_explorer.FilePosition < dataEnd)
                {
                    ChunkHeader fieldHeader = p_explorer.ReadHeader();

                    if (fieldHeader.Type != ChunkHeader.ChunkType.FIELD)
                    {
                        throw new ChunkHeader.WrongChunkTypeException(fieldHeader.Type, ChunkHeader.ChunkType.FIELD);
                    }

                    FieldSpecialHeader fieldSpecialHeader = p_explorer.ReadSpecialHeader(fieldHeader.Type) as FieldSpecialHeader;

                    bool supported = false;
                    foreach (var field in fieldsList)
                    {
                        if (field.Item2.Id == fieldSpecialHeader!.Id)
                        {
                            var resultdata = DeserializeField(p_explorer, field.Item1.FieldType, fieldHeader, fieldSpecialHeader);
                            field.Item1.SetValue(result, resultdata);
                            supported = true;
                            break;
                        }
                    }

                    // Fields the behaviour class does not declare are skipped by their payload
                    // length, leaving the stream on the next field header.
                    if (!supported)
                    {
                        p_explorer.Skip(fieldHeader.Size - (uint)(fieldHeader.Offset + fieldSpecialHeader!.Offset));
                    }
                }
            }
            else
            {
                // When CreateBehaviour returns null, the whole remaining payload is skipped and
                // null is returned, which DeserializeEntity then drops.
                p_explorer.Skip(dataEnd - p_explorer.FilePosition);
            }

            return result;
        }

        /// <summary>
        /// Fills an XRTwinProjectMetadata from the FIELD sub-chunks of a chunk whose header the
        /// caller has read; no special header is read for this chunk.
        /// </summary>
        private static XRTwinProjectMetadata DeserializeMetadata(BinaryExplorer p_explorer, ChunkHeader p_header)
        {
            // Payload end subtracts only the chunk header length, because the metadata chunk is
            // read here without a special header.
            uint dataEnd = p_explorer.FilePosition + (p_header.Size - (uint)(p_header.Offset));

            var fieldsList = GetFieldsAttributes(typeof(XRTwinProjectMetadata));
            XRTwinProjectMetadata resultData = new();
            while (p_explorer.FilePosition < dataEnd)
            {
                ChunkHeader fieldHeader = p_explorer.ReadHeader();

                if (fieldHeader.Type != ChunkHeader.ChunkType.FIELD)
                {
                    throw new ChunkHeader.WrongChunkTypeException(fieldHeader.Type, ChunkHeader.ChunkType.FIELD);
                }

                FieldSpecialHeader fieldSpecialHeader = p_explorer.ReadSpecialHeader(fieldHeader.Type) as FieldSpecialHeader;

                bool supported = false;
                foreach (var field in fieldsList)
                {
                    if (field.Item2.Id == fieldSpecialHeader!.Id)
                    {
                        var data = DeserializeField(p_explorer, field.Item1.FieldType, fieldHeader, fieldSpecialHeader);
                        field.Item1.SetValue(resultData, data);
                        supported = true;
                        break;
                    }
                }

                if (!supported)
                {
                    p_explorer.Skip(fieldHeader.Size - (uint)(fieldHeader.Offset + fieldSpecialHeader!.Offset));
                }
            }

            return resultData;
        }

        /// <summary>
        /// Builds a live entity from its behaviours through the manager registered for its entity
        /// type, and records that manager in p_entityManagers.
        /// </summary>
        private static SceneEntity CreateEntity(EntitySpecialHeader p_spHeader, List<Behaviour> p_behaviours, XRManager p_xrManager, HashSet<IEntityManager> p_entityManagers)
        {
            var manager = p_xrManager.InternalManagers[p_spHeader.Type];
            p_entityManagers.Add((IEntityManager)manager);


            manager.BeginOperation(EntityOperation.CREATION);
            SceneEntity entity;

            // First throws if no behaviour has the IDENTITY feature, and the as-cast yields null
            // if that behaviour is not an IdentityBehaviour.
            var identityBehaviour = p_behaviours.First(p_b => p_b.Feature == Feature.IDENTITY) as IdentityBehaviour;

            // An id of -1 marks an entity without a stored id. That is accepted only while no
            // earlier entity in this run had an id; once one did, a missing id raises
            // EntityIdMissingException.
            if (identityBehaviour.id == -1)
            {
                if (s_hasEntityId == true)
                {
                    throw new EntityIdMissingException();
                }
            }
            else
            {
                s_hasEntityId = true;
            }


            // Environment entities are handed the stored id as read, even when it is -1.
            if (p_spHeader.Type == EntityType.ENVIRONMENT)
            {
                entity = (manager as EnvironmentEntityManager).CreateEnvironment(p_behaviours, identityBehaviour.id);
            }
            else
            {
                // Stored ids are used once any entity has had one; before that, ids come from
                // EntityGenerator. For example, entity A with id -1 gets a generated id, entity B
                // with id 5 sets the flag and gets 5, and a later entity with -1 throws.
                entity = manager.CreateEntityWithId(p_behaviours, s_hasEntityId ? identityBehaviour.id : EntityGenerator.Instance.GetId());
            }

            return entity;
        }

        /// <summary>
        /// Reads one entity chunk and its subtree, creating children first and the parent after all
        /// its sub-chunks, so creation runs bottom-up through the tree.
        /// </summary>
        private static SceneEntity DeserializeEntity(BinaryExplorer p_explorer, XRManager p_xrManager, HashSet<IEntityManager> p_entityManagers, DeserializerProgressHandler p_progressHandler, ChunkHeader? p_header = null)
        {
            ChunkHeader header = p_header ?? p_explorer.ReadHeader();
            EntitySpecialHeader specialHeader = p_explorer.ReadSpecialHeader(header.Type) as EntitySpecialHeader;
            // Payload end is taken before the sub-chunk loop so nested behaviours and child
            // entities are read only within this entity's range.
            uint dataEnd = p_explorer.FilePosition + (header.Size - (uint)(header.Offset + specialHeader!.Offset));

            if (header.Type != ChunkHeader.ChunkType.ENTITY || specialHeader == null)
            {
                throw new Exception("Tried to deserialize entity while not pointing non entity type chunk");
            }

            List<Behaviour> behaviours = new List<Behaviour>();
            List<SceneEntity> children = new List<SceneEntity>();
            while (p_explorer.FilePosition < dataEnd)
            {
                ChunkHeader subHeader = p_explorer.ReadHeader();
                switch (subHeader.Type)
                {
                    case ChunkHeader.ChunkType.BEHAVIOUR:
                        Behaviour behaviour = DeserializeBehaviour(p_explorer, subHeader, specialHeader.Type);
                        // continue moves on to the next sub-chunk, so a behaviour that could not
                        // be created is simply left out of the entity.
                        if (behaviour == null) continue;
                        behaviours.Add(behaviour);
                        break;
                    case ChunkHeader.ChunkType.ENTITY:
                        children.Add(DeserializeEntity(p_explorer, p_xrManager, p_entityManagers, p_progressHandler, subHeader));
                        break;
                    default:
                        throw new Exception("Unexpected subchunk type inside Entity which is not Behaviour or Entity");
                }
            }
            // The parent is created only after every behaviour and child chunk has been consumed.
            SceneEntity parent = CreateEntity(specialHeader, behaviours, p_xrManager, p_entityManagers);

            // When the parent cannot be created, null is returned and the children already created
            // are not attached to anything.
            if (parent == null) return null;

            foreach (var child in children)
            {
                parent.AddChildToRoot(child, false);
            }

            // Progress is reported as the byte position after each complete entity, matching the
            // file-size total given to Init.
            p_progressHandler.SetProgress(p_explorer.FilePosition);

            return parent;
        }

        /// <summary>
        /// Loads every top-level entity of the file into the live scene and returns a flat list of
        /// all entities, children included. Any exception during reading is logged and the whole
        /// call returns null.
        /// </summary>
        public static List<SceneEntity> DeserializeScene(string p_destination, XRManager p_xrManager, HashSet<IEntityManager> p_entityManagers, DeserializerProgressHandler p_progressHandler)
        {
            // Resets the id flag that CreateEntity keeps across entities, so a previous scene's
            // state does not affect this one.
            s_hasEntityId = false;

            List<SceneEntity> result = new List<SceneEntity>();
            Queue<SceneEntity> queue = new Queue<SceneEntity>(result);
            using (BinaryExplorer explorer = new BinaryExplorer(p_destination))
            {
                p_progressHandler.Init(explorer.FileSize);

                // Top-level entities are read until the position equals exactly 10 plus
                // DataModelSize; the test is for equality, not less-than.
                while (explorer.FilePosition != 10u + explorer.DataModelSize)
                {
                    SceneEntity entity;
                    try
                    {
                        entity = DeserializeEntity(explorer, p_xrManager, p_entityManagers, p_progressHandler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                        return null;
                    }

                    if (entity != null)
                    {
                        queue.Enqueue(entity);
                    }
                }

                s_lastVersion = explorer.SceneVersion.ToString();
            }

            // Breadth-first walk over the created tree that flattens it into result and tracks the
            // highest entity Id.
            int maxId = 0;
            while (queue.Count > 0)
            {
                var ent = queue.Dequeue();
                maxId = (ent.Id > maxId) ? ent.Id : maxId;
                result.Add(ent);
                foreach (SceneEntity child in ent.Children)
                {
                    queue.Enqueue(child);
                }
            }

            // Restarts id generation just above the largest loaded Id, e.g. Ids 3, 7 and 2 give
            // Reset(8); an empty scene gives Reset(1).
            EntityGenerator.Instance.Reset(maxId + 1);

            return result;
        }

        /// <summary>
        /// True when the file's data model section has a non-zero size.
        /// </summary>
        public static bool HasDatamodel(string p_dataPath)
        {
            bool result = false;

            using (BinaryExplorer explorer = new BinaryExplorer(p_dataPath))
            {
                result = explorer.DataModelSize != 0;
            }

            return result;
        }

        /// <summary>
        /// Looks past the data model section and reports whether the next chunk is a METADATA
        /// chunk; a file that ends at the data model gives false.
        /// </summary>
        public static bool HasMetadata(string p_dataPath)
        {
            bool result = false;

            uint dataModelEnd = 0;

            using (BinaryExplorer explorer = new(p_dataPath))
            {
                dataModelEnd += explorer.DataModelSize;
                if (explorer.FileSize > dataModelEnd)
                {
                    explorer.Skip(dataModelEnd);
                    if (explorer.ReadHeader().Type == ChunkHeader.ChunkType.METADATA)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the metadata chunk after the data model section. Any exception during the read
        /// makes it return false, with p_metadata left as it was at that point.
        /// </summary>
        public static bool TryGetMetadata(string p_dataPath, out XRTwinProjectMetadata p_metadata)
        {
            bool result = false;
            p_metadata = null;
            uint dataModelEnd = 0;

            try
            {
                using (BinaryExplorer explorer = new(p_dataPath))
                {
                    dataModelEnd += explorer.DataModelSize;
                    if (explorer.FileSize > dataModelEnd)
                    {
                        explorer.Move(dataModelEnd);

                        ChunkHeader header = explorer.ReadHeader();
                        // The return value reports whether the chunk is METADATA, while p_metadata
                        // is filled from that chunk whatever its type.
                        result = header.Type == ChunkHeader.ChunkType.METADATA;
                        p_metadata = DeserializeMetadata(explorer, header);
                    }
                }
                return result;
            }
            catch
            {
                // if somewhere along the standard process we did something missing. We inform of corrupted data.
                return false;
            }
        }

        /// <summary>
        /// Opens the file only to read the scene version that BinaryExplorer exposes.
        /// </summary>
        public static Version ReadVersion(string p_dataPath)
        {
            Version result = null;
            using (BinaryExplorer explorer = new(p_dataPath))
            {
                result = explorer.SceneVersion;
            }
            return result;
        }

        /// <summary>
        /// Mirrors DeserializeEntity but builds EntityRecord values instead of live entities, so no
        /// manager, id flag or progress handler is involved.
        /// </summary>
        private static EntityRecord DeserializeEntitiesJSON(BinaryExplorer p_explorer, ChunkHeader? p_header = null)
        {
            ChunkHeader header = p_header ?? p_explorer.ReadHeader();
            EntitySpecialHeader specialHeader = p_explorer.ReadSpecialHeader(header.Type) as EntitySpecialHeader;
            uint dataEnd = p_explorer.FilePosition + (header.Size - (uint)(header.Offset + specialHeader.Offset));

            if (header.Type != ChunkHeader.ChunkType.ENTITY || specialHeader == null)
            {
                throw new Exception("Tried to deserialize entity while not pointing non entity type chunk");
            }

            List<Behaviour> behaviours = new List<Behaviour>();
            List<EntityRecord> children = new List<EntityRecord>();
            while (p_explorer.FilePosition < dataEnd)
            {
                ChunkHeader subHeader = p_explorer.ReadHeader();
                switch (subHeader.Type)
                {
                    case ChunkHeader.ChunkType.BEHAVIOUR:
                        Behaviour behaviour = DeserializeBehaviour(p_explorer, subHeader, specialHeader.Type);
                        // Unlike DeserializeEntity, a null behaviour is added to the list as it
                        // is.
                        behaviours.Add(behaviour);
                        break;
                    case ChunkHeader.ChunkType.ENTITY:
                        children.Add(DeserializeEntitiesJSON(p_explorer, subHeader));
                        break;
                    default:
                        throw new Exception("Unexpected subchunk type inside Entity which is not Behaviour or Entity");
                }
            }

            EntityRecord parent = new EntityRecord(behaviours, specialHeader.Type);

            foreach (var child in children)
            {
                parent.AddChild(child);
            }

            return parent;
        }

        /// <summary>
        /// Reads the same top-level entity chunks as DeserializeScene and returns them as indented
        /// JSON. Only RequestSizeTooBigException is turned into a null return; other exceptions
        /// propagate.
        /// </summary>
        public static string DeserializeSceneJSON(string p_destination)
        {
            List<EntityRecord> result = new List<EntityRecord>();
            Stack<EntityRecord> stack = new Stack<EntityRecord>(result);
            using (BinaryExplorer explorer = new BinaryExplorer(p_destination))
            {
                while (explorer.FilePosition != 10u + explorer.DataModelSize)
                {
                    EntityRecord ent;
                    try
                    {
                        ent = DeserializeEntitiesJSON(explorer);
                    }
                    catch (BinaryExplorer.RequestSizeTooBigException)
                    {
                        return null;
                    }

                    if (ent != null)
                    {
                        stack.Push(ent);
                    }
                }
            }
            // Depth-first flattening: a popped record is added before its children are pushed, so
            // top-level records come out in reverse reading order and each record precedes its
            // descendants.
            while (stack.Count > 0)
            {
                EntityRecord ent = stack.Pop();
                result.Add(ent);
                foreach (var child in ent.Children)
                {
                    stack.Push(child);
                }
            }

            // The second argument to JsonUtility.ToJson asks for pretty-printed output.
            return JsonUtility.ToJson(new DatamodelRecord(result), true);
        }
    }
}
