/*
 * Builds a fixed set of replay metadata, writes it into a replay file through a MetadataSet, and
 * reads it back. Scalar values and the keypoint array are stored directly under the string keys
 * declared in MetadataInfos. The activity list is first packed into a byte array by
 * SampleActivitiesSerializer and stored under a BINARY key. That serializer writes an array
 * header, a version number, the activity count and then one nested array per activity. Its Size
 * methods must add up the same pieces that Serialize writes, because the buffer is allocated from
 * Size before Serialize fills it. Reading reverses the path and keeps the defaults for any key
 * that is absent.
 */
using System.Text;
using UnityEngine;
using RalmeTor.Studio.Metadata;
using RalmeTor.Studio.SerializerV8;

namespace RalmeTor.Studio
{
   ////////////////////////////////////////  
   // Custom metadata creation example
   // This class shows how to define which additional information should be added into a replay, and in which way

   /// <summary>
   /// User defined sample custom metadata that will be added to Studio metadata system 
   /// </summary>
   public class SampleCustomMetadata : MetadataManager.CustomMetadata
   {
      /// <summary>
      /// Holds one replay's metadata in memory; the field defaults below stay in place for any
      /// value ReadMetadata does not find in the file.
      /// </summary>
      public class SampleReplayMetadata
      {
         // デフォルト値を代入
         public string userName = "User";
         public bool isRightHanded = true;
         public int userAge = 30;
         public double userHeight = 1.7;
         /// <summary>
         /// Starts as an empty array rather than null, so ToString's keypoint loop runs zero times
         /// when no keypoints are set.
         /// </summary>
         public double[] replayKeypoints = new double[0];
         /// <summary>
         /// Created up front because SampleActivitiesSerializer.Deserialize fills this existing
         /// list in place instead of returning a new one.
         /// </summary>
         public SampleActivities replayActivities = new SampleActivities();

         /// <summary>
         /// Assigns the same fixed values on every call; clearing the list first keeps repeated
         /// calls from piling up activities, so it always ends with exactly two.
         /// </summary>
         public void GenerateRandomMetadata()
         {
            userName = "Roger";
            isRightHanded = true;
            userAge = 54;
            userHeight = 1.78;
            replayKeypoints = new double[5] { 0.3, 5.2, 10.4, 54.9, 86.1 };
            replayActivities.activities.Clear();
            replayActivities.activities.Add(new SampleActivity(0, 51.5, "vissage", Color.green));
            replayActivities.activities.Add(new SampleActivity(52.8, 102.7, "collage", Color.blue));
         }

         /// <summary>
         /// Produces three sections: name, handedness, age and height on one line, then the
         /// keypoints separated by spaces, then one line per activity. With the values from
         /// GenerateRandomMetadata the first line reads "Roger True 54 1.78", since a bool formats
         /// as True.
         /// </summary>
         public override string ToString()
         {
            StringBuilder sb = new StringBuilder();
            sb.Append(userName).Append(" ").Append(isRightHanded).Append(" ").Append(userAge).Append(" ").Append(userHeight).Append("\n");
            for (int i = 0; i < replayKeypoints.Length; i++)
            {
               sb.Append(replayKeypoints[i]).Append(" ");
            }
            sb.Append("\n");
            for (int i = 0; i < replayActivities.activities.Count; i++)
            {
               sb.Append(replayActivities.activities[i].ToString()).Append("\n");
            }
            return sb.ToString();
         }
      }

      // Activity represents an event that occurred during recording
      public class SampleActivity
      {
         public double startTime = 0;
         public double endTime = 0;
         public string description = "";
         public Color color = Color.red;

         /// <summary>
         /// Used by DeserializeV0, which creates an empty activity and then lets Deserialize
         /// overwrite all four fields.
         /// </summary>
         public SampleActivity()
         {
         }

         public SampleActivity(double s, double e, string d, Color c)
         {
            startTime = s;
            endTime = e;
            description = d;
            color = c;
         }
         
         public override string ToString()
         {
            StringBuilder sb = new StringBuilder();
            sb.Append(startTime).Append(" ").Append(endTime).Append(" ").Append(description).Append(" ").Append(color.ToString());
            return sb.ToString();
         }
      }


      public class SampleActivities
      {
         /// <summary>
         /// The order of this list is the order Serialize writes and DeserializeV0 restores.
         /// </summary>
         public System.Collections.Generic.List<SampleActivity> activities = new System.Collections.Generic.List<SampleActivity>();
      }

      /// <summary>
      /// Static helpers that turn a SampleActivities list into bytes and back; the size, write and
      /// read paths must handle the same elements in the same order, or every later offset lands in
      /// the wrong place.
      /// </summary>
      public class SampleActivitiesSerializer
      {
         // v0
         static int version = 0;

         /// <summary>
         /// Adds up the byte counts of exactly the pieces Serialize writes for the list: the header
         /// for 2 + count elements, the version, the count and each activity. For the two
         /// activities made by GenerateRandomMetadata, the header covers 4 elements.
         /// </summary>
         public static int Size(SampleCustomMetadata.SampleActivities value)
         {
            int _sum = 0;
            int size = value.activities.Count;
            _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(2 + (size));
            // The version is passed by ref, so it has to be a variable rather than a constant.
            _sum += xde_types.xde_int.size(ref SampleActivitiesSerializer.version);
            _sum += xde_types.xde_int.size(ref size);
            for (int i = 0; i < size; ++i)
            {
               _sum += Size(value.activities[i]);
            }
            return _sum;
         }

         /// <summary>
         /// Four elements per activity (start, end, description and color), matching the header
         /// written by the Serialize overload for a single activity.
         /// </summary>
         public static int Size(SampleCustomMetadata.SampleActivity value)
         {
            int _sum = 0;
            _sum += almedor.serialization.msgpack.xsm_headers.headerSize3(4);
            _sum += xde_types.xde_double.size(ref value.startTime);
            _sum += xde_types.xde_double.size(ref value.endTime);
            _sum += xde_types.xde_string.size(ref value.description);
            _sum += ColorSerializer.Size(value.color);
            return _sum;
         }

         /// <summary>
         /// Writes at offset and returns how many bytes it wrote, so callers chain calls by adding
         /// the result to their own offset; dest must hold at least Size(value) bytes from offset
         /// onward.
         /// </summary>
         public static int Serialize(byte[] dest, SampleCustomMetadata.SampleActivities value, int offset)
         {
            int _origin = offset;
            // version
            {
               int size = value.activities.Count;
               // The header count 2 + size covers the version, the count and one nested array per
               // activity.
               offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 2 + size, offset);
               offset += xde_types.xde_int.serialize(dest, SampleActivitiesSerializer.version, offset);
               offset += xde_types.xde_int.serialize(dest, size, offset);
               for (int i = 0; i < size; ++i)
               {
                  // Each activity becomes a nested four-element array written by the overload
                  // below.
                  offset += Serialize(dest, value.activities[i], offset);
               }
            }
            return offset - _origin;
         }

         public static int Serialize(byte[] dest, SampleCustomMetadata.SampleActivity value, int offset)
         {
            int _origin = offset;
            offset += almedor.serialization.msgpack.xsm_headers.serializeArrayHeader(dest, 4, offset);
            offset += xde_types.xde_double.serialize(dest, value.startTime, offset);
            offset += xde_types.xde_double.serialize(dest, value.endTime, offset);
            offset += xde_types.xde_string.serialize(dest, value.description, offset);
            offset += ColorSerializer.Serialize(dest, value.color, offset);
            return offset - _origin;
         }

         /// <summary>
         /// Reads the header and version, then hands the rest to DeserializeV0 for version 0. For
         /// any other version it logs an error and reads nothing further, so the returned count
         /// covers only the header and the version.
         /// </summary>
         public static int Deserialize(byte[] src, SampleCustomMetadata.SampleActivities value, int offset)
         {
            int _origin = offset;
            // version
            {
               int _size = 0;
               offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
               int version = -1;
               offset += xde_types.xde_int.deserialize(src, ref version, offset);
               if (version == 0)
               {
                  offset += DeserializeV0(src, value, offset);
               }
               else
               {
                  Debug.LogError("Cannot deserialize SampleActivities : version " + version + " not supported");
               }
            }
            return offset - _origin;
         }

         /// <summary>
         /// Reads the count written after the version, then rebuilds the list from scratch;
         /// clearing first means activities already in value are replaced, not appended to.
         /// </summary>
         static int DeserializeV0(byte[] src, SampleCustomMetadata.SampleActivities value, int offset)
         {
            int _origin = offset;
            int size = 0;
            offset += xde_types.xde_int.deserialize(src, ref size, offset);
            value.activities.Clear();
            for (int i = 0; i < size; ++i)
            {
               SampleActivity sampleActivity = new SampleActivity();
               offset += Deserialize(src, sampleActivity, offset);
               value.activities.Add(sampleActivity);
            }
            return offset - _origin;
         }

         /// <summary>
         /// Reads the four fields back in the order Serialize wrote them; the header count goes
         /// into _size, but the reads do not depend on it.
         /// </summary>
         static int Deserialize(byte[] src, SampleCustomMetadata.SampleActivity value, int offset)
         {
            int _origin = offset;
            int _size = 0;
            offset += almedor.serialization.msgpack.xsm_headers.deserializeArrayHeader(src, offset, ref _size);
            offset += xde_types.xde_double.deserialize(src, ref value.startTime, offset);
            offset += xde_types.xde_double.deserialize(src, ref value.endTime, offset);
            offset += xde_types.xde_string.deserialize(src, ref value.description, offset);
            offset += ColorSerializer.Deserialize(src, ref value.color, offset);
            return offset - _origin;
         }
      }

      /// <summary>
      /// Define which metadatas will be used.
      /// By default, all projects will use the same metadatas. 
      /// </summary>
      public override System.Collections.Generic.Dictionary<string, MetadataInfo> MetadataInfos
      {
         // Builds a new dictionary on every read. The keys must match the strings passed to
         // AddMetadata and GetMetadata below, and each KeywordType matches the C# type stored
         // under its key, with the activity list stored as BINARY bytes.
         get
         {
            return new System.Collections.Generic.Dictionary<string, MetadataInfo>
            {
               {"Sample_User_Name", new MetadataInfo(true, KeywordType.STRING)},

               {"Sample_User_RightHanded", new MetadataInfo(true, KeywordType.BOOLEAN)},

               {"Sample_User_Age", new MetadataInfo(true, KeywordType.INT32)},

               {"Sample_User_Height", new MetadataInfo(true, KeywordType.DOUBLE)},

               {"Sample_Replay_Keypoints", new MetadataInfo(true, KeywordType.DOUBLE_ARRAY)},

               {"Sample_Activities", new MetadataInfo(true, KeywordType.BINARY)}
            };
         }
      }

      /// <summary>
      /// To Export Metadata on Studio, you can use this function in your project to launch it automatically.
      /// </summary>
      /// <example>
      /// <code>
      /// GenerateAndApplyMetadata($"{Application.dataPath + "/testfolder/small_test_1.sxr"}");
      /// </code>
      /// </example>
      public void GenerateAndApplyMetadata(string replayFile)
      {
         // 1. Init
         SampleCustomMetadata.SampleReplayMetadata _fileMetadata = new SampleCustomMetadata.SampleReplayMetadata();

         // 2. Generate
         _fileMetadata.GenerateRandomMetadata();

         // 3. Serialize
         MetadataSet _metaToSet = new MetadataSet();
         {
            _metaToSet.AddMetadata(_fileMetadata.userName, "Sample_User_Name");
            _metaToSet.AddMetadata(_fileMetadata.isRightHanded, "Sample_User_RightHanded");
            _metaToSet.AddMetadata(_fileMetadata.userAge, "Sample_User_Age");
            _metaToSet.AddMetadata(_fileMetadata.userHeight, "Sample_User_Height");
            _metaToSet.AddMetadata(_fileMetadata.replayKeypoints, "Sample_Replay_Keypoints");

            // Size is computed first so the buffer is exactly as large as Serialize fills,
            // starting at offset 0.
            byte[] buffer = new byte[SampleCustomMetadata.SampleActivitiesSerializer.Size(_fileMetadata.replayActivities)];
            SampleCustomMetadata.SampleActivitiesSerializer.Serialize(buffer, _fileMetadata.replayActivities, 0);
            _metaToSet.AddMetadata(buffer, "Sample_Activities");
         }

         // 4. Apply
         SceneProcessor.SetReplayMetadata(replayFile, _metaToSet, true);

         Debug.Log("Apply metadata completed");
      }

      /// <summary>
      /// To Read Metadata of a replay on Studio, you can use this function in your project to launch it automatically.
      /// </summary>
      /// <example>
      /// <code>
      /// ReadMetadata($"{Application.dataPath + "/testfolder/small_test_1.sxr"}");
      /// </code>
      /// </example>
      public void ReadMetadata(string replayFile)
      {
         // 1. Get metadata from replay
         SceneProcessor.ReplayInfos _replayInfos = new SceneProcessor.ReplayInfos();
         // Fills _replayInfos, whose metadata field holds the stored key/value pairs read below.
         SceneProcessor.GetReplayInfosFromFile(replayFile, _replayInfos, false, false, 20000000);
         var _metaToGet = _replayInfos.metadata;

         // 2. Init
         var _fileMetadata =
            new SampleCustomMetadata.SampleReplayMetadata()
            {
            };

         // 3. Get
         {
            // Each result is checked for null below, so a missing key leaves the matching default
            // from SampleReplayMetadata in place.
            var userName = _metaToGet.GetMetadata("Sample_User_Name");
            var isRightHanded = _metaToGet.GetMetadata("Sample_User_RightHanded");
            var userAge = _metaToGet.GetMetadata("Sample_User_Age");
            var userHeight = _metaToGet.GetMetadata("Sample_User_Height");
            var replayKeypoints = _metaToGet.GetMetadata("Sample_Replay_Keypoints");
            var replayActivities = _metaToGet.GetMetadata("Sample_Activities");

            if (userName != null)
            {
               // These are explicit casts, so each stored value must already have the exact type
               // named; a boxed value of any other type throws InvalidCastException.
               _fileMetadata.userName = (string)userName;
            }

            if (isRightHanded != null)
            {
               _fileMetadata.isRightHanded = (bool)isRightHanded;
            }

            if (userAge != null)
            {
               _fileMetadata.userAge = (int)userAge;
            }

            if (userHeight != null)
            {
               _fileMetadata.userHeight = (double)userHeight;
            }

            if (replayKeypoints != null)
            {
               _fileMetadata.replayKeypoints = (double[])replayKeypoints;
            }

            if (replayActivities != null)
            {
               // Clears and refills the existing replayActivities list rather than assigning a new
               // one.
               SampleCustomMetadata.SampleActivitiesSerializer.Deserialize((byte[])replayActivities, _fileMetadata.replayActivities, 0);
            }
         }


         // 4. Display
         Debug.Log("Read metadata completed");
         // Debug.Log prints the object through the ToString override above.
         Debug.Log(_fileMetadata);
      }
   }
}
