/*
 * Runs a decision tree on a posture's parameter list, classifying it every frame and recording
 * labeled samples on request; Reset fills in 46 default variables and categories loaded from a
 * resource.
 */
using RalmeTor.Core;

namespace RalmeTor.Ergo
{
    public class XdePostureDecisionTree : XdeDecisionTree
    {
        public XdePosture posture;

        void Reset()
        {
            SetDefaultVariables();
            SetDefaultCategories();
        }
        void Update()
        {
            Decide();
        }

        public override void Decide()
        {
            if (posture != null)
            {
                Decide(posture.parameters.ToArray());
            }
        }
        public override void AddSample(int catId)
        {
            if (posture != null)
            {
                AddSample(posture.parameters.ToArray(), catId);
            }
        }

        public void SetDefaultVariables()
        {
            variables.Clear();
            // Each of the 46 variables is named after the posture_parameters enum member with that
            // index, so this order must match the order of posture.parameters.
            for (int i = 0; i < 46; i++)
            {
                variables.data.Add(new DecisionTree.DTVariable(((xde_types.ergo.posture_parameters)i).ToString(), true, 2, true));
            }
        }
        public void SetDefaultCategories()
        {
            categories.SetCategoriesFromResources("Posture Tree Categories");
        }
    }
}
