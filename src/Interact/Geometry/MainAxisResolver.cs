/*
 * Groups axes (a center, a direction and a radius) into clusters of near-colinear axes and picks
 * one representative axis. ResolveBruteForce makes one greedy pass: an axis joins the first
 * existing cluster whose first axis it lines up with, or else starts a new cluster, so the
 * grouping depends on input order. ChooseBestCluster then drops clusters with fewer than two axes
 * and scores the rest by log-scaled relative size and largest radius. The first axis of the
 * top-scoring cluster is returned, together with every cluster, singletons included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Interact.Geometry {

    public static class MainAxisResolver {

        /// <summary>
        /// World-unit limit on how far one axis center may lie off the other axis's line;
        /// ANGULAR_THRESHOLD below is in degrees.
        /// </summary>
        private const float ALIGNMENT_THRESHOLD = 0.001f;
        private const float ANGULAR_THRESHOLD = 2f;
        private const float CLUSTER_SIZE_WEIGHT = 0.5f;
        private const float CLUSTER_RADIUS_WEIGHT = 0.5f;
        private const int MIN_CLUSTER_SIZE = 2;

        public class Axis {

            public Vector3 Center;

            public Vector3 Direction;

            public float Radius;

            public override bool Equals(System.Object p_obj) {

              Axis other = p_obj as Axis;

              if(other is null) {
                return false;
              }

              // Radius is left out of equality and of the hash, so two axes that differ only in
              // radius are equal.
              return other.Center.Equals(Center) && other.Direction.Equals(Direction);
            }

            public override int GetHashCode() {
              return Center.GetHashCode() + Direction.GetHashCode();
            }

            public override string ToString() {
              return $"({Center} ; {Direction})";
            }

            public bool IsAlignedColinear(Axis p_other, float p_alignmentThreshold, float p_angularThreshold) {

              // The smaller angle to either sign of Direction is used, so opposite directions
              // count as parallel: an angle of 179° gives min(179, 1) = 1, which is within the
              // default 2°. The value is in degrees.
              float dot = Mathf.Min(Vector3.Angle(Direction, p_other.Direction), Vector3.Angle(-Direction, p_other.Direction));
              if(dot > p_angularThreshold) {
                return false;
              }

              Vector3 otherCenterToCenter = p_other.Center - Center;
              // Removing the projection onto Direction leaves the perpendicular offset of the
              // other center from this axis's line, which rejects axes that are parallel but not
              // on the same line.
              if(Vector3.Distance(Vector3.Project(otherCenterToCenter, Direction), otherCenterToCenter) > p_alignmentThreshold) {
                return false;
              }

              return true;
            }
        }

        public class AxisCluster {

            public List<Axis> Axes;
        }

        public class Result {

            public Axis BestAxis;
            public List<AxisCluster> Clusters;
        }

        private static Bounds ComputeBounds(IEnumerable<Axis> p_axes) {

            // A non-empty sequence is required; ResolveBruteForce checks this before calling.
            if(!p_axes.Any()) {
              throw new ArgumentOutOfRangeException();
            }

            Bounds bounds = new Bounds(p_axes.First().Center, Vector3.zero);

            foreach(Axis axis in p_axes) {
                bounds.Encapsulate(axis.Center);
            }

            return bounds;
        }

        public static Result ResolveBruteForce(IEnumerable<Axis> p_axes) {

            // Empty input yields null, which avoids the throw in ComputeBounds.
            if(!p_axes.Any()) {
                return null;
            }

            Bounds bounds = ComputeBounds(p_axes);

            float alignmentThreshold = ALIGNMENT_THRESHOLD;

            // Scene-sized bound in world units; the angular threshold passed below stays in
            // degrees.
            float maxDistance = 2f * bounds.size.magnitude;

            List<AxisCluster> clusters = new List<AxisCluster>();

            foreach(Axis axis in p_axes) {

                bool added = false;

                foreach(AxisCluster cluster in clusters) {
                    // Each axis is tested only against a cluster's first axis, so members are each
                    // close to that seed but not necessarily to one another.
                    if(axis.IsAlignedColinear(cluster.Axes.First(), alignmentThreshold, ANGULAR_THRESHOLD)) {
                        cluster.Axes.Add(axis);
                        added = true;
                        break;
                    }
                }

                if(!added) {
                    clusters.Add(new AxisCluster() {
                        Axes = new List<Axis>() { axis }
                    });
                }
            }

            AxisCluster bestCluster = ChooseBestCluster(clusters);
            
            // ChooseBestCluster returns null when no cluster reaches MIN_CLUSTER_SIZE, for example
            // when no two axes are colinear, so this also returns null.
            if(bestCluster?.Axes != null) {
                return new Result() {
                    BestAxis = bestCluster.Axes.First(),
                    Clusters = clusters
                };
            }

            return null;
        }

        private static AxisCluster ChooseBestCluster(List<AxisCluster> p_clusters) {

            // FindAll makes a new list, so the caller's list, which is returned in Result, keeps
            // its singleton clusters.
            p_clusters = p_clusters.FindAll(p_cluster => p_cluster.Axes.Count >= MIN_CLUSTER_SIZE);

            if(!p_clusters.Any()) {
                return null;
            }

            int maxClusterSize = p_clusters.Max(p_cluster => p_cluster.Axes.Count);
            float maxClusterRadius = p_clusters.Max(p_cluster => p_cluster.Axes.Max(p_axis => p_axis.Radius));

            Dictionary<AxisCluster, float> clusterWeights = new Dictionary<AxisCluster, float>();

            foreach(AxisCluster cluster in p_clusters) {

                // Each ratio is scaled to at most 0.5 and mapped through 1 + log10(x + 0.1), so a
                // zero ratio scores 0. For size, 4 of 4 axes gives 1 + log10(0.6) ≈ 0.78, and 2 of
                // 4 gives 1 + log10(0.35) ≈ 0.54. A zero maximum radius divides by 1 instead.
                float radiusWeight = CLUSTER_RADIUS_WEIGHT * cluster.Axes.Max(p_axis => p_axis.Radius) / (maxClusterRadius > 0f ? maxClusterRadius : 1f);
                radiusWeight = 1f + Mathf.Log10(radiusWeight + 0.1f);

                float sizeWeight = CLUSTER_SIZE_WEIGHT * cluster.Axes.Count / maxClusterSize;
                sizeWeight = 1f + Mathf.Log10(sizeWeight + 0.1f);

                clusterWeights.Add(cluster, radiusWeight * sizeWeight);
            }

            float maxWeight = float.MinValue;

            AxisCluster bestCluster = null;

            foreach(KeyValuePair<AxisCluster, float> clusterWeight in clusterWeights) {

                // The strict comparison keeps the first cluster enumerated among equal weights.
                if(clusterWeight.Value > maxWeight) {
                  maxWeight = clusterWeight.Value;
                  bestCluster = clusterWeight.Key;
                }
            }

            return bestCluster;
        }
    }
}
