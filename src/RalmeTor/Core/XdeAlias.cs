using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using RalmeTor.Core;

namespace RalmeTor.Core
{
  /// <summary>
  /// Runs in edit mode as well, so that fullAlias stays current in the inspector without entering
  /// play mode.
  /// </summary>
  [ExecuteAlways]
  [DisallowMultipleComponent]
  public class XdeAlias : MonoBehaviour
  {
    public string alias;
    [ReadOnly]
    public string fullAlias;

    void Update()
    {
      // Only in edit mode; during play the full alias is left as last computed.
      if (!Application.isPlaying)
      {
        fullAlias = ComputeFullAlias();
        
        // Checks uniqueness only when this alias text changes, because the check scans every alias
        // in the scene.
        if(lastAlias != alias)
        {
          lastAlias = alias;
          CheckUnicity();
        }
      }
    }

    /* compute alias name by appending the aliases of the parents, from the root downwards */
    public string ComputeFullAlias()
    {
      // The array runs from this object upwards, so it is walked backwards to put the root first,
      // e.g. "robot.arm.hand".
      XdeAlias[] aliases = GetComponentsInParent<XdeAlias>();

      /* compute fully qualified name */
      StringBuilder sb = new StringBuilder();
      for(int i = aliases.Length-1 ; i>=0 ; i--)
      {
        sb.Append(aliases[i].alias);
        if (i > 0) // we are not root
        {
          sb.Append(".");
        }
      }

      return sb.ToString();
    }


    /* check the full name unicity among the whole scene */
    bool CheckUnicity()
    {
      // The first duplicate found is logged and the scan stops, so later duplicates are reported
      // only on a later check.
      XdeAlias[] aliases = FindObjectsOfType<XdeAlias>();

      List<string> fullNames = new List<string>();

      for(int i=0 ; i < aliases.Length ; i++)
      {
        string fullName = aliases[i].ComputeFullAlias();
        if(fullNames.Contains(fullName))
        {
          Debug.LogError("Xde Alias are not unique :"+ fullName);
          return false;
        }
        fullNames.Add(fullName);
      }

      return true;
    }

    /// <summary>
    /// Starts out unlike any ordinary alias so that the first Update always runs the uniqueness
    /// check.
    /// </summary>
    string lastAlias = "<>";
  }
}
