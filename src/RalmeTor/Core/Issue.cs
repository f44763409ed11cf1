/*
 * Records a problem found in a scene, with its object, severity and optional proposed solution,
 * and writes it to the Unity console on construction when its level passes a shared threshold.
 */
using UnityEngine;
using System;

namespace RalmeTor.Core
{
    [Serializable]
    public struct Issue
    {
        public enum LEVEL { DEPRECATION, ERROR, WARNING, INFO };
        /// <summary>
        /// Static threshold shared by every Issue; changing it affects only issues created
        /// afterwards.
        /// </summary>
        public static LEVEL logLevel = LEVEL.INFO;

        public string message;
        public GameObject obj;
        public LEVEL level;
        public string solutionProposed;

        public Issue(string m, GameObject o, LEVEL l, string solutionProposed_ = null)
        {
            message = m;
            obj = o;
            level = l;
            solutionProposed = solutionProposed_;

            // Lower enum values are more severe: with the default INFO every level is logged,
            // while with logLevel set to WARNING only DEPRECATION, ERROR and WARNING are.
            if (l <= logLevel) {
                switch (l) {
                    case LEVEL.DEPRECATION:
                    case LEVEL.ERROR:
                        Debug.LogError(m, o); 
                        break;
                    case LEVEL.WARNING:
                        Debug.LogWarning(m, o);
                        break;
                    case LEVEL.INFO:
                        Debug.Log(m, o);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
