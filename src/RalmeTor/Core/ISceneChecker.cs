using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core
{
    /// <summary>
    /// Interface for the scene checkers
    /// </summary>
    public interface ISceneChecker
    {
        /// <summary>
        /// Name of the scene checker
        /// </summary>
        string ModuleName { get; }
        /// <summary>
        /// Method to check the scene
        /// </summary>
        /// <param name="dryrun">Only for debug</param>
        void CheckScene(bool dryrun);
        /// <summary>
        /// Method to check the scene
        /// </summary>
        /// <param name="dryrun">Only for debug</param>
        /// <param name="issues">A list in which the issues can be accumuled</param>
        /// <param name="modifiedGameObjects">A list in which the modified game objects will be saved</param>
        void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects);
        /// <summary>
        /// Method to get the options available for the scene checker
        /// </summary>
        /// <returns>The options of the scene checker</returns>
        Dictionary<int, string> GetOptions();
        /// <summary>
        /// Method to get the option status of the scene checker
        /// </summary>
        /// <param name="index">The index of the desired option</param>
        /// <returns>The status of the option, false if the index is out of the range of the options    </returns>
        bool GetOption(int index);
        /// <summary>
        /// Method to set the option status of the scene checker
        /// </summary>
        /// <param name="index">The index of the desired option</param>
        /// <param name="enabled">The new state of the option</param>
        void SetOption(int index, bool enabled);
    }
    
}
