/*
 * Shows the alarm codes of one virtuose in a UI Text and logs them as errors, refreshing every
 * updateInterval seconds. Start subscribes TestConnectionAsync to the scene's post-configure
 * event. That handler sets configured only if the virtuose is enabled and connected, and until
 * then Update does nothing. Each refresh checks the connection again and writes one line per
 * alarm, with the address, the code and its message.
 */
using System.Threading.Tasks;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using xde_types;
using RalmeTor.Core;
using RalmeTor.Haptic.Component;

namespace RalmeTor.Haptic
{
	[AddComponentMenu("XDE/Manipulation/Xde Virtuose Error Display")]
	public class XdeVirtuoseErrorDisplay : MonoBehaviour
	{
		public XdeVirtuose virtuose;
		public Text localGuiText;
		public float updateInterval = 0.5f;
		XdeScene scene;
		bool configured = false;
		float timeleft;

		void Reset()
		{
			scene = FindObjectOfType<XdeScene>();
			virtuose = GetComponent<XdeVirtuose>();
			localGuiText = GetComponent<Text>();
		}

		void Start()
		{
			if (scene == null)
			{
				scene = GameObject.FindObjectOfType<XdeScene>();
			}
			// Needs an XdeScene in the scene, because the handler is added with no null check.
			scene.OnScenePostConfigure += TestConnectionAsync;

			if (virtuose == null)
			{
				virtuose = this.GetComponent<XdeVirtuose>();
			}
		}

		async private Task TestConnectionAsync()
		{
			var skip = !XdeBehaviour.EnabledInHierarchy(virtuose);
			if (!skip)
			{
				skip = !(await virtuose.IsConnectedAsync());
			}
			if (skip)
			{
				return;
			}
			configured = true;
		}

		async Task<string> GetVirtuoseInfoAsync()
		{
			var skip = virtuose == null;
			if (!skip)
			{
				skip = !(await virtuose.IsConnectedAsync());
			}
			// Returns an empty string when disconnected or not yet configured, so RefreshGui
			// clears the text and logs nothing.
			if (skip || !configured)
			{
				return "";
			}

			var sb = new StringBuilder();

			vector_int alarms = new vector_int();
			// If UpdateAlarms reports failure, no lines are added and the result is empty.
			bool ok = ((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).UpdateAlarms(ref alarms);
			if (ok)
			{
				for (int i = 0; i < alarms.data.Count; i++)
				{
					sb.Append(virtuose.address).Append("  ").Append(alarms.data[i]).Append(" ").Append(XdeVirtuose.GetAlarmMessage(alarms.data[i])).Append("\n");
				}
			}
			return sb.ToString();
		}

		void OnDisable()
		{
			if (localGuiText != null)
			{
				localGuiText.text = "";
			}
		}

		async void RefreshGui()
		{
			string msg = await GetVirtuoseInfoAsync();
			if (localGuiText != null)
			{
				localGuiText.text = msg;
			}
			if (!string.IsNullOrEmpty(msg))
			{
				Debug.LogError(msg);
			}
		}

		void Update()
		{
			if (!configured)
			{
				return;
			}
			timeleft -= Time.deltaTime;
			// timeleft starts at 0, so the first refresh comes on the first configured frame. With
			// an interval of 0.5 at 60 fps, it then refreshes about every 30 frames.
			if (timeleft <= 0.0)
			{
				timeleft = updateInterval;
				RefreshGui();
			}
		}

	}
}
