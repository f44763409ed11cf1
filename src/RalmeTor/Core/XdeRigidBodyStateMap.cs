/*
 * Applies incoming body poses in parent-before-child order within each numbered update.
 * FillBodyMap builds a tree that mirrors the scene, where a body's parent is its nearest ancestor
 * transform with an XdeRigidBody. UpdateValue and KeepValue then route a new pose, or a request to
 * keep the stored one, to that body's node. A node whose parent is not yet placed in the current
 * update keeps its pose and waits until the parent, once placed, walks its children, so a parent
 * moved later cannot drag an already placed child away.
 */
using System.Collections.Generic;
using UnityEngine;
using xde.unity.math;

namespace RalmeTor.Core
{
    public class XdeRigidBodyNode
    {
        public XdeRigidBody body;
        public XdeRigidBodyNode parent;
        public List<XdeRigidBodyNode> children = new List<XdeRigidBodyNode>();
        public Displacement storedDisplacement;
        /// <summary>
        /// Number of the last update in which this body's transform was finalized; the initial -1
        /// lets update 0 through.
        /// </summary>
        public int lastUpdate = -1;
        /// <summary>
        /// Number of the last update for which a pose or keep request arrived, even if it has not
        /// been applied yet; UpdateInternal acts only on children whose value for the current
        /// update has arrived.
        /// </summary>
        public int lastDispIndex = -1;
        bool needsToMove;


        public void UpdateExternal(Displacement d, int update)
        {
            if (lastUpdate >= update)
                return;

            this.storedDisplacement = d;
            this.lastDispIndex = update;
            // Example with parent P and child C in update 5: C arrives first while P.lastUpdate is
            // still 4, so C stores its pose and sets needsToMove. P then arrives, is applied, and
            // calls C.UpdateInternal(5, true), which applies C's pose.
            if (parent == null || parent.lastUpdate == update)
            {
                d.ToTransformWorldFast(this.body.transform);
                this.lastUpdate = update;
                foreach (var child in children)
                {
                    child.UpdateInternal(update, true);
                }
            }
            else
            {
                this.storedDisplacement = d;
                this.needsToMove = true;
            }
        }

        public void KeepExternal(int update)
        {
            if (lastUpdate >= update)
                return;

            this.lastDispIndex = update;
            if (parent == null || parent.lastUpdate == update)
            {
                // A root keeps its transform as it is, while a child re-applies its stored world
                // pose because a parent placed in this update may have shifted it.
                if(parent != null)
                    this.storedDisplacement.ToTransformWorldFast(this.body.transform);
                this.lastUpdate = update;
                foreach (var child in children)
                {
                    child.UpdateInternal(update, false);
                }
            }
        }

        public void UpdateInternal(int update, bool moved)
        {
            // Also stops at a child whose value for this update has not arrived; that child's
            // subtree is reached later from the child's own UpdateExternal or KeepExternal.
            if (lastUpdate >= update || lastDispIndex != update)
                return;

            bool didMove = false;

            if (moved || needsToMove)
            {
                storedDisplacement.ToTransformWorld(this.body.transform);
                didMove = true;
            }

            this.lastUpdate = update;
            needsToMove = false;
            foreach (var child in children)
            {
                child.UpdateInternal(update, didMove);
            }
        }

    }

    public static class XdeRigidBodyStateMap
    {
        /// <summary>
        /// Update numbers of poses that come from no frame: a saved body state is applied as
        /// update 0, before the frames (numbered from 1) of the next simulation.
        /// </summary>
        public enum XdeRigidBodyState { BodyState = 0 }

        static Dictionary<XdeRigidBody, XdeRigidBodyNode> nodeMap = new Dictionary<XdeRigidBody, XdeRigidBodyNode>();

        /// <summary>
        /// Rebuilds every node, so each body starts again at update -1. It must run before
        /// UpdateValue or KeepValue, which ignore bodies that are not in the map.
        /// </summary>
        public static void FillBodyMap()
        {
            XdeRigidBody[] rigidBodies = GameObject.FindObjectsOfType<XdeRigidBody>();

            nodeMap.Clear();

            foreach (var rb in rigidBodies)
            {
                var node = new XdeRigidBodyNode();
                node.body = rb;
                nodeMap[rb] = node;
            }

            // second iteration to build hierarchy
            foreach (var item in nodeMap)
            {
                for (var t = item.Key.transform.parent; t != null; t = t.parent)
                {
                    var other = t.GetComponent<XdeRigidBody>();
                    if (other != null)
                    {
                        var parent = nodeMap[other];
                        parent.children.Add(item.Value);
                        item.Value.parent = parent;
                        break;
                    }
                }
            }
        }

        public static void UpdateValue(Displacement d, XdeRigidBody rb, int update)
        {
            XdeRigidBodyNode node;
            if(nodeMap.TryGetValue(rb, out node))
            {
                node.UpdateExternal(d, update);
            }
        }

        public static void KeepValue(XdeRigidBody rb, int update)
        {
            XdeRigidBodyNode node;
            if (nodeMap.TryGetValue(rb, out node))
            {
                node.KeepExternal(update);
            }
        }
    }
}
