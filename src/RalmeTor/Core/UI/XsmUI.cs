/*
 * Stores a reference to a component method that takes at most one argument, then replays it
 * through reflection, and maps keyboard shortcuts onto such calls. Fill checks a method with
 * CheckArguments and records the target component, the method name, the argument's
 * assembly-qualified type name and which a_ field holds the value. SetCallParameter writes a value
 * into that field. Call looks the method up again by name and argument type and invokes it with
 * the field's value. KeyCallback pairs a key and a modifier combination with a MethodCaller, and
 * XdeKeyMatcher runs every matching callback on each KeyDown event and lists its callbacks as help
 * text.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

using xde.unity.math;
using xde.unity.utils;

using UnityEngine;
using System.Text;

/// @file XsmUI.cs
/// @brief Declaration of UI related classes

namespace RalmeTor.Core.UI
{
	/// <summary>
	/// Attribute for methods availables to user interaction. 
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class InteractiveUserAction : Attribute
	{
	}

	public class MethodCallerUIRef
	{
		public static Dictionary<int, MethodCallerUIRef> MethodCallerDic = new Dictionary<int, MethodCallerUIRef>();
		public GameObject targetObject;
		public int arrayindex;
		public string[] selectionNames;
		public List<List<MethodInfo>> methodsInfoList;
		public List<KeyValuePair<int, int>> index2ObjectAndMethod;

	}

	/// <summary>
	/// A class to describe how to call a simple method on a monobehaviour (nb: we can't check the method and its parameter at compile time).
	/// </summary>
	[Serializable]
	public class MethodCaller
	{
		/// <summary>
		/// gameObject containing the method to call
		/// </summary>
		public GameObject targetObject;
		/// <summary>
		/// Component containing the method to call
		/// </summary>
		public UnityEngine.Component targetComponent;
		/// <summary>
		/// Name of the method to call
		/// </summary>
		public string targetMethod = "";
		/// <summary>
		/// Name of the parameter to be passed to the method
		/// </summary>
		public string argumentName;

		/// <summary>
		/// At most one of these a_ fields is used for a given method, and argumentName names it.
		/// Call reads it back by reflection, so each name must stay "a_" plus the CLR type name:
		/// a_Single for float, a_Int32 for int.
		/// </summary>
		public bool a_Boolean;
		public int a_Int32;
		public float a_Single;
		public double a_Double;
		public string a_String;
		/// <summary>
		/// Holds the enum value's name as text, and Call parses it back against the parameter's own
		/// enum type.
		/// </summary>
		public string a_Enum;
		public Vector3 a_Vector3 = Vector3.zero;
		public Quaternion a_Quaternion = Quaternion.identity;
		public xde.unity.math.Displacement a_Displacement = xde.unity.math.Displacement.identity;
		public UnityEngine.Component a_Component;
		/// <summary>
		/// Assembly-qualified name of the single parameter type, or empty for no parameter.
		/// GetGoodMethod uses it to pick the overload, and SetCallParameter uses it to check the
		/// value's type.
		/// </summary>
		public string arg_type;
		public int methodIndex = -1;

		public override string ToString()
		{
			return targetComponent.ToString()+":"+targetMethod;
		}

		/// <summary>
		/// Selects the overload by its exact parameter list. "void" or "" picks the parameterless
		/// overload, otherwise Type.GetType resolves the name stored by Fill. The result is null
		/// when no such overload exists.
		/// </summary>
		private MethodInfo GetGoodMethod(Type type, string method_name, string argument_type)
		{
			if (argument_type == "void" || argument_type == "")
			{
				return type.GetMethod(method_name, new Type[] { });
			}
			else
			{
				Type t_arg = Type.GetType(argument_type);
				return type.GetMethod(method_name, new Type[] { t_arg });
			}
		}

		public void Call()
		{
			// A caller with no component or no method name does nothing, without logging.
			if (targetComponent != null && this.targetMethod != "")
			{
				MethodInfo info = GetGoodMethod(targetComponent.GetType(), this.targetMethod, arg_type);
				if (info == null)
				{
					Debug.LogError(targetComponent.GetType() + " has no method '" + this.targetMethod + "'");
				}
				else
				{


					// do voids first
					if (info.GetParameters().Length == 0)
					{
						info.Invoke(targetComponent, null);
					}

					else
					{
						// check enums
						if (this.argumentName == "a_Enum")
						{
							// Parsed by name on each call, so only the text of the value has to be
							// serialized.
							Enum a_Enum_n = Enum.Parse(info.GetParameters()[0].ParameterType, this.a_Enum) as Enum;
							info.Invoke(targetComponent, new object[] { a_Enum_n });

						}
						else if (this.argumentName == "a_Component")
						{
							info.Invoke(targetComponent, new object[] { this.a_Component });
						}
						else
						{
							//use reflexion to find what variable corresponds to the target type
							string objType = "a_" + info.GetParameters()[0].ParameterType.Name;
							var field = typeof(MethodCaller).GetField(objType);
							if (field != null)
							{
								info.Invoke(targetComponent, new object[]
								{
								field.GetValue(this)
								});
							}
							else
							{
								Debug.LogError("callback uses an unknown parameter type");
							}
						}
					}
				}
			}
		}

		public void Fill(GameObject go, UnityEngine.Component target, MethodInfo method )
		{
			// Unsupported or null input returns before any field is written, so the previous
			// target stays in place.
			if (target == null || method == null) return;
			
			if (!CheckArguments(method)) return;

			ParameterInfo[] parameters = method.GetParameters();
			targetObject = go;
			targetComponent = target;
			targetMethod = method.Name;
			if (parameters.Length == 0)
			{
				arg_type = "";
				argumentName = "";
				// no parameters, no pb
				return;
			}

			Type type = parameters[0].ParameterType;
			// The assembly-qualified name lets Type.GetType resolve the type later, even when it
			// comes from another assembly.
			arg_type = type.AssemblyQualifiedName;
			if (type.IsEnum)
			{
				argumentName = "a_Enum";
				return;
			}
			// Every Component subclass shares a_Component, whose declared type Component can hold
			// any of them.
			if (type.IsSubclassOf(typeof(UnityEngine.Component))) // the case of Component is handled by IsSubclassof, it seems
			{
				argumentName = "a_Component";
				return;
			}
			// A Vector3 parameter, for example, yields "a_Vector3".
			argumentName = GetArgumentName(parameters[0]);
			
		}

		public void SetCallParameter(object o)
		{
			if (argumentName == "") return;
			Type type = Type.GetType(arg_type);
			// The runtime type must equal the stored parameter type exactly, so passing a subclass
			// throws. A null o throws on GetType.
			if (o.GetType() != type) throw new Exception("trying to set a call parameter with object of wrong type");
			if (argumentName == "a_Enum")
			{
				// Enums are stored by name, matching the Enum.Parse in Call.
				a_Enum = o.ToString();
				return;
			}
		    FieldInfo info = typeof(MethodCaller).GetField(argumentName);
		    info.SetValue(this, o);
		}

		/// <summary>
		/// Accepts no parameters, or exactly one parameter whose type has a matching a_ field, is
		/// an enum, or derives from Component. Methods with two or more parameters are rejected.
		/// </summary>
		public static bool CheckArguments(MethodInfo info)
		{
			if (info.GetParameters().Length == 0)
			{
				// no arguments always valid
				return true;
			}
			else
			{
				if (info.GetParameters().Length == 1)
				{
					ParameterInfo par = info.GetParameters()[0];
					if (par.ParameterType == typeof(bool)
						|| par.ParameterType == typeof(int)
						|| par.ParameterType == typeof(float)
						|| par.ParameterType == typeof(double)
						|| par.ParameterType == typeof(Vector3)
						|| par.ParameterType == typeof(Quaternion)
						|| par.ParameterType == typeof(string)
						|| par.ParameterType == typeof(xde.unity.math.Displacement)
						|| par.ParameterType.IsEnum
						|| par.ParameterType.IsSubclassOf(typeof(UnityEngine.Component)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public static string GetArgumentName(ParameterInfo info)
		{
			return "a_" + info.ParameterType.Name;
		}

		/// <summary>
		/// Builds label text such as " (Single)" for a float parameter, and "" for zero or several
		/// parameters.
		/// </summary>
		public static string GetMethodSuffix(MethodInfo info)
		{			
			if (info.GetParameters().Length == 0)			
			{ 
				return "";
			}
			else
			{
				if (info.GetParameters().Length == 1)
				{
					return " (" + info.GetParameters()[0].ParameterType.Name + ")";
				}
			}

			return "";
		}

		public static string GetMethodParamName(MethodInfo info)
		{
			if (info.GetParameters().Length == 0) { return ""; }
			else
			{
				if (info.GetParameters().Length == 1)
				{
					// Returns the same string that Fill stores in arg_type, so the two can be
					// compared.
					return info.GetParameters()[0].ParameterType.AssemblyQualifiedName;
				}
			}
			return "";
		}
	}

	[Serializable]
	public class KeyCallback
    {
		/// <summary>
		/// The modifier combination must match exactly: holding an extra modifier prevents a match.
		/// </summary>
		public enum HOTKEY
		{
			NONE,
			CTRL,
			SHIFT,
			ALT,
			CTRL_SHIFT,
			CTRL_ALT,
			ALT_SHIFT,
			CTRL_ALT_SHIFT
		}
		public HOTKEY hotkey;
		public KeyCode keyCode;
		[SerializeField]
		public MethodCaller caller;

		public override string ToString()
		{
			// One help line: the key name, a tab, then the target component and method.
			return keyCode.ToString()+"\t"+caller.ToString();
		}
	}

	/// \addtogroup Unity
	/// @{

	/// <summary>
	/// Unity helper class matching keyboard shortcuts to method callbacks and listing them as help text
	/// </summary>
	[AddComponentMenu("XDE/UI/Xde Key Matcher")]
	public class XdeKeyMatcher : MonoBehaviour
	{
		[Tooltip("Name of the section in the help (optional)")]
		public string title;
		public KeyCallback[] callbacks;

		/// <summary>
		/// Exact check against the event's modifiers, so SHIFT fails while Ctrl+Shift is held.
		/// Values not listed give false.
		/// </summary>
		bool CheckHotKey(Event e, KeyCallback kcb)
		{
			switch (kcb.hotkey)
			{
				case KeyCallback.HOTKEY.NONE: return((!e.control) && (!e.alt) && (!e.shift));
				case KeyCallback.HOTKEY.ALT: return ((!e.control) && (e.alt) && (!e.shift));
				case KeyCallback.HOTKEY.CTRL: return ((e.control) && (!e.alt) && (!e.shift));
				case KeyCallback.HOTKEY.SHIFT: return ((!e.control) && (!e.alt) && (e.shift));
				case KeyCallback.HOTKEY.CTRL_ALT: return ((e.control) && (e.alt) && (!e.shift));
				case KeyCallback.HOTKEY.CTRL_SHIFT: return ((e.control) && (!e.alt) && (e.shift));
				case KeyCallback.HOTKEY.ALT_SHIFT: return ((!e.control) && (e.alt) && (e.shift));
				case KeyCallback.HOTKEY.CTRL_ALT_SHIFT: return ((e.control) && (e.alt) && (e.shift));
				default:
					return false;
			}
		}

		void OnGUI()
		{
			Event e = Event.current;

			// OnGUI runs for several events per frame, so only KeyDown triggers calls, and key
			// releases are ignored.
			if (e.isKey && ((e.type == EventType.KeyDown)))
			{
				// Every matching entry runs, in array order, so two entries on the same key both
				// fire.
				foreach (KeyCallback kcb in callbacks)
				{
					if ((e.keyCode==kcb.keyCode)&&CheckHotKey(e, kcb))
					{
						kcb.caller.Call();
						
					}
				}
			}
		}

		public override string ToString()
		{
			// A disabled matcher adds nothing to the help text.
			if (!this.enabled)
			{
				return "";
			}
			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(title)) sb.AppendLine(title);
			foreach (KeyCallback kcb in callbacks)
			{
				sb.AppendLine(kcb.ToString());
			}
			return sb.ToString();
		}

		public void Display()
        {
			// Uses GUILayout, so it must be called during an OnGUI pass.
			GUILayout.Label(this.ToString());
        }
	} // XdeKeyMatcher

}
