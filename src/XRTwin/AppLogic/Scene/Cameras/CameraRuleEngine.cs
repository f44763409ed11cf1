/*
 * Turns a context and a camera list into a filtered camera list in two passes. First, rules whose
 * condition holds for the context contribute their filter; then a camera is kept when one of those
 * filters accepts it. Unexpected counts are only logged as warnings and the list is returned
 * either way, so callers must handle empty or oversized results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XRTwin.AppLogic.Scene.Cameras
{
    public class CameraRuleEngine
    {
        private readonly string m_name;
        private readonly List<CameraRule> m_rules;
        /// <summary>
        /// When true, more than one resulting camera triggers a warning; the result is still not
        /// truncated.
        /// </summary>
        private readonly bool m_provideSingleCamera;

        /// <summary>
        /// A null rule list throws at once. The list is kept by reference, so later changes to it
        /// by the caller show in later runs.
        /// </summary>
        public CameraRuleEngine(string p_name, List<CameraRule> p_rules, bool p_provideSingleCamera)
        {
            if(p_rules == null)
            {
                throw new ArgumentNullException(nameof(p_rules));
            }

            m_rules = p_rules;
            m_name = p_name;
            m_provideSingleCamera = p_provideSingleCamera;
        }

        public List<CameraData> Run(Context p_context, IReadOnlyList<CameraData> p_cameraDatas)
        {
            List<ICameraFilter> cameraFilters = GetCameraFilters(p_context);
            TestResultingFilters(cameraFilters);

            List<CameraData> filteredCameraDatas = GetCameraDatas(cameraFilters, p_cameraDatas);
            TestResultingCameraNumber(filteredCameraDatas, cameraFilters);

            return filteredCameraDatas;
        }

        /// <summary>
        /// Filters keep rule order, and a rule listed twice adds its filter twice.
        /// </summary>
        private List<ICameraFilter> GetCameraFilters(Context p_context)
        {
            List<ICameraFilter> cameraFilters = new List<ICameraFilter>();

            foreach (CameraRule rule in m_rules)
            {
                if (rule.Condition.Evaluate(p_context))
                {
                    cameraFilters.Add(rule.Filter);
                }
            }

            return cameraFilters;
        }

        /// <summary>
        /// The result follows the order of p_cameraDatas, not of the filters, so callers that take
        /// element 0 get the earliest matching camera in the input. With no filters the result is
        /// empty.
        /// </summary>
        private List<CameraData> GetCameraDatas(List<ICameraFilter> p_filters, IReadOnlyList<CameraData> p_cameraDatas)
        {
            List<CameraData> cameraDatas = new List<CameraData>();

            foreach (CameraData cameraData in p_cameraDatas)
            {
                foreach (ICameraFilter filter in p_filters)
                {
                    if (filter.Evaluate(cameraData))
                    {
                        cameraDatas.Add(cameraData);
                    }
                }
            }

            return cameraDatas;
        }

        private void TestResultingFilters(List<ICameraFilter> p_cameraFilters)
        {
            if (p_cameraFilters.Count == 0)
            {
                Debug.LogWarning($"{GetType().Name} : p_cameraFilters must contain at least one filter");
            }
        }

        private void TestResultingCameraNumber(List<CameraData> p_filteredCameraDatas, List<ICameraFilter> p_cameraFilters)
        {
            if (p_filteredCameraDatas.Count == 0)
            {
                Debug.LogWarning($"{GetType().Name} : l_filteredCameraDatas must contain at least one camera. " +
                    $"Filters : {p_cameraFilters.Count} \n{GetFiltersString(p_cameraFilters)}");
            }

            if (p_filteredCameraDatas.Count > 1 && m_provideSingleCamera)
            {
                Debug.LogWarning($"{GetType().Name} : l_filteredCameraDatas cannot contain more than one camera. " +
                    $"Filters : {p_cameraFilters.Count} \n{GetFiltersString(p_cameraFilters)}");
            }
        }

        /// <summary>
        /// Puts each filter's ToString on its own line; used only in warning text.
        /// </summary>
        private string GetFiltersString(List<ICameraFilter> p_cameraFilters)
        {
            string filterString = string.Empty;

            foreach (ICameraFilter filter in p_cameraFilters)
            {
                filterString += filter.ToString();
                filterString += "\n";
            }

            return filterString;
        }
    }
}
