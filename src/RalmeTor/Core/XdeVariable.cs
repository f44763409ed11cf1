/*
 * Base class for the network variable components. Its UnityComponent is null until a subclass
 * overrides it.
 */
using UnityEngine;
using Zenject;
using RalmeTor.Core.Component;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Network/Xde Variable")]
    public class XdeVariable : XdeBehaviour {
	    public override IUnityComponent UnityComponent { get { return null; } }
    }

}
