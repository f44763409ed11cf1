/*
 * Scans the open scene for XdeHumanManager components and reports problems as Issue entries,
 * repairing them when not in dry-run mode and recording every GameObject it changes. The
 * four-argument CheckScene points the checker at the caller's lists, then the one-argument
 * overload finds the managers once and runs two checks in order. The first check adds a missing
 * XdeRPCApi, which is an error. The second clears the scene's replica auto-start, which is a
 * warning, and runs only when the checkAutoStart option is on. Options are exposed to callers as
 * integer indices mapped to names taken from the Options enum.
 */
using RalmeTor.Core;
using XdeNetwork;
using UnityEngine;
using System.Collections.Generic;
using System;

namespace RalmeTor.Human
{
    public class HumanChecker : ISceneChecker
    {
        /// <summary>
        /// Each value's integer is its option index; GetOptions lists every value, but only values
        /// handled in GetOption and SetOption have any effect.
        /// </summary>
        private enum Options
        {
            CHECK_HUMAN_AUTO_START
        }
        [SerializeField]
        public bool checkAutoStart = true;
        /// <summary>
        /// Default lists used when the one-argument CheckScene is called directly; the
        /// four-argument overload replaces both references.
        /// </summary>
        private List<Issue> issues = new List<Issue>();
        private List<GameObject> modifiedGameObjects = new List<GameObject>();


        public Dictionary<int, string> GetOptions()
        {
            Dictionary<int, string> options = new Dictionary<int, string>();
            // With the single current value this yields {0: "CHECK_HUMAN_AUTO_START"}.
            foreach (Options opt in Enum.GetValues(typeof(Options)))
                options.Add((int)opt, opt.ToString());
            return options;
        }

        public bool GetOption(int index)
        {
            // Any index other than 0 returns false regardless of state.
            return (index == (int)Options.CHECK_HUMAN_AUTO_START && checkAutoStart);
        }
        public void SetOption(int index, bool value)
        {
            // Unknown indices fall to default and are ignored without error.
            switch ((Options)index)
            {
                case Options.CHECK_HUMAN_AUTO_START:
                    checkAutoStart = value;
                    break;
                default:
                    break;
            }
        }

        public string ModuleName
        {
            get
            {
                return "human";
            }
        }

        public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects)
        {
            // The caller's lists are stored, not copied, so every issue and modified object found
            // below is appended straight into them, and they stay referenced after the call.
            this.issues = issues;
            this.modifiedGameObjects = modifiedGameObjects;
            CheckScene(dryrun);
        }
        public void CheckScene(bool dryrun)
        {
            // The same array feeds both checks, so the auto-start check only runs when this search
            // found at least one manager.
            XdeHumanManager[] managers = GameObject.FindObjectsOfType<XdeHumanManager>();
            CheckHumanManager(managers, dryrun);
            CheckSlaveAutoStart(managers, dryrun);
        }

        private void CheckHumanManager(XdeHumanManager[] managers, bool dryrun = true)
        {
            foreach (XdeHumanManager m in managers)
            {
                // One ERROR per manager whose own GameObject lacks XdeRPCApi; outside dry-run the
                // object is recorded before the component is added.
                if (m.GetComponent<XdeRPCApi>() == null)
                {
                    string message = "'" + m.name + "' XdeHumanManager now requires a XdeRPCApi";
                    issues.Add(new Issue(message, m.gameObject, Issue.LEVEL.ERROR, "Add a XdeRPCApi component"));
                    if (!dryrun)
                    {
                        modifiedGameObjects.Add(m.gameObject);
                        m.gameObject.AddComponent<XdeRPCApi>();
                    }
                }
            }
        }
        private void CheckSlaveAutoStart(XdeHumanManager[] managers, bool dryrun = true)
        {
            // A null array counts as length 0, so both null and empty skip the check.
            if (checkAutoStart && (managers?.Length ?? 0) > 0)
            {
                // A single XdeScene is looked up, and only its replicaAutoStart flag is reported
                // and cleared.
                XdeScene scene = GameObject.FindObjectOfType<XdeScene>();
                if (scene.replicaAutoStart)
                {
                    string message = "'" + scene.name + "' AutoStartSlave shall be disabled for XdeHumanManager to create all the users";
                    issues.Add(new Issue(message, scene.gameObject, Issue.LEVEL.WARNING, "Disable slaveAutoStart"));
                    if (!dryrun)
                    {
                        modifiedGameObjects.Add(scene.gameObject);
                        scene.replicaAutoStart = false;
                    }
                    
                }
            }
        }
    }
}
