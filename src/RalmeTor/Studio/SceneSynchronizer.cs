using System;
using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// Checks that every client of the session holds the scene before a simulation starts, and
    /// sends it to those that don't. The application runs no session across machines, so the only
    /// client is this one and it always holds its own scene: the check ends synchronized.
    /// </summary>
    public class SceneSynchronizer : MonoBehaviour
    {
        public event Action<bool> CheckSceneSynchronizationEnded;
        public event Action SynchronizationEnded;

        public void CheckSceneSynchronizationWithClients()
        {
            CheckSceneSynchronizationEnded?.Invoke(true);
        }

        public void SynchronizeAllClients()
        {
            SynchronizationEnded?.Invoke();
        }
    }
}
