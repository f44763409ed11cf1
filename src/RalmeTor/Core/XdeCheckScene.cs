/*
 * Obsolete component with no behaviour that only keeps serialized scene-check settings: a startup
 * flag and a list of CheckScene.Option entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RalmeTor.Core
{

    [Obsolete("XdeCheckScene is now obsolete. Use CheckScene (script) or the window CheckScene (editor)")]
    public class XdeCheckScene : MonoBehaviour
    {
        [SerializeField]
        public bool checkSceneAtStartup;

        [SerializeField]
        public List<CheckScene.Option> options = new List<CheckScene.Option>();

    }

}
