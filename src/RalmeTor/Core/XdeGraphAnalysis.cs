using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core
{
    public class XdeGraphAnalysis
    {
        /// <summary>
        /// Keyed by rigid body so joints can find their child and parent nodes; only active and
        /// enabled bodies are entered.
        /// </summary>
        private static Dictionary<XdeRigidBody, GraphNode> nodeMap = new Dictionary<XdeRigidBody, GraphNode>();
        private static List<GraphNode> nodes = new List<GraphNode>();
        private static List<GraphLink> links = new List<GraphLink>();
        private static GraphNode groundNode = new GraphNode(null);
        private static bool dirtyGraph = true;

        // epsilon used in the geometry test for cycles.
        public static double cycleEpsilon = 0.00001;

        // The configuration of XdeJoints when the graph was built.
        // Used to avoid building the graph several times when not needed.
        // Initialised at -1 to always build the graph the first time.
        private static int graphConfigurationVersion = -1;

        public static int Configuration { get { return graphConfigurationVersion; } }
        public static void BumpConfiguration()
        {
            // Bumping the version also marks the graph dirty, so the next BuildGraph rebuilds and
            // joints stamped with the old version can be told apart.
            graphConfigurationVersion++;
            dirtyGraph = true;
        }

        public static void SetDirty()
        {
            dirtyGraph = true;
        }

        // Builds the analysis graph within the opened scene.
        // Does nothing if the graph has already been built and the scene has not been updated accordingly.
        // If the graph is being repopulated, any previous content in the graph structures is deleted.
        public static void BuildGraph(bool force= false)
        {
            // Without force, a clean graph is reused as is; callers that must see the current
            // scene set dirtyGraph first.
            if( !force && !dirtyGraph ) return;
            nodes.Clear(); 
            nodeMap.Clear();
            links.Clear();

            // Search for all active objects.
            XdeRigidBody[] familyArray = UnityEngine.GameObject.FindObjectsOfType<XdeRigidBody>();
            XdeJoint[] jointArray = UnityEngine.GameObject.FindObjectsOfType<XdeJoint>();
            
            // A fresh ground node is made on each rebuild, so no links from the previous build
            // survive on it.
            groundNode = new GraphNode(null);
            nodes.Add(groundNode);
            // Initialize and populate node array
            foreach( var fam in familyArray )
            {
                if( fam.isActiveAndEnabled )
                { 
                    // Node list and map are filled together; index 0 of nodes is always the
                    // ground.
                    nodes.Add(nodeMap[fam] = new GraphNode(fam));
                }
            }
            foreach( var joint in jointArray)
            { 
                if( joint.isActiveAndEnabled )
                {
                    // A joint with no explicit child body falls back to the body on its own
                    // GameObject; with neither, the joint is left out of the graph.
                    XdeRigidBody body = joint.childBody ;
                    if( body == null ) body = joint.GetComponent<XdeRigidBody>();
                    if( body == null ) continue;
                    if( !body.isActiveAndEnabled ) continue;
                    // A joint whose parent body is present but inactive is skipped entirely rather
                    // than being attached to ground.
                    if( joint.parentBody != null && !joint.parentBody.isActiveAndEnabled ) continue;
                    GraphLink link = new GraphLink(joint);
                    // The child body is active here, so it was entered in nodeMap above and this
                    // lookup cannot miss.
                    link.childNode = nodeMap[body];
                    link.childNode.links.Add(link);
                    // Only reduced joints count as parents; a body with two or more reduced parent
                    // joints is flagged as overconstrained in FindCycles.
                    if( link.IsReduced )
                        link.childNode.ni.numParents ++ ;
		
                    // The inactive-parent case was already skipped above, so this falls to ground
                    // only when parentBody is null.
                    GraphNode parent = joint.parentBody==null || !joint.parentBody.isActiveAndEnabled ? groundNode : nodeMap[joint.parentBody];
                    link.parentNode = parent;
                    parent.links.Add(link);
                    links.Add(link);
                }
            }
            // Cleared last, so an exception partway through leaves the graph marked dirty and it
            // is rebuilt next time.
            dirtyGraph = false;
        }

        // Reset the structures used by graph exploration routines.
        private static void ResetGraphExploration()
        {
            foreach( GraphNode gn in nodes )
            {
                // NodeInfo.Reset also sets numParents to 0, so calling this after BuildGraph
                // discards the parent counts used by FindCycles.
                gn.ni.Reset();
                gn.explorationStep = 0;
            }
            foreach( GraphLink gl in links ) 
            {
                gl.explored = false;
                gl.isBridge = false;
                gl.cycleIsland = -1;
                gl.cycles = null;
                gl.joint.geometryIssue = false;
                // Joint flags are cleared here too, so a joint no longer in any cycle does not
                // keep stale cycle data.
                gl.joint.cyclePresent = false;
                gl.joint.cycleId = -1;
            }
        }

        // Reset the structures used by node exploration routines.
        private static void ResetNodesExploration()
        {
            foreach (GraphNode gn in nodes)
            {
                gn.ni.Reset();
            }
        }

        // Naive algorithm to find cycles in the DAG : using a spanning tree rooted at the ground, find the broken edges.
        // Also do a pass over bridges to inform the 'rigidified' status of the joints.
        public static void FindCycles()
        {
            // FindBridges calls no reset, so it relies on a fresh build leaving every node
            // unexplored; the build is forced so nodes explored by an earlier pass are searched
            // again.
            BuildGraph(true);
            FindBridges();

            // Inform the joints about their geometrical status, to help driving the MultiBody visualization and simulation.
            foreach (GraphLink gl in links)
            {
                // Stamps each joint with the configuration it was analysed against, so callers can
                // compare it with Configuration.
                gl.joint.graphConfigurationVersion = graphConfigurationVersion;

                if (gl.IsReduced)
                {
                    // A node is overconstrained if :
                    //  - it has several reduced parent joints
                    //  or
                    //  - it has a non-bridge reduced parent joint (redundant edge in a cycle)
                    if (gl.childNode.ni.numParents > 1)
                    {
                        gl.joint.reductionIssue = true; // Overconstrained due to several parents
                    }
                    else
                    {
                        // A single reduced parent is an issue only if its link lies on a cycle of
                        // reduced links, that is when it is not a bridge.
                        gl.joint.reductionIssue = !gl.isBridge;
                    }
                }
                else
                {
                    gl.joint.reductionIssue = false;
                }
            }
        }

        // Generates the bridge graph of the system, from which eventual overconstrained edges can be deducted
        // When no overconstrained edges are found, the bridge graph is a tree.
        private static void FindBridges()
        {
            foreach (GraphNode gn in nodes)
            {
                if( !gn.ni.explored )
                {
                    // One DFS per connected component, so bodies not linked to ground are still
                    // searched.
                    DFSBridgeSearch(gn);
                }
            }

        }

        ///
        /// Cycle and geometric analysis API
        /// 

        // Runs structural and geometrical analysis neede to drive the Multibody engine (among others : ad-hoc cycle handling and non busing algorithm)
        public static void PerformGeometryAnalysis()
        {
            BuildGraph();
            CycleGeometryAnalysis();
        }



        // Runs a cycle analysis that is useful for one-shot computation :
        //  - tags reduced cycles
        //  - tests the Jacobian : any singular submatrix is tagged as geometryIssue.
        private static void CycleGeometryAnalysis()
        {
            // Discover if there's any cycle in the topology.
            // If there is at least one cycle then perform :
            //  - geometry tests
            // Spin a forest on the graph
            ResetGraphExploration();

            foreach (GraphNode gn in nodes)
            {
                if (!gn.ni.explored)
                {
                    // Links used by the forest become explored; every link left unexplored closes
                    // exactly one cycle.
                    GenerateForest(gn);
                }
            }

            // Find and tag all cycles.

            // Detect cycles
            var cycleArray = new List<List<GraphLink>>();
            // Steps start at 1 so that a node's default explorationStep of 0 never matches the
            // current step; cycle index is step minus 1.
            int step = 1;

            foreach (GraphLink link in links)
            {
                if (!link.explored)
                {
                    // Each non-tree link yields one cycle, found by a fresh BFS tagged with its
                    // own step number.
                    List<GraphLink> cycle = BFSFindCycle(link, step);
                    cycleArray.Add(cycle);
                    foreach (var cyclelink in cycle)
                    {
                        if (cyclelink.cycles == null)
                        {
                            cyclelink.cycles = new List<short>();
                        }
                        cyclelink.cycles.Add((short)(step - 1));
                        cyclelink.joint.cyclePresent = true;
                    }

                    step = step + 1;
                }
            }
            // Find cycle islands :
            // Go over links, gather them by following cycles a they come.


            var islandCycleList = new List<List<GraphLink>>();
            // Each cycle's links are pushed at most once, so shared links do not cause repeated
            // work when islands are merged.
            var cycleVisited = new bool[cycleArray.Count];
            var explorationStack = new Stack<GraphLink>();

            foreach (GraphLink current in links)
            {
                // Only links that started a cycle seed an island; tree links are picked up by
                // following the cycles they belong to.
                if (!current.explored && current.cycleIsland < 0)
                {
                    explorationStack.Clear();
                    explorationStack.Push(current);
                    var island = new List<GraphLink>();

                    // Island ids index islandCycleList and are also stored on the joints as
                    // cycleId.
                    short islandId = (short)islandCycleList.Count;
                    islandCycleList.Add(island);

                    while (explorationStack.Count > 0)
                    {
                        var c = explorationStack.Pop();

                        // A link may be pushed more than once through different cycles; the first
                        // pop claims it.
                        if (c.cycleIsland >= 0) continue;

                        // link discovery
                        island.Add(c);
                        c.cycleIsland = islandId;
                        c.joint.cycleId = islandId;

                        // Follow cycle-connected links
                        foreach (var cyclenum in c.cycles)
                        {
                            if (cycleVisited[cyclenum]) continue;
                            // Add the links in the cycle to the exploration stack
                            foreach (var cycleedge in cycleArray[cyclenum])
                            {
                                if (cycleedge.cycleIsland < 0)
                                {
                                    explorationStack.Push(cycleedge);
                                }
                            }
                            cycleVisited[cyclenum] = true;
                        }
                    }
                }
            }
            // Do the geometry analysis cycle by cycle, as well as the global geometry test.
            foreach (var island in islandCycleList)
            {
                // Each island is tested on its own, so geometryIssue is set per island.
                TagGeometryTest(island, cycleEpsilon);
            }
        }

        // DFS search for bridges on the link graph.
        private static void DFSBridgeSearch(GraphNode gn)
        {
            var stack = new Stack<GraphExplorationStep>();

            // The root has no origin, so the backtrack loop and the bridge test both stop at it.
            gn.origin = null;
            gn.originLink = null;
            stack.Push(new GraphExplorationStep(gn, null, null));

            var innerStack = new List<GraphNode>();

            int discoveryCounter = 0;

            while (stack.Count > 0)
            {
                // Pop the top vertex
                GraphExplorationStep top = stack.Pop();
                GraphNode node = top.to;

                // Ignore already explored nodes
                if (node.ni.explored) continue;


                // From top, let's go !
                node.ni.explored = true;
                node.origin = top.from;
                node.originLink = top.link;
                innerStack.Add(node);
                // discovery is the DFS visit order; low starts equal to it and is lowered when a
                // back edge to an earlier node is seen.
                node.ni.discovery = node.ni.low = discoveryCounter;
                discoveryCounter++;
                // Visit links
                foreach (GraphLink link in node.links)
                {
                    // Non-reduced joints are ignored, so bridges and overconstraint are judged on
                    // the reduced sub-graph only.
                    if (!link.IsReduced) continue; // Skip irrelevant edges !
                    GraphNode oppositeNode = link.childNode != node ? link.childNode : link.parentNode;
                    // Protect link to origin : avoid swapping back and forth through an origin link
                    if (link == node.originLink) continue;

                    // Ignore when back to a previous node (the discovery becomes curved)
                    if (!oppositeNode.ni.explored)
                    {
                        stack.Push(new GraphExplorationStep(oppositeNode, node, link));// node is the origin node
                    }
                    else
                    {
                        node.ni.low = Mathf.Min(node.ni.low, oppositeNode.ni.discovery);
                    }
                }

                // Discover back edges : nodes already discovered report their new low to their ancestors
                for (var backtrack = node.origin; backtrack != null; backtrack = backtrack.origin)
                {
                    // Last common denominator : when the ancestor has already been explored, edge discovery stops
                    // Because the low was discovered and reported to further-down hierarchy levels
                    if (backtrack.ni.low <= node.ni.low) break;
                    else
                    {
                        backtrack.ni.low = node.ni.low;
                    }
                }
            }

            // Discover bridges
            foreach (var n in innerStack)
            {
                // A tree edge is a bridge when its lower node cannot reach the origin or above
                // without it, for example low 5 against origin discovery 3.
                if (n.origin != null && (n.ni.low > n.origin.ni.discovery))
                {
                    n.originLink.isBridge = true;
                }
            }
        }

        /// 
        /// Precondition checks
        /// 

        // Detects spanning-tree invalid cycles within the scene.
        public static bool CheckSceneIllegalCycles(out List<XdeJoint> problematicJoints)
        {
            problematicJoints = new List<XdeJoint>();
            // Forces a rebuild so the check reflects the scene as it is now.
            dirtyGraph = true;
            BuildGraph();
            FindCycles();
            foreach (var link in links)
            {
                if (link.joint.reductionIssue)
                    problematicJoints.Add(link.joint);
            }
            return problematicJoints.Count == 0;
        }

        // Checks the validity of the scene : 
        //  - geometric issues :
        //      - axis perpendicularity with reduced axes (implies skipping cycles for fwd-sim)
        //      - axis proportionality with prismatic joints (implies the Jacobian is singular)
        // If the scene is damaged, the boolean tells it.
        // the resulting list joints to check.
        public static bool CheckSceneProblematicGeometry(out List<XdeJoint> problematicJoints)
        {
            problematicJoints = new List<XdeJoint>(); ;
            dirtyGraph = true;
            BuildGraph();
            // CycleGeometryAnalysis resets again itself, so this extra reset does not change the
            // result.
            ResetGraphExploration();
            CycleGeometryAnalysis();
            foreach( var link in links )
            {
                if( link.joint.geometryIssue )
                    problematicJoints.Add(link.joint);
            }
            return problematicJoints.Count == 0;
        }


        // DFS search for spanning forest.
        private static void GenerateForest(GraphNode gn)
        {
            var stack = new Stack<GraphExplorationStep>();

            gn.origin = null;
            gn.originLink = null;
            stack.Push(new GraphExplorationStep(gn, null, null));

            while (stack.Count > 0)
            {
                // Pop the top vertex
                GraphExplorationStep top = stack.Pop();
                GraphNode node = top.to;
                // From top, let's go
                if (node.ni.explored) continue;
                node.ni.explored = true;
                node.originLink = top.link;
                // Marking the incoming link is what separates tree links from the cycle-closing
                // links in CycleGeometryAnalysis.
                if (top.link != null) top.link.explored = true; // tag the link as explored because exploration occurs at the node level here.
                
                // Visit links
                foreach (GraphLink link in node.links)
                {
                    // Skips only the incoming link; other links to nodes already explored are left
                    // unexplored and later treated as closing cycles.
                    if (link == node.originLink) continue;
                    GraphNode oppositeNode = link.childNode != node ? link.childNode : link.parentNode;
                    // Ignore when back to a previous origin
                    if (!oppositeNode.ni.explored)
                    {
                        
                            stack.Push(new GraphExplorationStep(oppositeNode, node, link));// node is the origin node
                    }
                }
            }

            // We don't need to do anything more in this first forest exploration : the tagging of a spanning tree is the only needed result at this stage.
        }


        // BFS search for a cycle. As this BFS stops at the first cycle met we do not need to go further and need a fresh exploration to complete the graph.
        private static List<GraphLink> BFSFindCycle(GraphLink startLink, int step)
        {
            // Two stacks serve as the current and next frontier, swapped when the current one is
            // empty, so the search goes level by level.
            var queue = new Stack<GraphExplorationStep>();
            var awaiting = new Stack<GraphExplorationStep>();

            queue.Push(new GraphExplorationStep(startLink.childNode, null, null)); // again the root has no origin
            // The search starts from the child and looks for the parent while never crossing
            // startLink, so any path found together with startLink forms the cycle.
            GraphNode target = startLink.parentNode; // we cannot call into a root node : it has no parents.
            GraphNode start = startLink.childNode;




            // Discover the cycle !
            while (queue.Count > 0)
            {
                // Pop the top vertex
                GraphExplorationStep top = queue.Pop();
                GraphNode node = top.to;

                // Skip the node if it was already visited this step (exploration through another link)
                if (node.explorationStep != step)
                {
                    node.explorationStep = step;
                    node.originLink = top.link;
                    node.origin = top.from;

                    // From top, let's go
                    // Visit links
                    foreach (GraphLink link in node.links)
                    {
                        // protect edges we come from
                        if (link == startLink) continue;

                        GraphNode oppositeNode = link.childNode != node ? link.childNode : link.parentNode;
                        // Return the cycle if the target node is on the tree branch we're exploring
                        if (oppositeNode == target)
                        {
                            target.origin = node;
                            target.originLink = link;
                            var cycle = new List<GraphLink>();
                            // Walks origins back from the target to the start, collecting one link
                            // per hop; startLink is added after.
                            for (var originLoop = target; originLoop != null && originLoop != start; originLoop = originLoop.origin)
                            {
                                cycle.Add(originLoop.originLink);
                            }

                            // Add the original edge to the cycle
                            cycle.Add(startLink);

                            // The exploration leaves dirty : the study of the cycle is to be done all over again in a later step.
                            return cycle;
                        }
                        else
                        {
                            // Ignore explored nodes (in this exploration step)
                            if (oppositeNode.explorationStep != step)
                            {
                                awaiting.Push(new GraphExplorationStep(oppositeNode, node, link));// node is the origin node
                            }
                        }
                    }
                }

                // if there is no match for that specific node, push the children of all exhausted nodes of the current queue onto the awaiting list.
                // keep it alive for further cycle discovery in this BFS step
                if (queue.Count == 0 && awaiting.Count > 0)
                {
                    // Swap the queues
                    var swap = queue;
                    queue = awaiting;
                    awaiting = swap;
                }
            }
            // No path back to the parent : the link joins a body to itself and is its own cycle.
            return new List<GraphLink> { startLink };
        }

        // Implements test #3 of Penestri et al., article "Closed-Loop MB" 
        // INPUTS : 
        //  - gl : a list of links to perform the test on
        // This is a VERY basic algorithm, should not fail on joints corresponding to (input joint axis) == (output joint axis), but whatever.

        // returns TRUE when problematic (domain shrinks in at least one sense)
        private static bool TagGeometryTest(List<GraphLink> island, double epsilon)
        {
            bool cycleAlert = false;
            // Arbitrary reference axis : start with no reference and loop over the island.
            // In theory only one axis is allowed to be free and the other islands must have their axes proportional to the first one!
            // This algorithm does not check that pathological case.
            // Also does not enforce joint direction : consider all joints artificially with direct orientation)
            bool referenceAxisCtor = false;
            // Placeholder only; it is not used until a hinge axis replaces it.
            UnityEngine.Vector3 referenceAxis = Vector3.up;
            var hingeAxis = new List<Vector3>();


            // Go over each joint

            foreach (GraphLink g in island)
            {
                Vector3 axisinparent;
                // skip fixed joints
                if (g.joint is XdeFixedJoint)
                {
                    continue;
                }
                if (g.joint is XdeHingeJoint htiojoint)
                {
                    axisinparent = htiojoint.axis;
                    if (htiojoint.configurationTransform != null)
                        axisinparent = htiojoint.configurationTransform.TransformDirection(htiojoint.axis);

                    // Check axis perpendiculatiry :
                    // The dot product is quite noisy, hooking small errors
                    // Essentially hooking high derivatives in the dot product function.
                    if (!referenceAxisCtor)
                    {
                        referenceAxis = axisinparent;
                        referenceAxisCtor = true;
                        // Prismatic axes seen before the first hinge are checked now: each must be
                        // perpendicular to the hinge axis within epsilon.
                        foreach (var hinge in hingeAxis)
                        {
                            if (Mathf.Abs(Vector3.Dot(referenceAxis, hinge)) > epsilon)
                            {
                                cycleAlert = true;
                                break;
                            }
                        }
                        continue;
                    }
                    else
                    {
                        // A cross-product length above epsilon means this hinge is not parallel to
                        // the reference; for unit axes 90 degrees apart it is 1.
                        var dot3 = Vector3.Cross(referenceAxis, axisinparent).magnitude;
                        if (dot3 > epsilon)
                        {
                            cycleAlert = true;
                        }
                    }

                }
                else if (g.joint is XdePrismaticJoint prismaticjoint)
                {
                    axisinparent = prismaticjoint.axis;
                    if (prismaticjoint.configurationTransform != null)
                        axisinparent = prismaticjoint.configurationTransform.TransformDirection(prismaticjoint.axis);

                    // Check axis perpendiculatiry
                    // The dot product is quite noisy, hooking small errors
                    // Essentially hooking high derivatives in the dot product function.
                    if (!referenceAxisCtor)
                    {
                        // We cannot impose a reference from a hinge joint
                        // Register the axis and check it for a hinge joint which may happen after.
                        hingeAxis.Add(axisinparent);
                    }
                    else
                    {
                        // A prismatic axis passes only when it is perpendicular to the reference
                        // hinge axis; for unit axes 45 degrees apart the value is about 0.707 and
                        // is flagged.
                        var dot = Mathf.Abs(Vector3.Dot(referenceAxis, axisinparent));
                        if (dot > epsilon)
                        {
                            cycleAlert = true;
                        }
                    }
                }
                else
                {
                    // For all other joint types, the test does not apply : clear the alert and stop
                    cycleAlert = false;
                    // Any other joint type in the island clears the alert for the whole island,
                    // even if earlier joints raised it.
                    break;
                }
            }

            foreach (GraphLink g in island)
            {
                // Every joint of the island gets the same flag, so the whole loop is marked when
                // any pair fails.
                g.joint.geometryIssue = cycleAlert;
            }
            return cycleAlert;
        }

        // Used to keep track of directed graph traversal.
        public struct NodeInfo
        {
            public bool explored;
            public int discovery;
            public int low;
            public bool isBridge;
            public int numParents;

            public bool canBeMaximized;
            public bool maximizeCost; // On a tree, we're alright with true bool.

            /// <summary>
            /// discovery and low reset to 0 here but start at -1 in the GraphNode constructor;
            /// canBeMaximized and maximizeCost are left as they are.
            /// </summary>
            public void Reset()
            {
                explored = false;
                discovery = 0;
                low = 0;
                isBridge = false;
                numParents = 0;
            }
        }

        // This class is inspired by the quiver graph toolbox.
        // It helps to declare graph operations that are supposed to ease diagnosis.
        // Graph : a collection of GraphNode nodes and GraphLink linking them.
        public class GraphNode
        {
            public XdeRigidBody body;
            public NodeInfo ni;
            public GraphNode origin;
            public GraphLink originLink;
            public List<GraphLink> links = new List<GraphLink>();
            public int explorationStep;
            public string name;

            public GraphNode(XdeRigidBody rb)
            {
                body = rb;
                ni.explored = false;
                ni.discovery = -1;
                ni.low = -1;
                ni.isBridge = false;
                ni.numParents = 0;
                name = rb != null ? rb.name : "ground";
            }
        }

        public class GraphLink
        {
            public GraphNode childNode;
            public GraphNode parentNode;
            public XdeJoint joint;
            public bool explored;
            public int explorationStep;
            public bool isBridge;
            /// <summary>
            /// Reduced when the joint type is always reduced or its reduction mode is set to
            /// REDUCED.
            /// </summary>
            public bool IsReduced { get { return this.joint.IsAlwaysReduced() || this.joint.reductionMode == ReductionMode.REDUCED; } }
            /// <summary>
            /// Indices into the cycle list of CycleGeometryAnalysis; left null for links on no
            /// cycle.
            /// </summary>
            public List<Int16> cycles;
            /// <summary>
            /// Set to -1 when a link is created and again by ResetGraphExploration; -1 means no
            /// island yet.
            /// </summary>
            public Int16 cycleIsland = -1;

            public GraphLink()
            {

            }
            public GraphLink(XdeJoint j)
            {
                joint = j;
            }
        }

        public struct GraphExplorationStep
        {
            public GraphNode to;
            public GraphNode from;
            public GraphLink link;
            public GraphExplorationStep(GraphNode nto, GraphNode nfrom, GraphLink l)
            {
                to = nto;
                from = nfrom;
                link = l;
            }
        }
    }
}
