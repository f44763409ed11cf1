/*
 * Abstract base for player components that set themselves up from a player number.
 */
using UnityEngine;
using RalmeTor.Core.Collision;

namespace Interact
{
    public abstract class InteractPlayer : MonoBehaviour
    {
        public abstract void SetUpPlayer(int p_playerNumber);
    }
}
