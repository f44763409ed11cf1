/*
 * Records a posture scoring component and a set of transforms as rows of a data file, reads them
 * back, and writes a one-off score report. Each row holds the record time, every sensor transform,
 * the skeleton bones found under skeleton, then 46 posture parameters and every score.
 * InitDataTitles builds the matching header once Start has collected the bones, and ReadData walks
 * the same column order to restore transforms and parameters during replay. ExportInstantReport
 * does not use the row format: it writes the current scores and each parameter's threshold table
 * straight to recordFile.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using xde_types.ergo;
using RalmeTor.Core.Utils;

namespace RalmeTor.Ergo {
    /// <summary>
    /// Adds a column layout to XdeCustomExporter. InitDataTitles, WriteData and ReadData must list
    /// columns in the same order and count, or replayed values land in the wrong fields.
    /// </summary>
    public class XdePostureCotationExporter : XdeCustomExporter {
        public Transform skeleton;
        public XdeGenericPostureCotation postureCotation;
        /// <summary>
        /// Each sensor takes one transform group of columns, in list order. Changing the list after
        /// Start leaves the header out of step with the rows.
        /// </summary>
        public List<Transform> sensors = new List<Transform>();
        /// <summary>
        /// Filled by InitSkeletonBones and holds only the bones that were actually found, so the
        /// column count depends on the skeleton hierarchy.
        /// </summary>
        protected List<Transform> skeletonBones = new List<Transform>();

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It picks up a
        /// scoring component on the same GameObject.
        /// </summary>
        void Reset() {
            postureCotation = GetComponent<XdeGenericPostureCotation>();
        }

        /// <summary>
        /// The bones must be collected first, because InitDataTitles writes one header group per
        /// entry in skeletonBones.
        /// </summary>
        void Start() {
            InitSkeletonBones();
            InitDataTitles();
        }

        protected override void InitDataTitles() {
            StringBuilder builder = new StringBuilder();

            builder.Append(SingleTitleToString("Time"));

            for (int i = 0; i < sensors.Count; i++) {
                builder.Append(TransformTitleToString("Sensor " + i.ToString()));
            }

            for (int i = 0; i < skeletonBones.Count; i++) {
                builder.Append(TransformTitleToString("Bone " + i.ToString()));
            }

            // The parameter and score columns appear only when a scoring component is assigned;
            // WriteData checks the same condition, so header and rows stay aligned.
            if (postureCotation) {
                for (int i = 0; i < 46; i++) {
                    // Each index from 0 to 45 is cast to posture_parameters and its enum name is
                    // used as the column title.
                    builder.Append(SingleTitleToString(((posture_parameters)i).ToString()));
                }

                for (int i = 0; i < postureCotation.ScoreMax; i++) {
                    builder.Append(SingleTitleToString(postureCotation.ScoreName(i)));
                }
            }

            dataTitles = builder.ToString();
        }

        protected override string WriteData() {
            StringBuilder builder = new StringBuilder();

            builder.Append(FloatToString(recordTime));

            for (int i = 0; i < sensors.Count; i++) {
                builder.Append(TransformToString(sensors[i]));
            }

            for (int i = 0; i < skeletonBones.Count; i++) {
                builder.Append(TransformToString(skeletonBones[i]));
            }

            // If the scoring component has no posture, 46 zeros are still written so every row
            // keeps as many columns as the header.
            if (postureCotation) {
                for (int i = 0; i < 46; i++) {
                    if (postureCotation.posture) {
                        builder.Append(FloatToString((float)(postureCotation.posture.parameters[i])));
                    }
                    else {
                        builder.Append(FloatToString(0.0f));
                    }
                }

                for (int i = 0; i < postureCotation.ScoreMax; i++) {
                    builder.Append(FloatToString(postureCotation.scores[i]));
                }
            }

            return builder.ToString();
        }

        protected override void ReadData(string[] data) {
            // Column 0 is the record time that WriteData writes first, so reading starts at 1.
            // Each StringToTransform or StringToFloat call returns the index of the next unread
            // column.
            int index = 1;

            for (int i = 0; i < sensors.Count; i++) {
                index = StringToTransform(data, index, sensors[i]);
            }

            for (int i = 0; i < skeletonBones.Count; i++) {
                index = StringToTransform(data, index, skeletonBones[i]);
            }

            // Parameters are restored only when a posture exists. The score columns that follow
            // them are not read back.
            if (postureCotation && postureCotation.posture) {
                for (int i = 0; i < 46; i++) {
                    float currentParameter = 0.0f;
                    index = StringToFloat(data, index, ref currentParameter);
                    postureCotation.posture.parameters[i] = (double)currentParameter;
                }
            }
        }

        /// <summary>
        /// Writes a text report of the current state to recordFile, replacing any existing file. It
        /// stops at once when CheckExporter(false) fails, which the popup reports as the exporter
        /// already being busy.
        /// </summary>
        public virtual void ExportInstantReport() {
            if (!CheckExporter(false)) return;

            // Creates any missing parent folder first; GetDirectoryName returns an empty string
            // for a bare file name, and that case is skipped.
            string path = System.IO.Path.GetDirectoryName(recordFile);
            if (!string.IsNullOrEmpty(path) && ! System.IO.Directory.Exists(path)) {
                System.IO.Directory.CreateDirectory(path);
            }

            writer = new System.IO.StreamWriter(recordFile);

            // Current Scores
            StringBuilder builder = new StringBuilder();
            builder.Append(SingleTitleToString("Current Scores"));
            for (int i = 0; i < postureCotation.ScoreMax; i++) {
                builder.Append(SingleTitleToString(postureCotation.ScoreName(i)));
            }
            writer.WriteLine(builder.ToString());
            builder = new StringBuilder();
            // The empty first cell lines the score values up under their names, one column to the
            // right of the "Current Scores" label.
            builder.Append(SingleTitleToString(""));
            for (int i = 0; i < postureCotation.ScoreMax; i++) {
                builder.Append(FloatToString(postureCotation.scores[i]));
            }
            writer.WriteLine(builder.ToString());
            writer.WriteLine("");

            // Parameters
            for (int i = 0; i < postureCotation.ParameterMax; i++) {
                // At most one of these casts succeeds. It decides whether the middle column shows
                // frequency, duration or "NA".
                XdeGenericPostureCotation.XdePostureCotationFrequencyParameter postureFrequencyParameter = postureCotation.parameters[i] as XdeGenericPostureCotation.XdePostureCotationFrequencyParameter;
                XdeGenericPostureCotation.XdePostureCotationDurationParameter postureDurationParameter = postureCotation.parameters[i] as XdeGenericPostureCotation.XdePostureCotationDurationParameter;

                builder = new StringBuilder();
                builder.Append(SingleTitleToString(postureCotation.ParameterName(i)));
                if (postureFrequencyParameter != null) {
                    builder.Append(SingleTitleToString("Frequency"));
                }
                else if (postureDurationParameter != null) {
                    builder.Append(SingleTitleToString("Duration"));
                }
                else {
                    builder.Append(SingleTitleToString("Value"));
                }
                builder.Append(SingleTitleToString("Score"));
                writer.WriteLine(builder.ToString());

                // N thresholds give N + 1 bands. For thresholds {30, 60} the rows are "< 30",
                // "(30) < x < 60" and "> 60", and each band j uses frequency or duration j and
                // lineScores j.
                for (int j = 0; j < postureCotation.parameters[i].lineThresholds.Length + 1; j++) {
                    builder = new StringBuilder();
                    if (j == 0) {
                        builder.Append(SingleTitleToString("< " + postureCotation.parameters[i].lineThresholds[j].ToString()));
                    }
                    else if (j == postureCotation.parameters[i].lineThresholds.Length) {
                        builder.Append(SingleTitleToString("> " + postureCotation.parameters[i].lineThresholds[j - 1].ToString()));
                    }
                    else {
                        builder.Append(SingleTitleToString("(" + postureCotation.parameters[i].lineThresholds[j - 1].ToString() + ") < x < " + postureCotation.parameters[i].lineThresholds[j].ToString()));
                    }
                    if (postureFrequencyParameter != null) {
                        builder.Append(FloatToString(postureFrequencyParameter.frequency[j]));
                    }
                    else if (postureDurationParameter != null) {
                        builder.Append(FloatToString(postureDurationParameter.duration[j]));
                    }
                    else {
                        builder.Append(SingleTitleToString("NA"));
                    }
                    builder.Append(IntToString(postureCotation.parameters[i].lineScores[j]));
                    writer.WriteLine(builder.ToString());
                }

                writer.WriteLine("");
            }

            writer.Close();
        }

        /// <summary>
        /// Rebuilds the bone list from scratch, so calling it again does not add duplicates. With
        /// no skeleton assigned, the list stays empty.
        /// </summary>
        protected virtual void InitSkeletonBones() {
            skeletonBones.Clear();

            if (skeleton == null) return;

            AddSkeletonBone("waist");
            AddSkeletonBone("lumbar_spine_5");
            AddSkeletonBone("thoracic_spine_4");
            AddSkeletonBone("neck");
            AddSkeletonBone("head");
            AddSkeletonBone("right_clavicular");
            AddSkeletonBone("right_arm");
            AddSkeletonBone("right_forearm");
            AddSkeletonBone("right_hand");
            AddSkeletonBone("left_clavicular");
            AddSkeletonBone("left_arm");
            AddSkeletonBone("left_forearm");
            AddSkeletonBone("left_hand");
            AddSkeletonBone("right_thigh");
            AddSkeletonBone("right_leg");
            AddSkeletonBone("right_ankle");
            AddSkeletonBone("right_toes");
            AddSkeletonBone("left_thigh");
            AddSkeletonBone("left_leg");
            AddSkeletonBone("left_ankle");
            AddSkeletonBone("left_toes");
        }

        protected void AddSkeletonBone(string boneName) {
            // Without a slash, Transform.Find looks only at direct children of skeleton. A name
            // that is missing is skipped, and the later bones move up one column.
            Transform subTransform = skeleton.Find(boneName);
            if (subTransform != null) {
                skeletonBones.Add(subTransform);
            }
        }
    }
}
