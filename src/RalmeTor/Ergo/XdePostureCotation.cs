using System.Collections.Generic;
using UnityEngine;
using xde_types.ergo;

namespace RalmeTor.Ergo
{
    /// <summary>
    /// Upper-limb posture scoring on the published RULA worksheet. The body-part scores come from
    /// the grids of the parameters (angles in degrees, heights in metres); the tables then combine
    /// them with the muscle use and the force of the carried weights. Score slots: right side 0-7
    /// (upper arm, lower arm, wrist, wrist twist, table A, muscle, force, wrist and arm), left side
    /// 8-15, 16-22 (neck, trunk, legs, table B, muscle, force, neck trunk and legs), 23 right final,
    /// 24 left final.
    /// </summary>
    [AddComponentMenu("XDE/Ergo/Xde Posture Cotation")]
    public class XdePostureCotation : XdeGenericPostureCotation
    {
        public bool useMuscle = false;
        public bool useForce = true;

        private static readonly string[] scoreNames = {
            "RightUpperArm", "RightLowerArm", "RightWrist", "RightWristTwist", "RightTableA", "RightMuscle", "RightForce", "RightWristArm",
            "LeftUpperArm", "LeftLowerArm", "LeftWrist", "LeftWristTwist", "LeftTableA", "LeftMuscle", "LeftForce", "LeftWristArm",
            "Neck", "Trunk", "Legs", "TableB", "BodyMuscle", "BodyForce", "NeckTrunkLegs", "RightFinal", "LeftFinal" };

        // Rows: upper arm 1-6 by lower arm 1-3; columns: wrist 1-4 by wrist twist 1-2.
        private static readonly int[,] tableA = {
            { 1, 2, 2, 2, 2, 3, 3, 3 }, { 2, 2, 2, 2, 3, 3, 3, 3 }, { 2, 3, 3, 3, 3, 3, 4, 4 },
            { 2, 3, 3, 3, 3, 4, 4, 4 }, { 3, 3, 3, 3, 3, 4, 4, 4 }, { 3, 4, 4, 4, 4, 4, 5, 5 },
            { 3, 3, 4, 4, 4, 4, 5, 5 }, { 3, 4, 4, 4, 4, 4, 5, 5 }, { 4, 4, 4, 4, 4, 5, 5, 5 },
            { 4, 4, 4, 4, 4, 5, 5, 5 }, { 4, 4, 4, 4, 4, 5, 5, 5 }, { 4, 4, 4, 5, 5, 5, 6, 6 },
            { 5, 5, 5, 5, 5, 6, 6, 7 }, { 5, 6, 6, 6, 6, 7, 7, 7 }, { 6, 6, 6, 7, 7, 7, 7, 8 },
            { 7, 7, 7, 7, 7, 8, 8, 9 }, { 8, 8, 8, 8, 8, 9, 9, 9 }, { 9, 9, 9, 9, 9, 9, 9, 9 } };
        // Rows: neck 1-6; columns: trunk 1-6 by legs 1-2.
        private static readonly int[,] tableB = {
            { 1, 3, 2, 3, 3, 4, 5, 5, 6, 6, 7, 7 }, { 2, 3, 2, 3, 4, 5, 5, 5, 6, 7, 7, 7 },
            { 3, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 7 }, { 5, 5, 5, 6, 6, 7, 7, 7, 7, 7, 8, 8 },
            { 7, 7, 7, 7, 7, 8, 8, 8, 8, 8, 8, 8 }, { 8, 8, 8, 8, 8, 8, 8, 9, 9, 9, 9, 9 } };
        // Rows: wrist and arm score 1-8+; columns: neck, trunk and legs score 1-7+.
        private static readonly int[,] tableC = {
            { 1, 2, 3, 3, 4, 5, 5 }, { 2, 2, 3, 4, 4, 5, 5 }, { 3, 3, 3, 4, 4, 5, 6 }, { 3, 3, 3, 4, 5, 6, 6 },
            { 4, 4, 4, 5, 6, 7, 7 }, { 4, 4, 5, 6, 6, 7, 7 }, { 5, 5, 6, 6, 7, 7, 7 }, { 5, 5, 6, 7, 7, 7, 7 } };

        public override int ScoreMax { get { return scoreNames.Length; } }
        public override string ScoreName(int i) { return scoreNames[i]; }

        protected override void Awake()
        {
            if (parameters.Count == 0) parameters = DefaultParameters();
            base.Awake();
        }

        /// <summary>
        /// Right upper arm, lower arm, wrist and wrist twist, the same on the left, then neck, trunk
        /// and legs: ComputeScores reads them in this order.
        /// </summary>
        private static List<XdePostureCotationParameter> DefaultParameters()
        {
            var list = new List<XdePostureCotationParameter>();
            foreach (var side in new[] { "Right", "Left" })
            {
                bool right = side == "Right";
                list.Add(new XdePostureCotationParameter(side + "UpperArm",
                    right ? posture_parameters.right_upperarm_flexion : posture_parameters.left_upperarm_flexion,
                    new float[] { -20, 20, 45, 90 }, new[] { new[] { 2, 3 }, new[] { 1, 2 }, new[] { 2, 3 }, new[] { 3, 4 }, new[] { 4, 5 } },
                    right ? posture_parameters.right_upperarm_abduction : posture_parameters.left_upperarm_abduction, 45));
                list.Add(new XdePostureCotationParameter(side + "LowerArm",
                    right ? posture_parameters.right_lowerarm_flexion : posture_parameters.left_lowerarm_flexion,
                    new float[] { 60, 100 }, new[] { new[] { 2 }, new[] { 1 }, new[] { 2 } }));
                list.Add(new XdePostureCotationParameter(side + "Wrist",
                    right ? posture_parameters.right_hand_flexion : posture_parameters.left_hand_flexion,
                    new float[] { -15, -5, 5, 15 }, new[] { new[] { 4, 3, 4 }, new[] { 3, 2, 3 }, new[] { 2, 1, 2 }, new[] { 3, 2, 3 }, new[] { 4, 3, 4 } },
                    right ? posture_parameters.right_hand_deviation : posture_parameters.left_hand_deviation, -10, 10));
                list.Add(new XdePostureCotationParameter(side + "WristTwist",
                    right ? posture_parameters.right_hand_pronation : posture_parameters.left_hand_pronation,
                    new float[] { -60, 60 }, new[] { new[] { 2 }, new[] { 1 }, new[] { 2 } }));
            }
            list.Add(new XdePostureCotationParameter("Neck", posture_parameters.head_flexion,
                new float[] { 0, 10, 20 }, new[] { new[] { 5, 4, 5 }, new[] { 2, 1, 2 }, new[] { 3, 2, 3 }, new[] { 4, 3, 4 } },
                posture_parameters.head_inclination, -10, 10));
            list.Add(new XdePostureCotationParameter("Trunk", posture_parameters.trunk_flexion,
                new float[] { 5, 20, 60 }, new[] { new[] { 2, 1, 2 }, new[] { 3, 2, 3 }, new[] { 4, 3, 4 }, new[] { 5, 4, 5 } },
                posture_parameters.trunk_inclination, -10, 10));
            list.Add(new XdePostureCotationParameter("Legs", posture_parameters.footstep_height,
                new float[] { -0.05f, 0.05f }, new[] { new[] { 2 }, new[] { 1 }, new[] { 2 } }));
            return list;
        }

        private static int Table(int[,] table, int row, int column)
        {
            return table[Mathf.Clamp(row, 0, table.GetLength(0) - 1), Mathf.Clamp(column, 0, table.GetLength(1) - 1)];
        }

        private static int Clamp(float score, int max) { return Mathf.Clamp((int)score, 1, max); }

        /// <summary>RULA force or load score of a carried weight in kg.</summary>
        private int Force(float weight)
        {
            if (!useForce || weight < 2) return 0;
            return weight < 10 ? (useMuscle ? 2 : 1) : 3;
        }

        protected override void ComputeScores()
        {
            int muscle = useMuscle ? 1 : 0;
            for (int side = 0; side < 2; side++)
            {
                int s = 8 * side, p = 4 * side;
                for (int i = 0; i < 4; i++) scores[s + i] = parameters[p + i].score;
                scores[s + 4] = Table(tableA, (Clamp(scores[s], 6) - 1) * 3 + Clamp(scores[s + 1], 3) - 1,
                                      (Clamp(scores[s + 2], 4) - 1) * 2 + Clamp(scores[s + 3], 2) - 1);
                scores[s + 5] = muscle;
                scores[s + 6] = Force(side == 0 ? RightObjectWeight : LeftObjectWeight);
                scores[s + 7] = Mathf.Min(8, scores[s + 4] + scores[s + 5] + scores[s + 6]);
            }
            for (int i = 0; i < 3; i++) scores[16 + i] = parameters[8 + i].score;
            scores[19] = Table(tableB, Clamp(scores[16], 6) - 1, (Clamp(scores[17], 6) - 1) * 2 + Clamp(scores[18], 2) - 1);
            scores[20] = muscle;
            scores[21] = Force(RightObjectWeight + LeftObjectWeight);
            scores[22] = Mathf.Min(7, scores[19] + scores[20] + scores[21]);
            scores[23] = Table(tableC, Clamp(scores[7], 8) - 1, Clamp(scores[22], 7) - 1);
            scores[24] = Table(tableC, Clamp(scores[15], 8) - 1, Clamp(scores[22], 7) - 1);
        }
    }
}
