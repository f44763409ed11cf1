/*
 * Abstract base for components that expose a WsComponent through the WsComponent property.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;
using xde.client.core;

namespace RalmeTor.Core
{
    public abstract class XdeWSComponent : XdeBehaviour
    {
        public abstract WsComponent WsComponent { get;  }
    }

}
