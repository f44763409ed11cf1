/*
 * Scores a posture while active: each frame, every parameter reads posture values by enum index,
 * finds its bands and sets a score, and those scores are copied into the scores array. Instant
 * parameters take the cell at the current line and column bands. Duration parameters add the frame
 * time to the current line band and frequency parameters count entries into it; each line band is
 * then scored by its exposure and the worst band wins. Elapsed time runs only while active and is
 * cleared only by ResetCotation, and object weights are stored per hand and announced by an event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using xde_types.ergo;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Ergonomic scoring of a posture by grids: each parameter reads a posture value, finds its line
    /// band between the line thresholds and its column band between the column thresholds, and takes
    /// the score of that grid cell. Duration and frequency parameters take the column from the time
    /// spent in, or the entries per minute into, each line band. Scores run while the cotation is
    /// active; XdePostureCotationGridParser reads and writes the grids as XML.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Generic Posture Cotation")]
    public class XdeGenericPostureCotation : MonoBehaviour
    {
        [Serializable]
        public class XdePostureCotationParameter
        {
            [Serializable]
            public class IntArray
            {
                /// <summary>
                /// Each row is wrapped so the grid becomes an array of serializable objects.
                /// </summary>
                public int[] data;
                public IntArray(int[] data) { this.data = data; }
            }

            public string name = "";
            public posture_parameters lineParameter;
            public posture_parameters columnParameter;
            public float[] lineThresholds = new float[0];
            public float[] columnThresholds = new float[0];
            /// <summary>Rows are line bands, columns are column bands.</summary>
            public IntArray[] scores = new IntArray[0];
            /// <summary>The score each line band has now.</summary>
            public int[] lineScores = new int[0];
            public int score;

            public XdePostureCotationParameter() { }
            public XdePostureCotationParameter(string name, posture_parameters lineParameter, float[] lineThresholds, int[][] scores,
                                               posture_parameters columnParameter = posture_parameters.trunk_flexion, params float[] columnThresholds)
            {
                this.name = name;
                this.lineParameter = lineParameter;
                this.lineThresholds = lineThresholds;
                this.columnParameter = columnParameter;
                this.columnThresholds = columnThresholds;
                this.scores = Array.ConvertAll(scores, s => new IntArray(s));
            }

            /// <summary>Index of the band a value falls in: 0 below the first threshold.</summary>
            protected static int Band(float[] thresholds, float value)
            {
                // Thresholds are read in order, and a value equal to one belongs to the band
                // above: with {10, 30}, 5 gives 0, 10 gives 1 and 45 gives 2. So n thresholds make
                // n + 1 bands.
                int band = 0;
                while (band < thresholds.Length && value >= thresholds[band]) band++;
                return band;
            }

            protected int Score(int line, int column)
            {
                if (scores.Length == 0) return 0;
                int[] row = scores[Mathf.Min(line, scores.Length - 1)].data;
                return row.Length == 0 ? 0 : row[Mathf.Min(column, row.Length - 1)];
            }

            protected int Line(XSMList<double> posture)
            {
                // lineScores is resized whenever it doesn't match the thresholds, so the band
                // returned below is always a valid index into it.
                if (lineScores.Length != lineThresholds.Length + 1) lineScores = new int[lineThresholds.Length + 1];
                return Band(lineThresholds, (float)posture[(int)lineParameter]);
            }

            public virtual void Evaluate(XSMList<double> posture, float dt, float elapsed)
            {
                int line = Line(posture);
                int column = Band(columnThresholds, (float)posture[(int)columnParameter]);
                // Every line band gets its score at the current column, and the parameter's score
                // is the one of the band the posture is in now.
                for (int j = 0; j < lineScores.Length; j++) lineScores[j] = Score(j, column);
                score = lineScores[line];
            }

            /// <summary>Line bands never reached score 0; the parameter takes its worst band.</summary>
            protected void ScoreExposure(float[] exposure)
            {
                score = 0;
                for (int j = 0; j < lineScores.Length; j++)
                {
                    // exposure needs an entry for each line band. Durations {0, 4.5, 1.2} with
                    // column thresholds {2, 5} give band 0 a score of 0, band 1 the cell at column
                    // 1 and band 2 the cell at column 0; the score is the largest of these.
                    lineScores[j] = exposure[j] > 0 ? Score(j, Band(columnThresholds, exposure[j])) : 0;
                    score = Mathf.Max(score, lineScores[j]);
                }
            }

            public virtual void ResetValues()
            {
                lineScores = new int[lineThresholds.Length + 1];
                score = 0;
            }
        }

        /// <summary>Columns by the seconds spent in each line band.</summary>
        [Serializable]
        public class XdePostureCotationDurationParameter : XdePostureCotationParameter
        {
            public float[] duration = new float[0];

            public override void Evaluate(XSMList<double> posture, float dt, float elapsed)
            {
                int line = Line(posture);
                // A change of size drops the time accumulated so far.
                if (duration.Length != lineScores.Length) duration = new float[lineScores.Length];
                duration[line] += dt;
                ScoreExposure(duration);
            }

            public override void ResetValues()
            {
                base.ResetValues();
                duration = new float[lineScores.Length];
            }
        }

        /// <summary>Columns by the entries per minute into each line band.</summary>
        [Serializable]
        public class XdePostureCotationFrequencyParameter : XdePostureCotationParameter
        {
            public float[] frequency = new float[0];
            private int[] entries = new int[0];
            private int lastLine = -1;

            public override void Evaluate(XSMList<double> posture, float dt, float elapsed)
            {
                int line = Line(posture);
                if (entries.Length != lineScores.Length) { entries = new int[lineScores.Length]; lastLine = -1; }
                // lastLine starts at -1, so the first evaluation counts one entry into the current
                // band.
                if (line != lastLine) entries[line]++;
                lastLine = line;
                frequency = new float[entries.Length];
                // Entries per minute over the whole elapsed time: 3 entries in 90 s give 2. With
                // no elapsed time the frequency is 0.
                for (int j = 0; j < entries.Length; j++) frequency[j] = elapsed > 0 ? entries[j] * 60.0f / elapsed : 0;
                ScoreExposure(frequency);
            }

            public override void ResetValues()
            {
                // The base reset runs first so that lineScores has its new size before the arrays
                // below copy it.
                base.ResetValues();
                frequency = new float[lineScores.Length];
                entries = new int[lineScores.Length];
                lastLine = -1;
            }
        }

        public delegate void WeightChangedHandler(bool isRightHand, float weight);
        /// <summary>
        /// Raised after the weight is stored, with the hand and its new weight.
        /// </summary>
        public event WeightChangedHandler WeightChanged;

        public XdePosture posture = null;
        public List<XdePostureCotationParameter> parameters = new List<XdePostureCotationParameter>();
        [NonSerialized]
        public float[] scores = new float[0];

        [SerializeField]
        private float rightObjectWeight = 0;
        [SerializeField]
        private float leftObjectWeight = 0;
        public float RightObjectWeight { get { return rightObjectWeight; } }
        public float LeftObjectWeight { get { return leftObjectWeight; } }

        private bool cotationIsActive = false;
        public bool CotationIsActive { get { return cotationIsActive; } }
        private float elapsed = 0;

        public int ParameterMax { get { return parameters.Count; } }
        public virtual int ScoreMax { get { return parameters.Count; } }
        public string ParameterName(int i) { return parameters[i].name; }
        public virtual string ScoreName(int i) { return ParameterName(i); }

        protected virtual void Reset()
        {
            posture = GetComponent<XdePosture>();
        }

        protected virtual void Awake()
        {
            scores = new float[ScoreMax];
        }

        protected virtual void Update()
        {
            if (!cotationIsActive || posture == null) return;
            // Time is added before evaluating, so elapsed is already positive when frequencies
            // divide by it.
            elapsed += Time.deltaTime;
            foreach (var parameter in parameters)
                parameter.Evaluate(posture.parameters, Time.deltaTime, elapsed);
            // Resized, dropping the old values, when the score count no longer matches.
            if (scores.Length != ScoreMax) scores = new float[ScoreMax];
            ComputeScores();
        }

        /// <summary>One score per parameter.</summary>
        protected virtual void ComputeScores()
        {
            // Index i follows parameters, so scores needs at least as many entries as there are
            // parameters.
            for (int i = 0; i < parameters.Count; i++) scores[i] = parameters[i].score;
        }

        /// <summary>
        /// Starting again keeps the elapsed time and the accumulated exposure; ResetCotation clears
        /// them.
        /// </summary>
        public void StartCotation() { cotationIsActive = true; }
        public void StopCotation() { cotationIsActive = false; }

        /// <summary>
        /// Clears the elapsed time, every parameter's values and all scores without changing
        /// whether the cotation is active.
        /// </summary>
        public void ResetCotation()
        {
            elapsed = 0;
            foreach (var parameter in parameters) parameter.ResetValues();
            scores = new float[ScoreMax];
        }

        public void SetObjectWeight(bool isRightHand, float weight)
        {
            if (isRightHand) rightObjectWeight = weight;
            else leftObjectWeight = weight;
            WeightChanged?.Invoke(isRightHand, weight);
        }
        public void SetRightObjectWeight(float weight) { SetObjectWeight(true, weight); }
        public void SetLeftObjectWeight(float weight) { SetObjectWeight(false, weight); }
    }
}
