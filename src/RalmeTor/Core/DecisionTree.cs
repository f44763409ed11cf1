/*
 * Builds a classification tree from numeric sample vectors by choosing, at each level, the input
 * with the highest information gain ratio. Learn is the entry point: it scores every used variable
 * through the entropy helpers, splits the samples by the winner (category buckets for discrete
 * inputs, below or at-or-above a threshold for continuous ones) and recurses on each part. Nodes
 * link themselves to their parent when constructed, so the tree exists through the returned root's
 * children lists. DTNode.Decide then walks down from the root, taking the first child whose
 * operator test holds. The nested set classes hold variables, samples and categories and read or
 * write them as semicolon-separated text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace RalmeTor.Core
{
    /// <summary>
    /// Holds only the variable definitions, the category count and the depth limit; sample data is
    /// passed to Learn on each call.
    /// </summary>
    public class DecisionTree
    {
        private DTVariableSet variables;
        /// <summary>
        /// Number of output labels; every output given to Learn must lie in 0..numCategories-1
        /// because Entropy indexes its probability array by label.
        /// </summary>
        private int numCategories;
        /// <summary>
        /// Nodes that would sit at depth maxDepth-1 or deeper become leaves, so with 10 the deepest
        /// leaf is at depth 9; the constructor always replaces this initial value.
        /// </summary>
        private int maxDepth = 10;

        public DecisionTree(DTVariableSet variables, int numCategories, int maxDepth)
        {
            this.variables = variables;
            this.numCategories = numCategories;
            this.maxDepth = maxDepth;
        }

        /// <summary>
        /// Shannon entropy in nats (natural log) of a label array, each label an index below
        /// numClasses. Example: {0,0,1,1} gives p = 0.5, 0.5 and -2*0.5*ln 0.5 ≈ 0.693; one label
        /// repeated gives 0, and an empty array leaves every p at 0 and also returns 0.
        /// </summary>
        private double Entropy(int[] outputs, int numClasses)
        {
            float[] p = new float[numClasses];
            double entropy = 0;

            //calculate p
            for (int i = 0; i < outputs.Length; i++)
            {
                p[outputs[i]] += (1f / outputs.Length);
            }
            for (int i = 0; i < p.Length; i++)
            {
                // Zero-probability classes are skipped because 0 * log 0 evaluates to not-a-number
                // instead of the limit 0.
                if (p[i] != 0)
                {
                    entropy += -p[i] * Math.Log(p[i]);
                }
            }

            return entropy;
        }

        /// <summary>
        /// Conditional entropy of the outputs given one input: samples are bucketed by the input's
        /// category (or, for a continuous input, 0 below value and 1 at or above it) and each
        /// bucket's output entropy is weighted by its share of samples. Example: outputs {0,0,1,1}
        /// with buckets {0,0,1,1} give 0.5*0 + 0.5*0 = 0, while buckets {0,1,0,1} give 0.5*0.693 +
        /// 0.5*0.693 = 0.693.
        /// </summary>
        private double EntropyKnowingInput(int inputId, double[][] inputs, int[] outputs, double value = 0)
        {
            double[] p = new double[variables.data[inputId].numClasses];
            List<int>[] outs = new List<int>[variables.data[inputId].numClasses];
            for (int i = 0; i < variables.data[inputId].numClasses; i++)
            {
                outs[i] = new List<int>();
            }

            //count every repetition
            for (int i = 0; i < inputs.Length; i++)
            {
                // A discrete input's value is truncated to an int and used directly as the bucket
                // index, so it must lie in 0..numClasses-1 of that variable.
                int inp = (int)inputs[i][inputId];
                if (variables.data[inputId].isContinuous)
                {
                    inp = inputs[i][inputId] < value ? 0 : 1;
                }
                p[inp]++;

                outs[inp].Add(outputs[i]);
            }

            double entropy = 0;

            for (int i = 0; i < variables.data[inputId].numClasses; i++)
            {
                // An empty bucket has weight 0 and Entropy of an empty array is 0, so categories
                // absent from this subset add nothing.
                entropy += (p[i] / outputs.Length) * Entropy(outs[i].ToArray(), numCategories);
            }

            return entropy;
        }

        /// <summary>
        /// Gain is how much knowing the input lowers output entropy; it is 0 when every bucket
        /// keeps the same label mix as the whole set.
        /// </summary>
        private double InformationGain(int inputId, double[][] inputs, int[] outputs, double value = 0)
        {
            return Entropy(outputs, numCategories) - EntropyKnowingInput(inputId, inputs, outputs, value);
        }

        /// <summary>
        /// Split information: entropy of how the samples spread over the input's buckets, using the
        /// same bucketing as EntropyKnowingInput. Dividing by it penalises inputs that scatter
        /// samples over many small buckets.
        /// </summary>
        private double EntropyInput(int inputId, double[][] inputs, double value = 0)
        {
            List<int> inps = new List<int>();
            for (int i = 0; i < inputs.Length; i++)
            {
                int inp = (int)inputs[i][inputId];
                if (variables.data[inputId].isContinuous)
                {
                    inp = inputs[i][inputId] < value ? 0 : 1;
                }
                inps.Add(inp);
            }

            return Entropy(inps.ToArray(), variables.data[inputId].numClasses);
        }

        /// <summary>
        /// When every sample lands in one bucket both gain and split entropy are 0, the quotient is
        /// not-a-number, and the &gt; tests in the callers reject it, so such a split is never
        /// preferred.
        /// </summary>
        private double InformationGainRatio(int inputId, double[][] inputs, int[] outputs, double value = 0)
        {
            return InformationGain(inputId, inputs, outputs, value) / EntropyInput(inputId, inputs, value);
        }

        /// <summary>
        /// Tries each distinct value of a continuous input as the threshold and returns the best
        /// ratio, handing that threshold back through maxRatioValue. Example: values {1,3,5} test
        /// thresholds 1 (all samples at or above it), 3 ({1} against {3,5}) and 5 ({1,3} against
        /// {5}). If no threshold scores above 0, the smallest value is returned with ratio 0.
        /// </summary>
        private double MaxInformationGainRatio(int inputId, double[][] inputs, int[] outputs, out double maxRatioValue)
        {
            double ratio = 0;
            double maxRatio = 0;
            int maxId = 0;

            //sort inputs
            SortedList<double, int> sortedInputs = new SortedList<double, int>();
            // Repeated values are added once, so each threshold is scored once, in ascending
            // order; since only a strictly greater ratio replaces the best, ties keep the lowest
            // threshold.
            for (int i = 0; i < inputs.Length; i++)
            {
                if (!sortedInputs.ContainsKey(inputs[i][inputId]))
                {
                    sortedInputs.Add(inputs[i][inputId], i);
                }
            }

            for (int i = 0; i < sortedInputs.Count; i++)
            {
                ratio = InformationGainRatio(inputId, inputs, outputs, sortedInputs.Keys[i]);
                if (ratio > maxRatio)
                {
                    maxRatio = ratio;
                    maxId = i;
                }
            }

            maxRatioValue = sortedInputs.Keys[maxId];
            return maxRatio;
        }

        /// <summary>
        /// Groups sample rows and their labels by bucket with the same rule as the entropy helpers,
        /// so the split matches what was scored. Only buckets that receive at least one sample get
        /// a key, so callers must check ContainsKey; it returns true in every case.
        /// </summary>
        private bool SplitData(double[][] inputs, int[] outputs, int inputId,
            out Dictionary<int, List<double[]>> splitInputs, out Dictionary<int, List<int>> splitOutputs, double value = 0)
        {
            splitInputs = new Dictionary<int, List<double[]>>();
            splitOutputs = new Dictionary<int, List<int>>();

            //split inputs and outputs according to information gain
            for (int i = 0; i < inputs.Length; i++)
            {
                int inp = (int)inputs[i][inputId];
                if (variables.data[inputId].isContinuous)
                {
                    inp = inputs[i][inputId] < value ? 0 : 1;
                }
                if (!splitInputs.ContainsKey(inp))
                {
                    splitInputs.Add(inp, new List<double[]>());
                    splitOutputs.Add(inp, new List<int>());
                }
                splitInputs[inp].Add(inputs[i]);
                splitOutputs[inp].Add(outputs[i]);
            }

            return true;
        }

        /// <summary>
        /// True when all labels equal the first; an empty array also counts as uniform.
        /// </summary>
        private bool OutputIsUnique(int[] outputs)
        {
            if (outputs.Length == 0)
            {
                return true;
            }

            for (int i = 0; i < outputs.Length; i++)
            {
                if (outputs[0] != outputs[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Recursively grows the subtree for one subset of samples. parentNode, op and value
        /// describe the edge from the parent: the created node stores op and value so the parent's
        /// Decide can test it. Returns null on empty or mis-sized input, a DTLeaf when the labels
        /// agree or the depth limit is hit, and otherwise a DTNode whose children were attached
        /// during the recursive calls.
        /// </summary>
        public DTAbstractNode Learn(double[][] inputs, int[] outputs,
            DTAbstractNode parentNode = null, DTOperators op = DTOperators.None, double value = 0)
        {
            if (inputs.Length == 0)
            {
                Debug.LogWarning("There are no inputs !");
                return null;
            }
            // Each row must hold exactly one value per variable; only the first row is checked.
            if (variables.data.Count != inputs[0].Length)
            {
                Debug.LogWarning("Variable inputs size is not coherent !");
                return null;
            }
            if (parentNode != null && parentNode.depth + 1 >= maxDepth)
            {
                Debug.LogWarning("Max depth reached !");
            }
            // A leaf takes the label of the first sample, not the most frequent one, so at the
            // depth limit with mixed labels the other labels are dropped.
            if (OutputIsUnique(outputs) || (parentNode != null && parentNode.depth + 1 >= maxDepth))
            {
                if (outputs.Length != 0)
                {
                    return new DTLeaf(parentNode, op, value, outputs[0]);
                }
            }

            //calculate max ratio over inputs
            double gainRatio = 0;
            // Selection keeps the strictly best ratio; if no used variable scores above 0, maxId
            // and maxValue stay 0 and the split falls back to variable 0.
            double maxGainRatio = 0;
            double maxValue = 0;
            double valueRatio = 0;
            int maxId = 0;
            for (int i = 0; i < variables.data.Count; i++)
            {
                // Variables with isUsed false are never scored, but a chosen variable stays
                // eligible in deeper calls, so the same input can be split again at another
                // threshold.
                if (!variables.data[i].isUsed)
                {
                    continue;
                }
                if (!variables.data[i].isContinuous)
                {
                    gainRatio = InformationGainRatio(i, inputs, outputs);
                }
                else
                {
                    // valueRatio is overwritten for every continuous variable, so it is copied
                    // into maxValue only when that variable becomes the best.
                    gainRatio = MaxInformationGainRatio(i, inputs, outputs, out valueRatio);
                }

                if (gainRatio > maxGainRatio)
                {
                    maxGainRatio = gainRatio;
                    maxId = i;
                    if (variables.data[i].isContinuous)
                    {
                        maxValue = valueRatio;
                    }
                }
            }

            //create node tree with out child
            DTAbstractNode node = new DTNode(parentNode, op, value, maxId);

            //split data
            if (SplitData(inputs, outputs, maxId, out Dictionary<int, List<double[]>> splitInputs, out Dictionary<int, List<int>> splitOutputs, maxValue))
            {
                //learn from splitted data
                for (int i = 0; i < variables.data[maxId].numClasses; i++)
                {
                    //if numcategories is too high
                    if (!splitOutputs.ContainsKey(i))
                    {
                        // A bucket with no samples, such as a category missing from this subset,
                        // gets no child, so Decide returns -1 for inputs that would land there.
                        continue;
                    }

                    // Discrete children test Equal against their bucket index; continuous children
                    // test below the threshold (bucket 0) or at-or-above it (bucket 1), mirroring
                    // the split rule. Example: threshold 3 yields a LessThan 3 child and a
                    // GreaterThanOrEqual 3 child.
                    double childValue = i;
                    DTOperators childOp = DTOperators.Equal;
                    if (variables.data[maxId].isContinuous)
                    {
                        childValue = maxValue;
                        childOp = i == 0 ? DTOperators.LessThan : DTOperators.GreaterThanOrEqual;
                    }
                    // The returned child is not stored here: the node constructors add each new
                    // node to its parent's children list, and that is what builds the tree.
                    Learn(splitInputs[i].ToArray(), splitOutputs[i].ToArray(), node, childOp, childValue);
                }
            }

            return node;
        }

        /// <summary>
        /// Base of tree nodes: holds the edge test (op and value) the parent checks to pick this
        /// node, plus links to parent and children and the depth.
        /// </summary>
        [Serializable]
        public abstract class DTAbstractNode
        {
            public DTOperators op;
            public double value;

            [SerializeField]
            [HideInInspector]
            protected DTAbstractNode parent;
            /// <summary>
            /// Set by DTNode.Decide on each child it tests, recording the last path taken; children
            /// after the matching one keep their earlier value.
            /// </summary>
            [HideInInspector]
            public bool isDecided;
            /// <summary>
            /// Root is 0 and each child one more than its parent; Learn compares it with maxDepth.
            /// </summary>
            [HideInInspector]
            public int depth = 0;

            [SerializeField]
            [HideInInspector]
            protected List<DTAbstractNode> children = new List<DTAbstractNode>();

            /// <summary>
            /// Registering with the parent here is what links the tree; Learn relies on it instead
            /// of collecting returned children.
            /// </summary>
            public DTAbstractNode(DTAbstractNode parent, DTOperators op, double v)
            {
                this.parent = parent;
                if (parent != null && !parent.children.Contains(this))
                {
                    parent.children.Add(this);
                }
                this.op = op;
                depth = parent == null ? 0 : parent.depth + 1;
                value = v;
            }

            /// <summary>
            /// Pre-order dump, one line per node with its children after it; nesting shows only
            /// through the depth field.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("children ").Append(children.Count)
                    .Append(" / op ").Append(op).Append(" / isDecided ").Append(isDecided).Append(" / depth ").Append(depth);
                sb.Append(" / value ").Append(value);
                if (this is DTLeaf)
                {
                    sb.Append(" / output ").Append((this as DTLeaf).GetOutput());
                }
                sb.Append("\n");

                for (int i = 0; i < children.Count; i++)
                {
                    sb.Append(children[i].ToString());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Inner node that splits on the sample value at index inputId.
        /// </summary>
        [Serializable]
        public class DTNode : DTAbstractNode
        {
            public int inputId;

            public DTNode(DTAbstractNode parent, DTOperators op, double value, int inputId) : base(parent, op, value)
            {
                this.inputId = inputId;
            }

            /// <summary>
            /// Routes one sample down the tree: checks children in list order, follows the first
            /// whose operator holds for input[inputId], and returns the reached leaf's label.
            /// Returns -1 when no child matches, such as a discrete value not seen in training.
            /// Example: with children LessThan 3 and GreaterThanOrEqual 3, input 4 fails the first,
            /// passes the second and continues below it.
            /// </summary>
            public virtual int Decide(double[] input)
            {
                if (children == null)
                {
                    return -1;
                }

                for (int i = 0; i < children.Count; i++)
                {
                    bool decide = false;
                    double value = children[i].value;
                    // None, Max and any unlisted value leave decide false, so such a child is
                    // never taken; Equal is an exact double comparison, so discrete inputs must
                    // carry the same whole numbers used in training.
                    switch (children[i].op)
                    {
                        case DTOperators.Equal:
                            decide = input[inputId] == value;
                            break;
                        case DTOperators.GreaterThan:
                            decide = input[inputId] > value;
                            break;
                        case DTOperators.GreaterThanOrEqual:
                            decide = input[inputId] >= value;
                            break;
                        case DTOperators.LessThan:
                            decide = input[inputId] < value;
                            break;
                        case DTOperators.LessThanOrEqual:
                            decide = input[inputId] <= value;
                            break;
                    }
                    children[i].isDecided = decide;
                    if (decide && children[i] as DTNode != null)
                    {
                        return (children[i] as DTNode).Decide(input);
                    }
                    if (decide && children[i] as DTLeaf != null)
                    {
                        return (children[i] as DTLeaf).GetOutput();
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Terminal node holding the predicted category index.
        /// </summary>
        [Serializable]
        public class DTLeaf : DTAbstractNode
        {
            protected int output = 0;

            public DTLeaf(DTAbstractNode parent, DTOperators op, double value, int output) : base(parent, op, value)
            {
                this.output = output;
            }

            public int GetOutput()
            {
                return output;
            }
        }

        /// <summary>
        /// Describes one input column: continuous columns are split by a threshold into two
        /// buckets, discrete ones use their value as a bucket index below numClasses.
        /// </summary>
        [Serializable]
        public class DTVariable
        {
            public string name;
            public bool isContinuous = true;
            public int numClasses = 2;
            public bool isUsed = true;

            public DTVariable(string n = "", bool isContinuous = true, int numClasses = 2, bool isUsed = true)
            {
                name = n;
                this.isContinuous = isContinuous;
                // A continuous variable always gets 2 buckets here (below and at-or-above the
                // threshold); FromString does not reapply this and takes the stored count.
                this.numClasses = isContinuous ? 2 : numClasses;
                this.isUsed = isUsed;
            }

            /// <summary>
            /// Serialises as name;isContinuous;numClasses;isUsed, e.g. speed;True;2;True, the
            /// layout FromString reads back; a name containing ';' would shift the fields.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(name).Append(';').Append(isContinuous).Append(';').Append(numClasses).Append(';').Append(isUsed);
                return sb.ToString();
            }

            public virtual void FromString(string text)
            {
                string[] l_Labels = text.Split(';');
                name = l_Labels[0];
                isContinuous = bool.Parse(l_Labels[1]);
                numClasses = int.Parse(l_Labels[2]);
                isUsed = bool.Parse(l_Labels[3]);
            }
        }

        /// <summary>
        /// Ordered variable list; entry i describes column i of every sample input.
        /// </summary>
        [Serializable]
        public class DTVariableSet
        {
            //every input has a category
            public List<DTVariable> data = new List<DTVariable>();

            public void Clear()
            {
                data.Clear();
            }

            public void AddVariable(string n = "variable")
            {
                data.Add(new DTVariable(n));
            }

            /// <summary>
            /// Writes one ToString line per variable, overwriting the file; an empty path does
            /// nothing.
            /// </summary>
            public void SaveVariables(string file)
            {
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Count; i++)
                {
                    // A null entry writes an empty line.
                    sb.Append(data[i]?.ToString() + "\n");
                }

                File.WriteAllText(file, sb.ToString());
            }

            /// <summary>
            /// Replaces the set from a file written by SaveVariables, one variable per line; the
            /// current list is kept when the path is empty or the file is missing.
            /// </summary>
            public void LoadVariables(string file)
            {
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }
                if (!File.Exists(file))
                {
                    return;
                }

                data.Clear();

                StreamReader reader = File.OpenText(file);
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    // Each line gets a fresh DTVariable whose defaults FromString then overwrites.
                    DTVariable l_Label = new DTVariable();
                    l_Label.FromString(line);
                    data.Add(l_Label);
                }
                reader.Close();
            }
        }

        /// <summary>
        /// One training example: input values in variable order and its category index.
        /// </summary>
        [Serializable]
        public class Sample
        {
            public double[] input;
            public int output;

            public Sample(double[] input, int output)
            {
                this.input = input;
                this.output = output;
            }
        }

        [Serializable]
        public class SampleSet
        {
            //every input has a category
            public List<Sample> data = new List<Sample>();

            /// <summary>
            /// Labels in sample order, aligned index for index with the input rows XdeDecisionTree
            /// passes to Learn.
            /// </summary>
            public int[] GetOutput()
            {
                int[] outputs = new int[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    outputs[i] = data[i].output;
                }
                return outputs;
            }

            public void Clear()
            {
                data.Clear();
            }

            /// <summary>
            /// Writes each sample as its inputs followed by its label, separated by ';', e.g.
            /// inputs {0.5, 2} with label 1 become 0.5;2;1. Inputs use invariant culture, so the
            /// decimal separator is always a dot.
            /// </summary>
            public void SaveSamples(string file)
            {
                if(string.IsNullOrEmpty(file))
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < data.Count; i++)
                {
                    for (int j = 0; j < data[i].input.Length; j++)
                    {
                        sb.Append(data[i].input[j].ToString(CultureInfo.InvariantCulture.NumberFormat) + ";");
                    }
                    sb.Append(data[i].output.ToString() + "\n");
                }

                //for test resource
                if (File.Exists(file))
                {
                    // File.WriteAllText fails on a read-only file, so the attribute is reset
                    // first.
                    File.SetAttributes(file, FileAttributes.Normal);
                }

                File.WriteAllText(file, sb.ToString());
            }

            /// <summary>
            /// Replaces the samples from a ';'-separated file whose last field per line is the
            /// integer label and whose other fields are the inputs; the current list is kept when
            /// the path is empty or the file is missing.
            /// </summary>
            public void LoadSamples(string file)
            {
                if (string.IsNullOrEmpty(file))
                {
                    return;
                }
                if (!File.Exists(file))
                {
                    return;
                }

                data.Clear();

                StreamReader reader = File.OpenText(file);
                string line = "";
                while ((line = reader.ReadLine()) != null)
                {
                    string[] split = line.Split(';');

                    double[] inputs = new double[split.Length - 1];

                    for (int split_idx = 0; split_idx < split.Length - 1; split_idx++)
                    {
                        try
                        {
                            // French number format (comma decimal) is tried first; a field it
                            // rejects is retried with the invariant format, which reads a dot as
                            // the decimal separator.
                            inputs[split_idx] = double.Parse(split[split_idx], new CultureInfo("fr-FR"));
                        }
                        catch (System.FormatException ex)
                        {
                            try
                            {
                                inputs[split_idx] = double.Parse(split[split_idx], CultureInfo.InvariantCulture.NumberFormat);
                            }
                            catch(System.FormatException)
                            {
                                // When both formats fail, the first exception is logged and the
                                // field stays 0; the rest of the line is still read.
                                Debug.LogException(ex);
                                continue;
                            }
                        }
                    }

                    // The label has no fallback: a non-integer last field throws out of this
                    // method.
                    data.Add(new Sample(inputs, int.Parse(split[split.Length - 1])));
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Output category: display name and optional image; its position in CategorySet.data is
        /// the label stored in samples.
        /// </summary>
        [Serializable]
        public class Category
        {
            public string category;
            public Texture2D categoryImage;

            public Category(string cat, Texture2D img)
            {
                category = cat;
                categoryImage = img;
            }
        }

        [Serializable]
        public class CategorySet
        {
            public List<Category> data = new List<Category>();

            /// <summary>
            /// Names in label order.
            /// </summary>
            public List<string> GetCategories()
            {
                List<string> categories = new List<string>();
                for (int i = 0; i < data.Count; i++)
                {
                    categories.Add(data[i].category);
                }
                return categories;
            }

            public void AddCategory(string n = "category")
            {
                data.Add(new Category(n, null));
            }

            /// <summary>
            /// Rebuilds the list from every Texture2D under a Resources-relative path, one category
            /// per texture named after it; the list is cleared even when nothing is found.
            /// </summary>
            public void SetCategoriesFromResources(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                Clear();

                Texture2D[] textures = Resources.LoadAll(path, typeof(Texture2D)).Cast<Texture2D>().ToArray();
                for (int i = 0; i < textures.Length; i++)
                {
                    data.Add(new Category(textures[i].name, textures[i]));
                }
            }

            /// <summary>
            /// Rebuilds the list from a folder on disk, one category per .png file named after the
            /// file. Order follows the file listing, and samples store indices, so changing the
            /// folder can change what stored labels mean.
            /// </summary>
            public void SetCategoriesFromFolder(string path)
            {
                if (string.IsNullOrEmpty(path))
                {
                    return;
                }
                if (!Directory.Exists(path))
                {
                    return;
                }
                Clear();

                // A folder inside the project's Resources is loaded through Resources instead,
                // using the part of the path after the first "Resources/".
                if (path.Contains(Application.dataPath) && path.Contains("Resources/"))
                {
                    string[] splitPath = path.Split(new string[] { "Resources/" }, StringSplitOptions.None);
                    if (splitPath.Length > 1)
                    {
                        SetCategoriesFromResources(splitPath[1]);
                        return;
                    }
                }

                string[] filenames = Directory.GetFiles(path, "*.png");

                for (int i = 0; i < filenames.Length; i++)
                {
                    string name = Path.GetFileNameWithoutExtension(filenames[i]);
                    byte[] fileData = File.ReadAllBytes(filenames[i]);
                    // LoadImage replaces the placeholder 256x256 size with the image's own size.
                    Texture2D tex = new Texture2D(256, 256);
                    tex.LoadImage(fileData);
                    data.Add(new Category(name, tex));
                }
            }

            /// <summary>
            /// Out-of-range ids are ignored here, and GetImage returns null for them.
            /// </summary>
            public void SetImage(int catId, Texture2D img)
            {
                if (catId < 0 || catId >= data.Count)
                {
                    return;
                }
                data[catId].categoryImage = img;
            }

            public Texture2D GetImage(int catId)
            {
                if (catId < 0 || catId >= data.Count)
                {
                    return null;
                }
                return data[catId].categoryImage;
            }

            public void Clear()
            {
                data.Clear();
            }
        }
    }
}
