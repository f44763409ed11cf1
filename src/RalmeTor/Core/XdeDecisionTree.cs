/*
 * Unity component that keeps the variables, samples and categories for a decision tree, trains a
 * DecisionTree from them with Learn and classifies tempInputs with Decide, storing the label in
 * decision. Learn must run before Decide or PrintTree do anything, because the private trainer
 * field is not serialized and stays null until then.
 */
using System;
using UnityEngine;

namespace RalmeTor.Core
{
    public class XdeDecisionTree : MonoBehaviour
    {
        //save and set sample and decision tree
        [HideInInspector]
        public DecisionTree.DTVariableSet variables = new DecisionTree.DTVariableSet();
        [HideInInspector]
        public DecisionTree.SampleSet samples = new DecisionTree.SampleSet();
        [HideInInspector]
        public DecisionTree.CategorySet categories = new DecisionTree.CategorySet();
        //Inputs to decide from
        public double[] tempInputs = new double[0];
        public int maxDepth = 10;
        public bool learnAtStart = true;

        private DecisionTree decisionTree;
        [HideInInspector]
        public DecisionTree.DTNode root;
        [HideInInspector]
        public int decision;

        private void Start()
        {
            if (learnAtStart)
            {
                Learn();
            }
        }

        public void Learn()
        {
            // The category count sets how many labels Entropy expects, so every sample output must
            // be below it.
            decisionTree = new DecisionTree(variables, categories.data.Count, maxDepth);

            double[][] inputs = new double[samples.data.Count][];
            for (int i = 0; i < samples.data.Count; i++)
            {
                inputs[i] = samples.data[i].input;
            }

            DecisionTree.DTAbstractNode node = decisionTree.Learn(inputs, samples.GetOutput());
            // A leaf result (all samples share one label) or null counts as failure, and root
            // keeps its previous value.
            if (node is DecisionTree.DTNode)
            {
                root = (DecisionTree.DTNode)node;
            }
            else
            {
                Debug.LogWarning("Learning failed. Probably not enough samples.");
            }
        }

        public virtual void Decide()
        {
            Decide(tempInputs);
        }

        protected void Decide(double[] inputs)
        {
            if(decisionTree != null && root != null)
            {
                decision = root.Decide(inputs);
            }
        }

        public virtual void AddSample(int catId)
        {
            AddSample(tempInputs, catId);
        }

        protected void AddSample(double[] inputs, int catId)
        {
            if(catId < 0 || catId >= categories.data.Count)
            {
                return;
            }
            // The inputs are copied so later edits to tempInputs leave stored samples unchanged.
            double[] inps = new double[inputs.Length];
            Array.Copy(inputs, inps, inputs.Length);
            samples.data.Add(new DecisionTree.Sample(inps, catId));
        }

        /// <summary>
        /// Only the variable definition goes; sample inputs keep their length, and Learn returns
        /// null while the counts differ.
        /// </summary>
        public void RemoveLabel(int i)
        {
            variables.data.RemoveAt(i);
        }

        public void RemoveSample(int i)
        {
            samples.data.RemoveAt(i);
        }

        /// <summary>
        /// Keeps sample labels aligned with category indices: labels above i move down one and
        /// samples of the removed category move to 0. Example: removing category 1 of 3 turns label
        /// 2 into 1 and label 1 into 0.
        /// </summary>
        public void RemoveCategory(int i)
        {
            categories.data.RemoveAt(i);

            //avoid out of bound outputs (otherwise try to use getnumcategories)
            for (int j = 0; j < samples.data.Count; j++)
            {
                if (samples.data[j].output > i)
                {
                    samples.data[j].output--;
                }
                else if (samples.data[j].output == i)
                {
                    samples.data[j].output = 0;
                }
            }
        }

        //debug

        public void PrintTree()
        {
            if (decisionTree == null || root == null)
            {
                return;
            }
            Debug.Log(root.ToString());
        }
    }
}
