/*
 * Reads and writes a posture scoring grid as XML, moving threshold and score values between a file
 * and the parameter list of an XdeGenericPostureCotation. Each parameter is an element named by
 * ParameterName and may hold Thresholds (line bounds), Thresholds2 (column bounds) and Scores.
 * Both directions use invariant number formatting and the same column-major score order, so a file
 * written by ExportCotationGrid can be read back by ImportCotationGrid.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace RalmeTor.Ergo {
    public class XdePostureCotationGridParser {
        /// <summary>
        /// Invariant formatting always writes and reads a '.' decimal separator, whatever culture
        /// the machine uses.
        /// </summary>
        private static NumberFormatInfo numberFormat = CultureInfo.InvariantCulture.NumberFormat;

        /// <summary>
        /// Overwrites the grid data of each parameter that has a matching element in the file.
        /// Parameters with no element, and sections a parameter's element leaves out, keep their
        /// current values.
        /// </summary>
        public static void ImportCotationGrid(XdeGenericPostureCotation cotation, string file) {
            // An empty path or a missing file returns with nothing changed and no message.
            if (file.Length == 0 || !File.Exists(file)) return;

            XmlDocument doc = new XmlDocument();
            // With no resolver set, external references in the file are not fetched while it
            // loads.
            doc.XmlResolver = null;
            doc.Load(file);

            XmlNode root = doc.DocumentElement.SelectSingleNode("/XdePostureCotationGrid");
            for (int i = 0; i < cotation.parameters.Count; i++) {
                // The element is looked up by the parameter's name as a direct child of the root.
                XmlNode node = root[cotation.ParameterName(i)];
                if (node != null) {
                    int lineLength = 1;
                    XmlNode lineThresholdNode = node["Thresholds"];
                    if (lineThresholdNode != null) {
                        // The line count is one more than the number of thresholds. If Thresholds
                        // is absent it stays 1, whatever the parameter already holds.
                        lineLength = 1 + lineThresholdNode.ChildNodes.Count;
                        float[] lineThreshold = new float[lineThresholdNode.ChildNodes.Count];
                        for (int j = 0; j < lineThresholdNode.ChildNodes.Count; j++) {
                            XmlNode data = lineThresholdNode.ChildNodes[j];
                            // Only the child's "value" attribute and its position count; the
                            // child's element name is ignored.
                            lineThreshold[j] = float.Parse(data.Attributes["value"].Value, numberFormat);
                        }
                        cotation.parameters[i].lineThresholds = lineThreshold;
                        // lineScores is replaced by zeros sized to the new band count, and no
                        // score from the file goes into it.
                        cotation.parameters[i].lineScores = new int[lineThreshold.Length + 1];
                    }

                    int columnLength = 1;
                    XmlNode columnThresholdNode = node["Thresholds2"];
                    if (columnThresholdNode != null) {
                        columnLength = 1 + columnThresholdNode.ChildNodes.Count;
                        float[] columnThreshold = new float[columnThresholdNode.ChildNodes.Count];
                        for (int j = 0; j < columnThresholdNode.ChildNodes.Count; j++) {
                            XmlNode data = columnThresholdNode.ChildNodes[j];
                            columnThreshold[j] = float.Parse(data.Attributes["value"].Value, numberFormat);
                        }
                        cotation.parameters[i].columnThresholds = columnThreshold;
                    }

                    XmlNode scoreNode = node["Scores"];
                    if (scoreNode != null) {
                        // The score count must be exactly lines × columns. For example, 2 line
                        // thresholds and 1 column threshold need 3 × 2 = 6 scores. On a mismatch
                        // only a warning is logged and the old scores stay.
                        if (lineLength * columnLength != scoreNode.ChildNodes.Count) {
                            Debug.LogWarning("XdePostureCotationGrid scores length is not valid.");
                        }
                        else {
                            var scores = new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray[lineLength];
                            for (int j = 0; j < lineLength; j++) {
                                var scoreArray = new int[columnLength];
                                for (int k = 0; k < columnLength; k++) {
                                    var data = scoreNode.ChildNodes[k * lineLength + j];
                                    scoreArray[k] = int.Parse(data.Attributes["value"].Value, numberFormat);
                                }
                                scores[j] = new XdeGenericPostureCotation.XdePostureCotationParameter.IntArray(scoreArray);
                            }
                            cotation.parameters[i].scores = scores;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the grid of every parameter, replacing the file. An empty path returns with
        /// nothing written.
        /// </summary>
        public static void ExportCotationGrid(XdeGenericPostureCotation cotation, string file) {
            if (file.Length == 0) return;

            string path = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path)) {
                try {
                    Directory.CreateDirectory(path);
                }
                catch (Exception e) {
                    // If the folder cannot be created, the error is logged and no file is written.
                    Debug.LogError("Could not create folder " + path + " " + e);
                    return;
                }
            }

            // The using block closes the file even when a write throws.
            using (StreamWriter writer = new StreamWriter(file)) {
                writer.WriteLine("<XdePostureCotationGrid>");
                for (int i = 0; i < cotation.parameters.Count; i++) {
                    writer.WriteLine("  <" + cotation.ParameterName(i) + ">");
                    // Empty sections are left out. On import, a missing section leaves the
                    // parameter's current values in place.
                    if (cotation.parameters[i].lineThresholds.Length != 0) {
                        writer.WriteLine("    <Thresholds>");
                        for (int j = 0; j < cotation.parameters[i].lineThresholds.Length; j++) {
                            writer.WriteLine("      <Threshold" + j.ToString() + " value=\"" + cotation.parameters[i].lineThresholds[j].ToString(numberFormat) + "\"/>");
                        }
                        writer.WriteLine("    </Thresholds>");
                    }
                    if (cotation.parameters[i].columnThresholds.Length != 0) {
                        writer.WriteLine("    <Thresholds2>");
                        for (int j = 0; j < cotation.parameters[i].columnThresholds.Length; j++) {
                            writer.WriteLine("      <Threshold" + j.ToString() + " value=\"" + cotation.parameters[i].columnThresholds[j].ToString(numberFormat) + "\"/>");
                        }
                        writer.WriteLine("    </Thresholds2>");
                    }
                    if (cotation.parameters[i].scores.Length != 0) {
                        writer.WriteLine("    <Scores>");
                        // The outer loop runs over columns and the inner one over lines, which
                        // gives the same column-major order ImportCotationGrid reads. The Score
                        // index is the line number, so names repeat from one column to the next,
                        // and import ignores them.
                        for (int j = 0; j < cotation.parameters[i].scores[0].data.Length; j++) {
                            for (int k = 0; k < cotation.parameters[i].scores.Length; k++) {
                                writer.WriteLine("      <Score" + k.ToString() + " value=\"" + cotation.parameters[i].scores[k].data[j].ToString(numberFormat) + "\"/>");
                            }
                        }
                        writer.WriteLine("    </Scores>");
                    }
                    writer.WriteLine("  </" + cotation.ParameterName(i) + ">");
                }
                writer.WriteLine("</XdePostureCotationGrid>");
            }
        }
    }
}
