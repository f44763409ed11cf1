/*
 * Turns per-frame timing into periodic FPS samples and a moving average, and counts objects, rigid
 * bodies and polygons for a set of entities. ComputeFps is called every frame and raises
 * FpsComputed once per refresh period. A listener may pass that sample to ComputeFpsMovingAverage,
 * which stores it in a ring buffer sized by InitFpsMovingAvg and raises FpsMovingAvgComputed once
 * the window's time has passed. Entity counts go through the StatisticsRule filter first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using XRTwin.Data;

namespace XRTwin
{
    public class StatisticsService
    {
        public Action<double> FpsComputed;
        public Action<double> FpsMovingAvgComputed;

        private readonly StatisticsRule m_statisticsRule;

        // FPS vars
        private double m_frameRate;
        private int m_totalObjectCount;
        private int m_totalPolygoneCount;
        private int m_totalRigidBodyCount;

        private int m_frameCount;
        private float m_elapsedTime;
        private double[] m_framerateValues;
        private float m_totalTimePassed;
        private int m_nbFpsComputed;

        private float m_movingWindow;

        public StatisticsService(StatisticsRule p_statisticsRule)
        {
            m_statisticsRule = p_statisticsRule;
            m_frameCount = 0;
            m_elapsedTime = 0;
            m_movingWindow = 0;
            m_nbFpsComputed = 0;
            m_totalTimePassed = 0;
            m_framerateValues = Array.Empty<double>();

        }
        #region Statistics Stuff

        /// <summary>
        /// Example: with a refresh of 0.5, 31 frames over 0.52 s gives 31 / 0.52 = 59.6, rounded to
        /// 60. m_totalTimePassed keeps growing across periods; only InitFpsMovingAvg resets it.
        /// </summary>
        public void ComputeFps(float p_refreshRate = 0.5f)
        {
            m_frameCount++;
            m_elapsedTime += Time.deltaTime;
            m_totalTimePassed += Time.deltaTime;

            if (m_elapsedTime > p_refreshRate)
            {
                // Incremented before FpsComputed fires, so a listener that stores the sample gets
                // the new count as its ring-buffer index.
                m_nbFpsComputed++;

                m_frameRate = Mathf.RoundToInt(m_frameCount / m_elapsedTime);

                m_frameCount = 0;
                m_elapsedTime = 0;

                FpsComputed?.Invoke(m_frameRate);
            }
        }

        public void InitFpsMovingAvg(float p_refreshRate, float p_movingWindow)
        {
            m_nbFpsComputed = 0;
            m_totalTimePassed = 0;
            m_movingWindow = p_movingWindow;

            // One slot per refresh period in the window: 5 / 0.5 gives 10 slots, and 5 / 0.3 =
            // 16.7 rounds up to 17.
            int l_size = Mathf.CeilToInt(p_movingWindow / p_refreshRate);
            m_framerateValues = new double[l_size];
        }

        public void ComputeFpsMovingAverage(double p_fps)
        {
            // Ring buffer: sample n goes to slot n mod length, overwriting the oldest. Requires
            // InitFpsMovingAvg first, because the constructor's buffer has length zero.
            m_framerateValues[m_nbFpsComputed % m_framerateValues.Length] = p_fps;
            // The average covers all slots, including any not yet written, which hold zero.
            if (m_totalTimePassed >= m_movingWindow)
            {
                FpsMovingAvgComputed?.Invoke(m_framerateValues.Average());
            }
        }

        /// <summary>
        /// One entity can add to several counts: the physics feature counts a rigid body,
        /// appearance counts an object, and a statistics behaviour adds its polygons.
        /// </summary>
        public void ComputeStats(IEnumerable<Entity> p_entities, out int p_totalObjectCount, out int p_totalPolygoneCount, out int p_rigidBodyCount)
        {
            int l_objectCount = 0;
            int l_rigidBodyCount = 0;
            int l_polygoneCount = 0;
            IEnumerable<Entity> l_entities = m_statisticsRule.Evaluate(p_entities);

            foreach (Entity entity in l_entities)
            {
                if (entity.HasFeature(Feature.PHYSICS))
                {
                    l_rigidBodyCount++;
                }
                if (entity.HasFeature(Feature.APPEARANCE))
                {
                    l_objectCount++;
                }
                if (entity.TryGetBehaviour(Feature.STATISTICS, out StatisticsBehaviour l_statistics))
                {
                    l_polygoneCount += l_statistics.PolygoneCount;
                }
            }

            p_totalObjectCount = l_objectCount;
            p_totalPolygoneCount = l_polygoneCount;
            p_rigidBodyCount = l_rigidBodyCount;
        }

        /// <summary>
        /// Treats the entities as already converted: a model now counts one rigid body fewer and a
        /// rigid body one more. Other types add nothing.
        /// </summary>
        public void ComputeDiffOnTypeChange(IEnumerable<Entity> p_entities, out int p_objectDiff, out int p_polygoneDiff, out int p_rigidBodyDiff)
        {
            int l_rigidbodyDiff = 0;
            foreach(var l_entity in p_entities)
            {
                if (l_entity.EntityType == EntityType.MODEL)
                {
                    l_rigidbodyDiff--;
                }
                else if(l_entity.EntityType == EntityType.RIGIDBODY)
                {
                    l_rigidbodyDiff++;
                }
            }
            p_objectDiff = 0;
            p_polygoneDiff = 0;
            p_rigidBodyDiff = l_rigidbodyDiff;
        }
        #endregion
    }
}
