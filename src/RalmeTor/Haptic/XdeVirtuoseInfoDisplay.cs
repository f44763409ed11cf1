/*
 * Shows the live status of one virtuose in a UI Text. The version strings are read once after
 * scene configuration, and every updateInterval seconds the pressed buttons and four numeric
 * arrays are added. Start subscribes PostConfiguration to the scene's post-configure event. If the
 * virtuose is enabled and connected, that handler turns on extra-data reading in UCVirtuose,
 * caches the version text and sets configured, which gates Update. Each refresh checks the
 * connection again and rebuilds the text from vectors that are reused each time. Disabling clears
 * the text and turns extra-data reading off.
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
	[AddComponentMenu("XDE/Manipulation/Xde Virtuose Info Display")]
	public class XdeVirtuoseInfoDisplay : MonoBehaviour
	{
		public XdeVirtuose virtuose;
		public Text    localGuiText;
		public float   updateInterval = 0.5f;



		string  virtuoseInfo = "";
		/// <summary>
		/// These buffers are filled by ref on each refresh, so no new vectors are made per tick.
		/// </summary>
		xde_types.vector_int buttons = new xde_types.vector_int();
		xde_types.vector_double articularPosition = new xde_types.vector_double();
		xde_types.vector_double additionalData = new xde_types.vector_double();
		xde_types.vector_double analogicData = new xde_types.vector_double();
		xde_types.vector_double adcData = new xde_types.vector_double();

		XdeScene scene;
		bool configured = false;
		float  timeleft;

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
			scene.OnScenePostConfigure += PostConfiguration;

			if(virtuose == null)
			{
				virtuose = this.GetComponent<XdeVirtuose>();
			}
			// Without a Text the component disables itself, but the post-configure subscription
			// made above stays in place.
			if (!localGuiText)
			{
				Debug.LogWarning("Xde Virtuose button display needs a UI.Text component!");
				enabled = false;
				return;
			}
		}

		async void RefreshGui()
		{
			if (localGuiText != null)
			{
				localGuiText.text = await GetVirtuoseInfoAsync();
			}
		}

		void Update()
		{
			if (!enabled || !configured)
			{
				return;
			}
			timeleft -= Time.deltaTime;
			if (timeleft <= 0.0f)
			{
				timeleft = updateInterval;
				RefreshGui();
			}
		}


		void OnDisable()
		{
			if (localGuiText != null)
			{
				localGuiText.text = "";
			}
			// Guarded so that disabling before a UnityComponent exists does not dereference null.
			// The cast assumes a UCVirtuose.
			if (virtuose != null && ((virtuose as XdeBehaviour).UnityComponent != null))
			{
				((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).readExtraData = false;
			}
		}

		private async Task PostConfiguration()
		{
			var skip = !XdeBehaviour.EnabledInHierarchy(virtuose);
			if (!skip)
			{
				skip = !(await virtuose.IsConnectedAsync());
			}
			// When skipped, configured stays false, so Update never refreshes and extra-data
			// reading stays off.
			if (skip)
			{
				return;
			}
			((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).readExtraData = true;
			var infos = new StringBuilder();
			// The three version calls are awaited one after another, and the cached block ends
			// with a blank line before the live data.
			infos.Append(await virtuose.GetVersionAsync()).Append("\n");
			infos.Append(await virtuose.GetControllerVersionAsync()).Append("\n");
			infos.Append(await virtuose.GetDeviceInfoAsync()).Append("\n");
			infos.Append("\n");
			virtuoseInfo = infos.ToString();
			configured = true;
		}
		
		async Task<string> GetVirtuoseInfoAsync()
		{
			var skip = virtuose == null;
			if (!skip)
			{
				skip = !(await virtuose.IsConnectedAsync());
			}
			if (skip || !configured)
			{
				return "";
			}

			var sb = new StringBuilder();
			sb.Append(virtuoseInfo);
			ReadButtonPort(ref sb);
			ReadAllData(ref sb);
			return sb.ToString();
		}

		private void ReadButtonPort(ref StringBuilder sb)
		{
			// In NONE mode the buttons line is left out entirely.
			if (virtuose.buttonMode == xde_types.haptic.button_mode.NONE)
			{
				return;
			}

			sb.Append("Buttons (").Append(virtuose.buttonMode).Append("): ");
			virtuose.GetButtons(ref buttons);
			// At most the first 16 entries are checked, and a null vector or list counts as size
			// 0, which prints "No button pressed". With data [0,1,0,1], the output is "1, 3, ". If
			// entries exist but none is pressed, nothing follows the colon.
			var size = (buttons == null || buttons.data == null) ? 0 : Mathf.Min(16, buttons.data.Count);
			if (size == 0)
			{
				sb.Append("No button pressed");
			}
			for (int i = 0; i < size; i++)
			{
				if (buttons.data[i] > 0)
				{
					sb.Append(i).Append(", ");
				}
			}
			sb.Append("\n");
		}
		/// <summary>
		/// Each of the four sections prints a label, the count in brackets, then every value
		/// followed by ", ". For example, two joint values give "ArticularPosition: [2] 0.1, 0.2,
		/// ". The last three labels are trigger_input enum names.
		/// </summary>
		private void ReadAllData(ref StringBuilder sb)
		{
			sb.Append("ArticularPosition: ");
			((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).GetArticularPosition(ref articularPosition);
			var size = (articularPosition == null || articularPosition.data == null) ? 0 : articularPosition.data.Count;
			sb.Append('[').Append(size).Append("] ");
			for (int i = 0; i < size; i++)
			{
				sb.Append(articularPosition.data[i]).Append(", ");
			}
			sb.Append("\n");

			sb.Append(xde_types.haptic.trigger_input.ADDITIONAL_AXIS).Append(": ");
			((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).GetAdditionalData(ref additionalData);
			size = (additionalData == null || additionalData.data == null) ? 0 : additionalData.data.Count;
			sb.Append('[').Append(size).Append("] ");
			for (int i = 0; i < size; i++)
			{
				sb.Append(additionalData.data[i]).Append(", ");
			}
			sb.Append("\n");

			sb.Append(xde_types.haptic.trigger_input.ANALOGIC_INPUT).Append(": ");
			((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).GetAnalogicData(ref analogicData);
			size = (analogicData == null || analogicData.data == null) ? 0 : analogicData.data.Count;
			sb.Append('[').Append(size).Append("] ");
			for (int i = 0; i < size; i++)
			{
				sb.Append(analogicData.data[i]).Append(", ");
			}
			sb.Append("\n");

			sb.Append(xde_types.haptic.trigger_input.ADC_INPUT).Append(": ");
			((virtuose as XdeBehaviour).UnityComponent as UCVirtuose).GetADCData(ref adcData);
			size = (adcData == null || adcData.data == null) ? 0 : adcData.data.Count;
			sb.Append('[').Append(size).Append("] ");
			for (int i = 0; i < size; i++)
			{
				sb.Append(adcData.data[i]).Append(", ");
			}
			sb.Append("\n");
		}
	}
}
