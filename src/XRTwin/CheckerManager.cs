using System.Collections.Generic;
using System.Linq;
using RalmeTor.Core;
using UnityEngine;

namespace XRTwin
{
    /// <summary>
    /// Runs the scene checkers of the loaded RalmeTor modules (<see cref="RalmeTor.Core.CheckScene"/>)
    /// before a simulation starts, and keeps what they found.
    /// </summary>
    public class CheckerManager : MonoBehaviour
    {
        private readonly CheckScene m_checkScene = new CheckScene();
        private List<CheckScene.Option> m_options;

        public List<Issue> Issues { get; private set; } = new List<Issue>();

        /// <summary>
        /// The issues of the last check that block the simulation.
        /// </summary>
        public List<Issue> Errors => Issues.Where(p_issue => p_issue.level == Issue.LEVEL.ERROR).ToList();

        /// <summary>
        /// Checks the scene with every checker; with p_dryrun nothing in the scene is changed.
        /// </summary>
        public void CheckScene(bool p_dryrun)
        {
            m_checkScene.Check(m_options, p_dryrun, out List<Issue> l_issues, out List<GameObject> _);
            Issues = l_issues;
        }
    }
}
