/*
 * Samples the colour under the mouse each frame while picking and reports changes through
 * ColorChanged. StartPicking disables the current EventSystem and allocates screen-sized textures.
 * Update then samples until a pointer press calls StopPicking, and StopPicking or CancelPicking
 * re-enables the EventSystem and frees the textures, so either must follow StartPicking. Over the
 * active camera's viewport the scene is re-rendered with the unlit shader for sampling; elsewhere
 * the finished screen is read.
 */
using System.Collections;
using Battlehub.RTCommon;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace GARTATRO.RuntimeEditor
{
	public class BaseEyeDropper : MonoBehaviour, IEyeDropper
	{
		[SerializeField]
		public Shader m_unlitReplacementShader;
		[SerializeField]
		private DesktopApplication m_application;

		private Camera m_camera = null;
		private Texture2D m_texture;
		private RenderTexture m_renderTexture;

		private Color m_currentColor;

		public event System.Action PickStarted;
		public event IEyeDropper.EyeDropperHandler ColorChanged;
		public event System.Action PickEnded;
		public event System.Action PickCanceled;

		private bool m_picking;

		private IRTE m_editor;
		private EventSystem m_eventSystem;

		void Awake()
		{
			m_editor = IOC.Resolve<IRTE>();
		}

		void Update()
		{
			if (!m_picking) return;

			if (m_editor.Input.GetPointerDown(0))
			{
				StopPicking();
			}
			else
			{
				PickColor(Input.mousePosition);
			}
		}

		public void StartPicking()
		{
			m_eventSystem = EventSystem.current;
			// UI input stays off while picking; StopPicking and CancelPicking turn it back on.
			m_eventSystem.enabled = false;

			m_picking = true;
			m_texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			m_renderTexture = new RenderTexture(Screen.width, Screen.height, 24);
			// A null camera means every sample is read from the screen.
			m_camera = m_application != null ? m_application.CameraManager.ActiveCamera : null;

			m_currentColor = Color.black;

			PickStarted?.Invoke();
		}

		public void StopPicking()
		{
			m_picking = false;
			PickEnded?.Invoke();

			m_eventSystem.enabled = true;
			Clear();
		}

		public void CancelPicking()
		{
			m_picking = false;
			PickCanceled?.Invoke();

			m_eventSystem.enabled = true;
			Clear();
		}

		void PickColor(Vector3 p_mousePos)
		{
			StartCoroutine(GetColor(p_mousePos));
		}

		private IEnumerator GetColor(Vector3 p_mousePos)
		{
			// ReadPixels reads the currently active render target, so waiting for the end of the
			// frame reads the fully drawn screen.
			yield return new WaitForEndOfFrame();

			// Keeps the 1x1 read inside the screen: x = -5 becomes 0, and x = 1920 on a 1920-wide
			// screen becomes 1919.
			p_mousePos.x = Mathf.Clamp(p_mousePos.x, 0, Screen.width - 1);
			p_mousePos.y = Mathf.Clamp(p_mousePos.y, 0, Screen.height - 1);

			Color l_color;
			if (m_camera != null && IsMouseInsideViewport(p_mousePos))
			{
				l_color = ReadInViewport(p_mousePos);
			}
			else
			{
				l_color = ReadInTexture(p_mousePos);
			}

			// The colour starts as black, so ColorChanged fires only once a sample first differs
			// from black, and then on each later change.
			if (l_color != m_currentColor)
			{
				m_currentColor = l_color;
				ColorChanged?.Invoke(m_currentColor);
			}
		}

		private void Clear()
		{
			Destroy(m_texture);
			Destroy(m_renderTexture);
			m_camera = null;
			m_eventSystem = null;
		}

		private Color ReadInViewport(Vector3 p_mousePos)
		{
			var l_renderingPath = m_camera.renderingPath;
			var l_targetTexture = m_camera.targetTexture;
			// The rendering path and target are saved above and restored below, so the camera
			// draws normally after the sample.
			m_camera.renderingPath = RenderingPath.Forward;
			m_camera.SetReplacementShader(m_unlitReplacementShader, "RenderType");
			m_camera.targetTexture = m_renderTexture;
			m_camera.Render();
			RenderTexture.active = m_renderTexture;
			m_texture.ReadPixels(new Rect(Mathf.FloorToInt(p_mousePos.x), Mathf.FloorToInt(p_mousePos.y), 1, 1), 0, 0);
			Color l_color = m_texture.GetPixel(0, 0);
			m_camera.targetTexture = l_targetTexture;
			m_camera.renderingPath = l_renderingPath;
			m_camera.ResetReplacementShader();
			RenderTexture.active = null;

			return l_color;
		}

		private Color ReadInTexture(Vector3 p_mousePos)
		{
			m_texture.ReadPixels(new Rect(Mathf.FloorToInt(p_mousePos.x), Mathf.FloorToInt(p_mousePos.y), 1, 1), 0, 0);
			return m_texture.GetPixel(0, 0);
		}

		private bool IsMouseInsideViewport(Vector2 p_mousePos)
		{
			Vector3 l_pos = m_camera.ScreenToViewportPoint(p_mousePos);
			return l_pos.x >= 0 && l_pos.x <= 1 && l_pos.y >= 0 && l_pos.y <= 1;
		}
	}
}
