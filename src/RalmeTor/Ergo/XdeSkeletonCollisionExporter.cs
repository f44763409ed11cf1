/*
 * Serializes each recorded frame of a skeleton collision monitor as delimited text and replays it.
 * Each row holds the record time, one transform per monitored body, and then, for each collider
 * set, a collision count followed by a slash-separated list of collider names. InitDataTitles,
 * WriteData and ReadData must keep this column order in step.
 */
using System.Text;
using System.Xml.XPath;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo
{
    public class XdeSkeletonCollisionExporter : XdeCustomExporter
    {
        public XdeSkeletonCollisionMonitor monitor;

        public bool replaySkeletonPosture = true;

        void Reset()
        {
            monitor = GetComponent<XdeSkeletonCollisionMonitor>();
        }

        protected override void InitDataTitles()
        {
            StringBuilder titles = new StringBuilder();

            titles.Append(SingleTitleToString("Time"));

            for (int i = 0; i < monitor.bodies.Count; i++)
            {
                titles.Append(TransformTitleToString("Bone " + i));
            }
            for (int i_col = 0; i_col < monitor.BodyColliders.Count; i_col++)
            {
                titles.Append(SingleTitleToString("Bone " + i_col + " Num Collisions"));
                titles.Append(SingleTitleToString("Bone " + i_col + " Colliders"));
            }
            dataTitles = titles.ToString();
        }

        protected override string WriteData()
        {
            StringBuilder data = new StringBuilder();

            data.Append(FloatToString(recordTime));
            for (int i = 0; i < monitor.bodies.Count; i++)
            {
                data.Append(TransformToString(monitor.bodies[i].transform));
            }
            for (int i_col = 0; i_col < monitor.BodyColliders.Count; i_col++)
            {
                data.Append(IntToString(monitor.BodyColliders[i_col].colliders.Count));
                for (int i_mon = 0; i_mon < monitor.BodyColliders[i_col].colliders.Count; i_mon++)
                {
                    XdeBody col = monitor.BodyColliders[i_col].colliders[i_mon];
                    // An empty collider slot is written as a space, so the name list keeps one
                    // entry per collider.
                    data.Append((col != null ? col.name : " ") + "/");
                }
                data.Append(dataDelim);
            }

            return data.ToString();
        }

        protected override void ReadData(string[] data)
        {
            // Starts at 1 to skip the time column.
            int i_data = 1;

            if (replaySkeletonPosture)
            {
                for (int i = 0; i < monitor.bodies.Count; i++)
                {
                    i_data = StringToTransform(data, i_data, monitor.bodies[i].transform);
                }
            }
            else
            {
                // Assumes each transform takes 7 fields, so that the read position still lands on
                // the first collision count when poses are not replayed.
                i_data += 7 * monitor.bodies.Count;
            }

            for (int i_col = 0; i_col < monitor.BodyColliders.Count; i_col++)
            {
                int num_col = 0;
                i_data = StringToInt(data, i_data, ref num_col);
                // Skips the collider names column, which is not parsed back.
                i_data++;

                monitor.BodyColliders[i_col].colliders.Clear();
                // Only whether collisions occurred is restored: a count of 3 becomes one null
                // entry, and a count of 0 leaves an empty list.
                if (num_col > 0) monitor.BodyColliders[i_col].colliders.Add(null);
            }

        }
    }
}
