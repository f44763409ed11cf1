/*
 * Parses a space-separated text table into a TabulatedRaw with a two-mode reader. In header mode,
 * a row holding one integer starts a new line, and a row holding a count and a distance starts a
 * new level of that line. Data mode then reads that many x y z rows before going back to header
 * mode. ProcessFile resets all parser state, so one instance can be reused; GetLinesNames and
 * GetLine read whatever the last ProcessFile built, so it must run first. GetLine checks a line
 * only when asked for it.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.IO;

namespace RalmeTor.Core
{
    public class TabulationParser
    {
        enum ReadMode
        {
            Header,
            Data
        }
        private bool verbose = true;
        private TabulatedRaw rawData;
        private TabulatedRaw.TabulatedLine currentLine;
        private TabulatedRaw.TabulatedLevel currentLevel;
        private ReadMode currentMode;

        private char[] space = new char[] { ' ' };
        /// <summary>
        /// Set by ProcessLine on a bad row and checked by ProcessFile only after reading stops.
        /// </summary>
        private bool error = false;

        void Log(string s)
        {
            if (verbose)
                Debug.Log(s);
        }
        /// <summary>
        /// Invariant culture keeps '.' as the decimal separator whatever the machine's locale;
        /// malformed text throws FormatException, which ProcessLine catches.
        /// </summary>
        float FParse(string s)
        {
            return float.Parse(s, CultureInfo.InvariantCulture);
        }
        double DParse(string s)
        {
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns false when the file is missing, has no first row, or a row failed to parse;
        /// otherwise true, with the data in rawData.
        /// </summary>
        public bool ProcessFile(string input_file)
        {
            rawData = new TabulatedRaw();
            currentLevel = null;
            currentLine = null;
            currentMode = ReadMode.Header;
            error = false;

            if (!File.Exists(input_file))
                return false;

            string line = "";
            using (StreamReader sr = File.OpenText(input_file))
            {
                line = sr.ReadLine(); //first line is info on column
                if (line == null) return false;

                line = sr.ReadLine();
                // ProcessLine returns the next row to handle, or null to stop: at end of file,
                // after a row starting with '*', after a level with a negative count, or after an
                // error.
                while (line != null)
                {
                    line = ProcessLine(sr, line);
                }
                if (error)
                {
                    Debug.LogError("error while parsing tabulated file <" + Path.GetFileName(input_file) + ">");
                    return false;
                }
            }
            return true;
        }

        public string[] GetLinesNames()
        {
            var names = new string[rawData.lines.Count];

            for (int i = 0; i < rawData.lines.Count; i++)
            {
                // Names are the stored line number minus 10: a line numbered 12 is named "2".
                names[i] = (rawData.lines[i].number - 10).ToString();
            }
            return names;
        }

        string ProcessLine(StreamReader reader, string line)
        {
            bool badLine = false;
            if (line == null)
            {
                Debug.Log("error null line");
                error = true;
                return null;
            }
            if (line.StartsWith("*")) //commentary
            {
                return null;
            }
            // Runs of spaces count as one separator; only the space character splits, so
            // tab-separated values stay in one field.
            var args = line.Split(space, StringSplitOptions.RemoveEmptyEntries);


            try
            {
                switch (currentMode)
                {
                    case ReadMode.Header:
                        if (args.Length == 1)
                        {
                            // The whole row is parsed, not just args[0], and int.Parse accepts the
                            // surrounding spaces.
                            int nl = int.Parse(line);

                            currentLine = new TabulatedRaw.TabulatedLine();
                            rawData.lines.Add(currentLine);
                            currentLine.number = nl;
                        }
                        else if (args.Length == 2)
                        {
                            int nx = int.Parse(args[0]);
                            float x = FParse(args[1]);

                            currentLevel = new TabulatedRaw.TabulatedLevel();

                            currentLevel.verticalDistance = x;
                            currentLevel.nbHorizPoints = nx;

                            // Each level joins the line most recently started by a one-number row.
                            currentLine.levels.Add(currentLevel);

                            // A negative count records the level but ends the read without error,
                            // so ProcessFile still returns true.
                            if (nx < 0)
                                return null;
                            currentMode = ReadMode.Data;
                        }
                        else
                        {
                            Debug.LogError("error unexpected number of args in header " + line);
                            badLine = true;
                        }
                        break;

                    case ReadMode.Data:
                        // Columns past the third are ignored.
                        if (args.Length >= 3)
                        {
                            Vector3 d = new Vector3(FParse(args[0]), FParse(args[1]), FParse(args[2]));
                            currentLevel.pointData.Add(d);
                            // For a level header "4 2.5", the fourth data row closes the level and
                            // the next row is read as a header again.
                            if (currentLevel.pointData.Count == currentLevel.nbHorizPoints)
                            {
                                //close level
                                currentMode = ReadMode.Header;
                            }
                        }
                        else
                        {
                            Debug.LogError("error unexpected number of args in data " + args.Length);
                            badLine = true;
                        }
                        break;
                }
            }
            catch (FormatException)
            {
                badLine = true;
                Debug.LogError("format exception in line " + line);
            }

            // Any bad row ends the read and marks the whole file as failed.
            if (badLine)
            {
                error = true;
                return null;
            }
            return reader.ReadLine();
        }

        /// <summary>
        /// Returns null when the line fails CheckValidity; i must be a valid index into the parsed
        /// lines.
        /// </summary>
        public TabulatedRaw.TabulatedLine GetLine(int i)
        {
            var line = rawData.lines[i];
            if (CheckValidity(line))
                return line;
            else
                return null;
        }

        /// <summary>
        /// A line is valid when it has levels, every level has the first level's point count, and
        /// every level's first and last x match the first level's within Mathf.Approximately. As a
        /// side effect it records that shared count on the line.
        /// </summary>
        bool CheckValidity(TabulatedRaw.TabulatedLine line)
        {
            if (line.levels.Count == 0)
            {
                return false;
            }

            var l0 = line.levels[0];
            line.nbHorizPoints = l0.nbHorizPoints; //all have the same pts, else error
            float xmin = l0.pointData[0].x;
            float xmax = l0.pointData[l0.pointData.Count - 1].x;

            for (int i = 1; i < line.levels.Count; i++)
            {

                var li = line.levels[i];
                if (li.nbHorizPoints != line.nbHorizPoints)
                {
                    Debug.LogError("error with nb points " + li.nbHorizPoints);
                    return false;
                }

                float xmin_t = li.pointData[0].x;
                float xmax_t = li.pointData[li.pointData.Count - 1].x;

                // Example: if level 0 runs x from 0 to 10 and level 1 from 0 to 10.5, the line is
                // rejected and index 1 is logged.
                if (!Mathf.Approximately(xmin, xmin_t) || !Mathf.Approximately(xmax, xmax_t))
                {
                    Debug.LogError("error with values range at line " + i + "  " + xmin_t + "  or " + xmax_t);
                    return false;
                }

            }
            return true;
        }
    }//eoc
}
