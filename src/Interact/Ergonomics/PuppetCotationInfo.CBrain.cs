/*
 * Per-puppet component holding a user ID string and a CBrain instance created along with the
 * component.
 */
using UnityEngine;

namespace Interact.Ergonomics
{
    public class PuppetCotationInfo : MonoBehaviour
    {
        public string userID;

        public CBrain cbrain = new();
    }
}
