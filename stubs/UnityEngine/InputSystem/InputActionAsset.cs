// Stand-in for Unity's Input System package: InputActionAsset (action maps and control schemes, read from the
// asset's JSON as the package writes it: maps with their actions, and control schemes with their binding
// groups), InputActionReference and InputControlScheme.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();
        readonly List<InputControlScheme> m_Schemes = new List<InputControlScheme>();
        InputBinding? m_BindingMask;

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;
        public IReadOnlyList<InputControlScheme> controlSchemes => m_Schemes;

        public InputBinding? bindingMask
        {
            get => m_BindingMask;
            set { m_BindingMask = value; foreach (var a in m_Maps.SelectMany(m => m.actions)) a.bindingMask = value; }
        }

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            JObject root = JObject.Parse(json);
            asset.name = (string)root["name"];
            // The package also reads each map's bindings and the action ids; both are skipped
            // here, so actions get no bindings and keep an empty controls list.
            foreach (JToken m in root["maps"] ?? new JArray())
            {
                var map = asset.AddActionMap((string)m["name"]);
                foreach (JToken a in m["actions"] ?? new JArray())
                {
                    InputActionType type;
                    Enum.TryParse((string)a["type"] ?? "Value", out type);
                    map.AddAction((string)a["name"], type, (string)a["expectedControlType"]);
                }
            }
            foreach (JToken s in root["controlSchemes"] ?? new JArray())
                asset.m_Schemes.Add(new InputControlScheme((string)s["name"], (string)s["bindingGroup"]));
            return asset;
        }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            m_Maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only map names match here, ignoring case; the package also accepts a map id.
            InputActionMap map = m_Maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            InputAction action = slash >= 0
                ? FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1))
                : m_Maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (action == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return action;
        }

        public void Enable() { foreach (var m in m_Maps) m.Enable(); }
        public void Disable() { foreach (var m in m_Maps) m.Disable(); }
    }

    public struct InputControlScheme
    {
        public InputControlScheme(string name, string bindingGroup) { this.name = name; this.bindingGroup = bindingGroup; }
        public string name { get; }
        public string bindingGroup { get; }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action?.name;
            return reference;
        }
    }

    public struct InputBinding
    {
        public string groups { get; set; }
        public string path { get; set; }
        public static InputBinding MaskByGroup(string group) { return new InputBinding { groups = group }; }
    }
}
