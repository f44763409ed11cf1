/*
 * Drives a replay popup over the scene's SceneRecorder. While enabled, it listens to the replay,
 * pause, resume, load, end and web-fetch events and shows one state panel for each: idle,
 * replaying, paused, fetching, or unknown while a recording runs. Loading a file through the
 * dialog stores the path on the recorder and asks it to load. The ReplayLoaded event and
 * OnLoadReplayFile both rebuild the file name, slider range and time labels. Update reads the
 * replay time and current frame every frame, and moving the slider seeks the recorder to the
 * chosen frame.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.UI;
using RalmeTor.Studio;

namespace XRTwin
{
	// Popup class for SceneRecorder menu
	public class ReplayPopup : RalmeTor.Studio.UI.Popup 
	{
		/// <summary>
		/// The values index m_replayStates, so the list order must follow this enum.
		/// </summary>
		enum State
		{
			IDLE,
			REPLAY,
			PAUSE,
			WEB_FETCHING,
			UNKNOWN
		}

		SceneRecorder	m_sceneRecorder	= null;

		[SerializeField] List<GameObject> m_replayStates;
		[SerializeField] Text m_warningMessage	= null;
		[SerializeField] InputField m_replayFileBrowseInput	= null;
		[SerializeField] Text	m_replayTime	= null;
		[SerializeField] Text	m_replayMaxTime	= null;
		[SerializeField] Slider	m_replaySlider	= null;
		[SerializeField] Text	m_replayWebFetchingMessage	= null;

		//-----------------------------------------
		void Awake()
		{
			m_sceneRecorder = FindObjectOfType<SceneRecorder>();

			// Index 3 is read directly, so the list needs at least four entries; a null there only
			// logs a warning, and SetState skips null entries.
			if (m_replayStates[(int)State.WEB_FETCHING] == null)
			{
				Debug.LogWarning("Scene Recorder Replay Popup: missing web fetching files panel.");
			}
		}

		//-----------------------------------------
		void OnEnable()
		{
			m_sceneRecorder.ReplayStarted		+= ReplayStarted;
			m_sceneRecorder.ReplayPaused		+= ReplayPaused;
			m_sceneRecorder.ReplayResumed		+= ReplayResumed;
			m_sceneRecorder.ReplayEnded			+= OperationEnded;
			// The end of a recording also resets this popup to idle.
			m_sceneRecorder.RecordEnded			+= OperationEnded;
			m_sceneRecorder.ReplayLoaded		+= InitRecorder;
			m_sceneRecorder.FetchingWebFilesStarted	+= FetchingWebFilesStarted;
			m_sceneRecorder.FetchingWebFilesEnded	+= FetchingWebFilesEnded;

			// The checks run in priority order: a running recording shows UNKNOWN, then web
			// fetching, then idle when not replaying, and otherwise pause or replay according to
			// IsPaused.
			if (m_sceneRecorder.IsRecording)
				SetState(State.UNKNOWN);
			else if (m_sceneRecorder.IsFetchingFilesFromWeb)
				SetState(State.WEB_FETCHING);
			else if(!m_sceneRecorder.IsReplaying)
				SetState(State.IDLE);
			else
				SetState(m_sceneRecorder.IsPaused ? State.PAUSE : State.REPLAY);
			// Reloads the file name, slider range and times, so a popup opened in the middle of a
			// replay matches the recorder.
			InitRecorder();
		}

		//-----------------------------------------
		void OnDisable()
		{
			m_sceneRecorder.ReplayStarted		-= ReplayStarted;
			m_sceneRecorder.ReplayPaused		-= ReplayPaused;
			m_sceneRecorder.ReplayResumed		-= ReplayResumed;
			m_sceneRecorder.ReplayEnded			-= OperationEnded;
			m_sceneRecorder.RecordEnded			-= OperationEnded;
			m_sceneRecorder.ReplayLoaded		-= InitRecorder;
			m_sceneRecorder.FetchingWebFilesStarted		-= FetchingWebFilesStarted;
			m_sceneRecorder.FetchingWebFilesEnded		-= FetchingWebFilesEnded;
		}

		//-----------------------------------------
		void Update()
		{
			RefreshRecorder();
		}

		//-----------------------------------------
		void SetState(State p_state)
		{
			for (int i = 0; i < m_replayStates.Count; i++)
			{				
				if(m_replayStates[i]!=null)
					m_replayStates[i].SetActive(i == (int)p_state);
			}
		}

		//-----------------------------------------
		void ReplayStarted()
		{
			// A replay may start already paused, so IsPaused picks the panel.
			SetState(m_sceneRecorder.IsPaused ? State.PAUSE : State.REPLAY);
			FreezeMenu(true);
		}

		//-----------------------------------------
		void ReplayPaused()
		{
			SetState(State.PAUSE);
		}

		//-----------------------------------------
		void ReplayResumed()
		{
			SetState(State.REPLAY);
		}
		//-----------------------------------------
		void OperationEnded()
		{
			SetState(State.IDLE);
			FreezeMenu(false);
			RefreshTime();
		}

		//-----------------------------------------
		void FetchingWebFilesStarted()
		{
			SetState(State.WEB_FETCHING);
			// The file name is refreshed here so the fetching message shows the file being
			// fetched.
			RefreshFileName();
			FreezeMenu(true);
		}

		//-----------------------------------------
		void FetchingWebFilesEnded(bool p_success)
		{
			SetState(State.IDLE);
			FreezeMenu(false);
			// Only a failed fetch shows a warning; a successful one just returns to idle.
			if (!p_success)
			{
				SetWarningMessage("Fetching from Web failed.");
			}
		}

		//-----------------------------------------
		void RefreshRecorder()
		{
			// Runs every frame through Update, so the time and slider follow the replay without
			// events.
			RefreshTime();
			RefreshSlider();
		}

		//-----------------------------------------
		void RefreshFileName()
		{
			m_replayFileBrowseInput.text = Path.GetFileNameWithoutExtension(m_sceneRecorder.recordPath);
			if (m_replayWebFetchingMessage != null)
			{
				// The fetching label shows the file name with its extension, unlike the input
				// field.
				m_replayWebFetchingMessage.text = "Fetching file from Web . . . Please wait . . .\n" + Path.GetFileName(m_sceneRecorder.recordPath);
			}
		}

		//-----------------------------------------
		void RefreshTime()
		{
			m_replayTime.text = TimeString(m_sceneRecorder.ReplayTime);
		}

		//-----------------------------------------
		void InitRecorder()
		{
			RefreshFileName();
			InitSlider();
			RefreshTime();
		}

		//-----------------------------------------
		void InitSlider()
		{
			if(m_replaySlider!=null)
			{
				m_replaySlider.minValue	= 0;
				// The range 0..FrameCount-1 makes the slider value a frame index: 100 frames give
				// 0 to 99.
				m_replaySlider.maxValue = m_sceneRecorder.FrameCount-1;
			}
			if(m_replayMaxTime!=null)
			{
				// The total length comes from LastFrameTime, in the same mm:ss form.
				m_replayMaxTime.text = TimeString(m_sceneRecorder.LastFrameTime);
			}
		}

		//-----------------------------------------
		void RefreshSlider()
		{
			if(m_replaySlider!=null)
				m_replaySlider.value = m_sceneRecorder.CurrentFrame;
		}

		//-----------------------------------------
		string TimeString(float p_t)
		{
			// Uses whole seconds only: 125.7 gives 2 minutes and 5 seconds, shown as 02:05.
			int seconds = (int)p_t % 60;
			int mins = (int)p_t / 60;
			return string.Format("{0:00}:{1:00}",mins, seconds);
		}

		//-----------------------------------------
		void SetWarningMessage(string p_message)
		{
			m_warningMessage.text = p_message;
			StartCoroutine(SetWarningMessageInDt(2, ""));
		}

		//-----------------------------------------
		System.Collections.IEnumerator SetWarningMessageInDt(float p_dt, string p_message)
		{
			yield return new WaitForSeconds(p_dt);
			m_warningMessage.text = p_message;
		}

		//-----------------------------------------
		public void OnLoadReplayFile()
		{
			LoadRecordingFile();
			InitRecorder();
		}

		//-----------------------------------------
		public async void OnStartReplay()
		{
			// A false result means the replay did not start; the popup only warns, and the message
			// clears after two seconds.
			if (!await m_sceneRecorder.ReplaySceneAsync(false))
			{
				SetWarningMessage("Please specify a valid replay file.");
				return;
			}
		}

		//-----------------------------------------
		public void OnStopReplay()
		{
			m_sceneRecorder.StopCurrentOperation();
		}

		//-----------------------------------------
		public void OnPauseReplay()
		{
			m_sceneRecorder.PauseCurrentOperation();
		}

		//-----------------------------------------
		public void OnResumeReplay()
		{
			m_sceneRecorder.ResumeCurrentOperation();
		}

		//-----------------------------------------
		public void OnGoToFrame()
		{
			if(m_replaySlider==null)
				return ;
			int frame = (int)m_replaySlider.value;
			// Seeks only when the slider frame differs from CurrentFrame, so the value
			// RefreshSlider writes each frame causes no GoToFrame call.
			if(frame != m_sceneRecorder.CurrentFrame)
				m_sceneRecorder.GoToFrame(frame);
		}

		//-----------------------------------------
		void LoadRecordingFile()
		{
			OpenFileDialog ofd = new OpenFileDialog();

			ofd.AutoUpgradeEnabled	= false;
			ofd.RestoreDirectory	= true;
			// CheckFileExists keeps its default of true here, unlike in the record dialog, so only
			// existing files can be picked.
			ofd.InitialDirectory	= (m_sceneRecorder.recordPath.Length == 0) ? UnityEngine.Application.dataPath : Path.GetDirectoryName(m_sceneRecorder.recordPath);
			ofd.Filter				= "Record files (*.xrreplay)|*.xrreplay";

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				m_sceneRecorder.recordPath = ofd.FileName;
				// Loading goes through the recorder; a cancelled dialog leaves the path and the
				// loaded replay untouched.
				m_sceneRecorder.LoadReplayScene();
			}
		}
	}
}
