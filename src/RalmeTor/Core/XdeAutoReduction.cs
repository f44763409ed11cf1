/*
 * Builds a graph of the scene's enabled rigid bodies and joints, decides for each joint whether it
 * is reduced, and can write that choice back onto the joints. ResolveKinematicGraphReduction sets
 * the order of the steps. BuildGraph rebuilds the nodes and edges from scratch. FirstGraphAnalysis
 * rejects the graph when a body has several demanded-reduced incoming joints, or when a part not
 * connected to ground has no body free of them. GenerateKinematicSolution keeps the
 * demanded-reduced joints and greedily adds AUTO joints, most costly first, while every body keeps
 * at most one parent and no loop forms. The node and edge lists and the two maps hold the result,
 * which GetJointSuggestedMode, ApplyReduction and ResetReduction read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core.Monitoring;

namespace RalmeTor.Core
{
    public class XdeAutoReduction
    {

        /// <summary>
        /// One vertex per enabled rigid body, plus a ground vertex with no body; inEdges holds
        /// joints where it is the child and outEdges joints where it is the parent.
        /// </summary>
        public class BodyNode
        {
            public XdeRigidBody body;
            public String name;
            public List<Edge> outEdges;
            public List<Edge> inEdges;
            public Edge parentEdge;
            /// <summary>
            /// Vertex in the directed graph of joints chosen as reduced; GenerateKinematicSolution
            /// creates a new one on each run.
            /// </summary>
            public BasicNode basicNode;
            /// <summary>
            /// Set by BasicDFS; nodes are created fresh by each BuildGraph, so every search starts
            /// with all of them unexplored.
            /// </summary>
            public bool explored;
            /// <summary>
            /// Counts incoming joints whose demanded mode is REDUCED; FirstGraphAnalysis treats
            /// more than one as illegal and zero as a possible entry of a part.
            /// </summary>
            public int reducedIncomingConstraints;
            /// <summary>
            /// Position in nodes; the ground node keeps the default 0.
            /// </summary>
            public int index;

            public BodyNode(XdeRigidBody rbody, String n)
            {
                body = rbody;
                name = n;
                outEdges = new List<Edge>();
                inEdges = new List<Edge>();
            }

            /// <summary>
            /// Counts every incoming joint whatever its mode, unlike reducedIncomingConstraints.
            /// </summary>
            public int NumParents
            {
                get { return inEdges.Count; }
            }
        }

        /// <summary>
        /// One joint from a parent node to a child node; demandedMode is what the joint asks for,
        /// and suggestedMode is the outcome, which starts equal to it and is changed only for AUTO
        /// joints.
        /// </summary>
        public class Edge
        {
            public XdeJoint joint;
            public string name;
            public ReductionMode demandedMode;
            public ReductionMode suggestedMode;
            public BodyNode parentNode;
            public BodyNode childNode;
            /// <summary>
            /// Priority of an AUTO joint, set by GetLinkMaximalizeCost; higher values are tried
            /// first.
            /// </summary>
            public int maximalizeCost;
            /// <summary>
            /// Sum of 6 for each enabled monitor or controller targeting this joint.
            /// </summary>
            public int opportunityCost;

            /// <summary>
            /// Stays true for an edge with no joint; otherwise it comes from the joint.
            /// </summary>
            public bool alwaysReduced = true;

            /// <summary>
            /// A joint that is always reduced demands REDUCED whatever its reductionMode says; only
            /// other joints use their own mode.
            /// </summary>
            public Edge(XdeJoint xjoint, String n)
            {
                joint = xjoint;
                name = n;
                demandedMode = ReductionMode.REDUCED;
                if (xjoint != null)
                {
                    alwaysReduced = xjoint.IsAlwaysReduced();
                    if (!alwaysReduced)
                    {
                        demandedMode = joint.reductionMode;
                    }
                }
                suggestedMode = demandedMode;
            }

            /// <summary>
            /// True only for an optional joint that explicitly asks not to be reduced.
            /// </summary>
            public bool NeverReduced
            {
                get { return !alwaysReduced && demandedMode == ReductionMode.NOT_REDUCED; }
            }

            public bool RealEdge
            {
                get { return joint != null; }
            }

        }

        /// <summary>
        /// Vertex of the directed graph of chosen reduced joints; hasParent marks that a reduced
        /// joint already enters it, which bars any later AUTO joint into it.
        /// </summary>
        public class BasicNode
        {
            public bool hasParent;
            public List<BasicNode> childrenNodes = new List<BasicNode>();
        }


        /// <summary>
        /// A body or joint that was disabled when the graph was built has no entry here.
        /// </summary>
        private Dictionary<XdeRigidBody, BodyNode> nodeMap = new Dictionary<XdeRigidBody, BodyNode>();
        private Dictionary<XdeJoint, Edge> edgeMap = new Dictionary<XdeJoint, Edge>();
        /// <summary>
        /// Ground is always first, so the first part FirstGraphAnalysis finds is the one that
        /// contains ground.
        /// </summary>
        private List<BodyNode> nodes = new List<BodyNode>();
        private List<Edge> edges = new List<Edge>();

        private BodyNode groundNode;

        /// <summary>
        /// Added to a joint's cost when HasReducedFeatures reports true.
        /// </summary>
        private const int FeatureLossCost = 6;

        private bool illegalGraph;
        private List<String> illegalIssues;

        public List<BodyNode> Nodes
        {
            get { return nodes; }
        }

        public List<Edge> Edges
        {
            get { return edges; }
        }


        /// <summary>
        /// Answers from the last built graph; a joint absent from it, such as a disabled one, logs
        /// a warning and reads as NOT_REDUCED.
        /// </summary>
        public ReductionMode GetJointSuggestedMode(XdeJoint joint)
        {
            Edge edge;
            if (edgeMap.TryGetValue(joint, out edge))
            {
                return edge.suggestedMode;
            }
            Debug.LogWarning("Joint " + joint.name + "not found in Reduction graph map");
            return ReductionMode.NOT_REDUCED;
        }

        public void BuildGraph()
        {
            nodes.Clear();
            nodeMap.Clear();
            edges.Clear();
            edgeMap.Clear();

            // nodes.size() at least has ground.
            XdeRigidBody[] bodies = GameObject.FindObjectsOfType<XdeRigidBody>();
            XdeJoint[] joints = GameObject.FindObjectsOfType<XdeJoint>();

            // Ground goes in before any body, so its index is 0 and joints without an enabled
            // parent can hang from it.
            groundNode = new BodyNode(null, "ground");
            nodes.Add(groundNode);

            foreach (XdeRigidBody body in bodies)
            {
                if (body.isActiveAndEnabled)
                {
                    Int32 i = nodes.Count;
                    BodyNode node = new BodyNode(body, body.name);
                    node.index = i;

                    nodeMap[body] = node;
                    nodes.Add(node);
                }
            }

            foreach (XdeJoint joint in joints)
            {
                if (joint.isActiveAndEnabled)
                {
                    // When childBody is unset, the child is the body on the joint's own object.
                    XdeRigidBody cbody = joint.childBody;
                    if (cbody == null)
                    {
                        cbody = joint.GetComponent<XdeRigidBody>();
                    }
                    if (cbody != null && cbody.isActiveAndEnabled)
                    {
                        Edge edge = new Edge(joint, joint.name);
                        BodyNode childNode = nodeMap[cbody];
                        edge.childNode = childNode;
                        childNode.inEdges.Add(edge);
                        // Only demanded-REDUCED joints count here; AUTO joints are decided later
                        // and take no part in the legality check.
                        if (edge.demandedMode == ReductionMode.REDUCED)
                        {
                            childNode.reducedIncomingConstraints++;
                        }

                        BodyNode parentNode;
                        // A missing or disabled parent body makes the joint hang from ground.
                        if (joint.parentBody != null && joint.parentBody.isActiveAndEnabled)
                        {
                            parentNode = nodeMap[joint.parentBody];
                        }
                        else
                        {
                            parentNode = groundNode;
                        }
                        edge.parentNode = parentNode;
                        parentNode.outEdges.Add(edge);

                        edges.Add(edge);
                        edgeMap.Add(joint, edge);
                    }
                }
            }
        }

        /// <summary>
        /// The order matters: the analysis needs the freshly built graph, and the solution needs a
        /// legal one. On an illegal graph each issue is logged and the exception is thrown before
        /// any joint is touched. With applyReduction false, the choice is only stored in the edges,
        /// where GetJointSuggestedMode can read it.
        /// </summary>
        public void ResolveKinematicGraphReduction(bool applyReduction)
        {
            BuildGraph();

            FirstGraphAnalysis();
            if (illegalGraph)
            {
                foreach (String issue in illegalIssues)
                {
                    Debug.LogError(issue);
                }
                throw new Exception("Requested Kinematic Graph is illegal, aborting physic start");
            }
            
            GenerateKinematicSolution();

            if (applyReduction)
            {
                ApplyReduction();
            }
        }


        /// <summary>
        /// Costs add onto the zero of edges that BuildGraph has just created, so this expects to
        /// run once per build.
        /// </summary>
        private void AddOpportunityCosts()
        {
            XdeUnitJointMonitor[] jointMonitors = GameObject.FindObjectsOfType<XdeUnitJointMonitor>();
            foreach (XdeUnitJointMonitor unitJointMonitor in jointMonitors)
            {
                if (unitJointMonitor.isActiveAndEnabled && 
                    unitJointMonitor.targetJoint != null &&
                    unitJointMonitor.targetJoint.isActiveAndEnabled)
                {
                    // Each active monitor or controller on a joint adds 6, so a joint with both a
                    // PID controller and a dry friction control gains 12. A target joint that was
                    // skipped when the graph was built, which happens when its child body is
                    // missing or disabled, has no edge and is ignored.
                    Edge edge;
                    if (edgeMap.TryGetValue(unitJointMonitor.targetJoint, out edge))
                        edge.opportunityCost += 6;
                }
            }
            XdeJointDryFrictionControl[] dfc = GameObject.FindObjectsOfType<XdeJointDryFrictionControl>();
            foreach (XdeJointDryFrictionControl dryFrictionControl in dfc)
            {
                if (dryFrictionControl.isActiveAndEnabled &&
                    dryFrictionControl.targetJoint != null &&
                    dryFrictionControl.targetJoint.isActiveAndEnabled)
                {
                    Edge edge;
                    if (edgeMap.TryGetValue(dryFrictionControl.targetJoint, out edge))
                        edge.opportunityCost += 6;
                }
            }
            XdeUnitJointPDController[] pdController = GameObject.FindObjectsOfType<XdeUnitJointPDController>();
            foreach (XdeUnitJointPDController jointPDcontroller in pdController)
            {
                if (jointPDcontroller.isActiveAndEnabled &&
                    jointPDcontroller.targetJoint != null &&
                    jointPDcontroller.targetJoint.isActiveAndEnabled)
                {
                    Edge edge;
                    if (edgeMap.TryGetValue(jointPDcontroller.targetJoint, out edge))
                        edge.opportunityCost += 6;
                }
            }
            XdeUnitJointPIDController[] pidController = GameObject.FindObjectsOfType<XdeUnitJointPIDController>();
            foreach (XdeUnitJointPIDController pid in pidController)
            {
                if (pid.isActiveAndEnabled &&
                    pid.targetJoint != null &&
                    pid.targetJoint.isActiveAndEnabled)
                {
                    Edge edge;
                    if (edgeMap.TryGetValue(pid.targetJoint, out edge))
                        edge.opportunityCost += 6;
                }
            }
        }

        /// <summary>
        /// Example: an AUTO ball joint with reduced features and one PID controller scores 3 + 6 +
        /// 6 = 15, while a plain fixed joint scores 6, so the ball joint is tried first.
        /// Always-reduced joints score 0 but are never sorted, since they demand REDUCED.
        /// </summary>
        private void GetLinkMaximalizeCost(Edge edge)
        {
            if (!edge.RealEdge || edge.alwaysReduced)
            {
                edge.maximalizeCost = 0;
            }
            else
            {
                int cost = 0;
                XdeJoint joint = edge.joint;

                // Fixed joints cost 6, ball joints 3 and every other joint type 5.
                if(joint is XdeFixedJoint)
                {
                    cost = 6;
                }
                else if (joint is XdeBallJoint)
                {
                    cost = 3;
                }
                else
                {
                    cost = 5;
                }
                if (joint.HasReducedFeatures())
                {
                    cost += FeatureLossCost;
                }
                cost += edge.opportunityCost;
                edge.maximalizeCost = cost;
            }
            
        }

        /// <summary>
        /// Parts are found by following joints in both directions, so each part is a connected
        /// group whatever the joint directions.
        /// </summary>
        private void FirstGraphAnalysis()
        {

            List<List<BodyNode>> subgraphs = new List<List<BodyNode>>();

            foreach (BodyNode node in nodes)
            {
                if (!node.explored)
                {
                    List<BodyNode> subg = BasicDFS(node);
                    subgraphs.Add(subg);
                }
            }

            illegalGraph = false;
            illegalIssues = new List<String>();
            // The first part starts from ground, which has no incoming joints, so this part needs
            // no entry check.
            foreach (BodyNode node in subgraphs[0])
            {
                if (node.reducedIncomingConstraints > 1)
                {
                    illegalGraph = true;
                    illegalIssues.Add("Body " + node.name + " is child of several kinematic constraints");
                }
            }
            // Every other part is detached from ground and must contain a body with no
            // demanded-reduced incoming joint. Example: A->B and B->A, both REDUCED, give each
            // body a count of 1 and no entry, which is reported as cyclic.
            for (int i=1; i < subgraphs.Count; i++)
            {
                bool haveEntry = false;
                foreach (BodyNode node in subgraphs[i])
                {
                    if(node.reducedIncomingConstraints > 1)
                    {
                        illegalGraph = true;
                        illegalIssues.Add("Body " + node.name + " is child of several kinematic constraints");
                    }
                    else if (node.reducedIncomingConstraints == 0)
                    {
                        haveEntry = true;
                    }
                }
                if (!haveEntry)
                {
                    illegalGraph = true;
                    illegalIssues.Add("A cyclic reduced pattern is present in kinematic graph");
                }
            }
        }


        /// <summary>
        /// Iterative search on an explicit stack that follows both outEdges and inEdges; a node is
        /// marked explored when it is popped, and only unexplored neighbours are pushed.
        /// </summary>
        private List<BodyNode> BasicDFS(BodyNode startNode)
        {
            List<BodyNode> subg = new List<BodyNode>();
            Stack<BodyNode> stack = new Stack<BodyNode>();

            stack.Push(startNode);
            while(stack.Count > 0)
            {
                BodyNode node = stack.Pop();
                node.explored = true;
                subg.Add(node);
                foreach (Edge edge in node.outEdges)
                {
                    if (!edge.childNode.explored)
                    {
                        stack.Push(edge.childNode);
                    }
                }
                foreach (Edge edge in node.inEdges)
                {
                    if (!edge.parentNode.explored)
                    {
                        stack.Push(edge.parentNode);
                    }
                }
            }

            return subg;
        }

        /// <summary>
        /// Demanded-REDUCED joints go in unconditionally, and NOT_REDUCED joints keep the mode
        /// copied in the Edge constructor; AUTO joints are then tried from highest to lowest cost.
        /// </summary>
        private void GenerateKinematicSolution()
        {
            int nonReducedCount = 0;

            // create basic digraph nodes
            foreach (BodyNode node in nodes)
            {
                node.basicNode = new BasicNode();
            }

            List<Edge> softLinks = new List<Edge>();
            AddOpportunityCosts();
            foreach (Edge edge in edges)
            {
                GetLinkMaximalizeCost(edge);
                if ((edge.demandedMode == ReductionMode.REDUCED))
                {
                    AddEdgeToBasicGraph(edge);
                }
                else if ((edge.demandedMode == ReductionMode.AUTO))
                {
                    nonReducedCount++;
                    softLinks.Add(edge);
                }  
            }
            // Sorts in descending order; List.Sort is not stable, so the order among equal costs
            // is not fixed.
            softLinks.Sort(delegate(Edge e1, Edge e2)
            {
                return e2.maximalizeCost.CompareTo(e1.maximalizeCost);
            });
            
            int cost = 0;
            // Allocated once and cleared by each CheckCycle call, so no new stack is made per
            // joint.
            Stack<BasicNode> reusableStack = new Stack<BasicNode>(nodes.Count);
            foreach (Edge edge in softLinks)
            {
                // A child that already has a reduced parent cannot take another. Example: AUTO
                // joints of cost 15 and 6 into the same body; the 15 is accepted and the 6 becomes
                // NOT_REDUCED.
                bool cycle = edge.childNode.basicNode.hasParent;
                if (!cycle)
                {
                    // Adding parent->child closes a loop exactly when the parent can already be
                    // reached from the child through chosen joints, so the search starts at the
                    // child and looks for the parent.
                    cycle = CheckCycle(edge.childNode.basicNode, edge.parentNode.basicNode, reusableStack);
                } 
                if (cycle)
                {
                    edge.suggestedMode = ReductionMode.NOT_REDUCED;
                }
                else
                {
                    edge.suggestedMode = ReductionMode.REDUCED;
                    AddEdgeToBasicGraph(edge);
                    cost += edge.maximalizeCost;
                }
            }
        }

        /// <summary>
        /// Setting hasParent is what lets later AUTO joints into this child be refused.
        /// </summary>
        private void AddEdgeToBasicGraph(Edge e)
        {
            e.parentNode.basicNode.childrenNodes.Add(e.childNode.basicNode);
            e.childNode.basicNode.hasParent = true;
        }

        /// <summary>
        /// Depth-first search along childrenNodes that returns true as soon as end appears as a
        /// child of a popped node; start itself is never compared with end. It keeps no visited
        /// set, so if the chosen edges ever loop, the 20000-pop limit stops it with an exception
        /// instead of a result.
        /// </summary>
        private bool CheckCycle(BasicNode start, BasicNode end, Stack<BasicNode> stack)
        {
            const int safetyMaxIterations = 20000;
            int e = 0;
            stack.Clear();
            stack.Push(start);
            while (stack.Count > 0)
            {
                ++e;
                if(e == safetyMaxIterations)
                {
                    throw new Exception("infinity loop in CheckCycle");
                }
                BasicNode node = stack.Pop();
                foreach (BasicNode childNode in node.childrenNodes)
                {
                    if (childNode == end)
                    {
                        return true;
                    }
                    stack.Push(childNode);
                }

            }
            return false;
        }

        /// <summary>
        /// Writes each edge's outcome onto its joint; every edge was built from a joint, so
        /// edge.joint is set.
        /// </summary>
        private void ApplyReduction()
        {
            foreach (Edge edge in edges)
            {
                if (edge.suggestedMode == ReductionMode.REDUCED)
                {
                    edge.joint.ReductionStatus = ReductionStatus.REDUCED;
                }
                else
                {
                    edge.joint.ReductionStatus = ReductionStatus.NOT_REDUCED;
                }
            }
        }

        /// <summary>
        /// Marks the joints of the last built graph UNDECIDED; joints left out of that graph keep
        /// their status.
        /// </summary>
        public void ResetReduction()
        {
            foreach (Edge edge in edges)
            {
                edge.joint.ReductionStatus = ReductionStatus.UNDECIDED;
            }
        }
    }
}
