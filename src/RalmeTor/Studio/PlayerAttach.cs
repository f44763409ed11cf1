using UnityEngine;

namespace RalmeTor.Studio
{
    /// <summary>
    /// How a player is attached to its avatar: whether the user is calibrated first (the default, as
    /// for a player rule).
    /// </summary>
    public class PlayerAttach : MonoBehaviour
    {
        public bool calibrateBeforeAttach = true;
    }
}
