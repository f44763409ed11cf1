/*
 * Base class for Xde components. It provides the shared enabled-and-active test, requires each
 * subclass to expose its unity component, and builds the two names placed in component_data:
 * apiname from the chain of XdeAlias components and fullname from the GameObject hierarchy path.
 */
using System;

using Zenject;

using UnityEngine;

using Object =UnityEngine.Object;

namespace RalmeTor.Core
{
  public abstract class XdeBehaviour : XsmUniqueBehaviour
  {
    // Internal use only
    public static bool EnabledInHierarchy(MonoBehaviour mb)
    {
      // The null test comes first, so an unassigned field can be passed without an exception.
      return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    [GeneratedIdentifier]
    public bool generated=false;

    public abstract Component.IUnityComponent UnityComponent {get;}

    static string GetFullPath(GameObject go)
    {
      if (go.transform.parent == null)
        return go.name;
      // Recursion from the root down. For example, Root, then Arm, then Hand gives
      // "Root.Arm.Hand".
      return GetFullPath(go.transform.parent.gameObject) + "." + go.name;
    }

    public string GetGameObjectPath()
    {
      return GetFullPath(gameObject);
    }

    public string GetAliasPath()
    {
      XdeAlias a = GetComponentInParent<XdeAlias>();
      // With no XdeAlias on this object or any parent, the alias path is empty.
      if(a == null)
        return "";

      string path = a.ComputeFullAlias();
      // GetComponentInParent also finds an alias on this object itself. In that case the alias
      // path is used as is. Otherwise the object's name is appended, so an alias "robot" above an
      // object "wrist" gives "robot.wrist".
      if(GetComponent<XdeAlias>() == null)
      {
        path = path + "." + gameObject.name;
      }
      return path;
    }

    public xde_types.component_data GetComponentData()
    {
      xde_types.component_data ret = new xde_types.component_data();
      ret.apiname = GetAliasPath();
      ret.fullname = GetGameObjectPath();
      return ret;
    }
  }
}
