/*
 * Declares a readable and writable NetworkDataModel property for network controllers.
 */
using UnityEngine;

namespace XRTwin.Network
{
    public interface INetworkController
    {
        NetworkDataModel NetworkDataModel { get; set; }
    }
}
