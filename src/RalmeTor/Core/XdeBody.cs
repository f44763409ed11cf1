/*
 * Abstract base for simulated bodies. It holds a contact material and collision groups, and
 * requires subclasses to expose their body component and client body. It keeps obsolete layer
 * tags, which RegisterLayers still passes to each referenced collision layer matrix. For resolve
 * it reports no super component and an empty dependency list.
 */
using System;
using UnityEngine;

using RalmeTor.Core.Collision;
using RalmeTor.Core.Component;
using Zenject;

using xde.client.core;

namespace RalmeTor.Core
{
  [AddComponentMenu("")]
  public abstract class XdeBody : XdeSuperBehaviour
  {
    [Obsolete]
    public XdeLayersTag layers= new XdeLayersTag();
    [Obsolete]
    [XdeContactMaterial]
    public string material="";

    public Collision.XdeContactMaterial contactMaterial;

    public System.Collections.Generic.List<Collision.XdeCollisionGroup> collisionGroups=
      new System.Collections.Generic.List<Collision.XdeCollisionGroup>();

    /* component */
    public abstract IBodyComponent BodyInterface {get;}

    /* component client */
    public abstract Body BodyClientComponent { get; }

    public void RegisterLayers()
    {
      if (layers != null && layers.refs != null)
      {
        for (int i = 0 ; i < layers.refs.Count ; i++)
        {
          // Layer references with no matrix are skipped. Each remaining reference registers this
          // body with its own layer.
          if (layers.refs[i].matrix != null)
            layers.refs[i].matrix.RegisterBody(this,layers.refs[i].layer);
        }
      }
    }

    public override IUnitySuperComponent GetSuperComponentForResolve() => null;
    /// <summary>
    /// Returns an empty array rather than null, so callers can iterate over the result directly.
    /// </summary>
    public override IXdeEditorBehaviour[] GetDependenciesForResolve() => new IXdeEditorBehaviour[]{};
  }
}
