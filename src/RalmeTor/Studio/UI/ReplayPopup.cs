/*
 * Drives a replay panel over a SceneRecorder. Awake caches child panels and widgets, some of which
 * are optional. OnEnable subscribes to eight recorder events, chooses the visible panel from the
 * recorder's flags and fills in the name, slider range and times; OnDisable removes the same
 * handlers. The events switch panels as a replay starts, pauses, resumes, ends or fetches files
 * from the web, and they freeze or release the menu. Each frame Update copies the replay time and
 * current frame into the label and slider, and OnGoToFrame seeks when the slider points at a
 * different frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System.IO;


namespace RalmeTor.Studio.UI
{
	public class ReplayPopup : Popup
	{
		/// <summary>
		/// Each value indexes replayStates in Awake's Add order: 0 idle, 1 replay, 2 pause, 3 web
		/// fetching. UNKNOWN is 4, which is past the end of the list, so it hides every panel.
		/// </summary>
		enum State
		{
			IDLE,
			REPLAY,
			PAUSE,
			WEB_FETCHING,
			UNKNOWN
		}

		SceneRecorder sceneRecorder;
		List<GameObject> replayStates = new List<GameObject> ();
		Text warningMessage;
		InputField replayFileBrowseInput;
		Text replayTime;
		Text replayMaxTime;
		Slider replaySlider;
		Text replayWebFetchingMessage;

		void Awake ()
		{
			sceneRecorder = FindObjectOfType<SceneRecorder>();
			replayStates.Add (transform.Find ("ReplayerIdle").gameObject);
			replayStates.Add (transform.Find ("ReplayerReplay").gameObject);
			replayStates.Add (transform.Find ("ReplayerPause").gameObject);
			// The web-fetching panel is optional. When it is missing, null is added in its place,
			// which keeps the list at four entries so the indices still match State.
			replayStates.Add (transform.Find ("ReplayerWebFetching")?.gameObject);
			if (replayStates[3] == null)
			{
				Debug.LogWarning("Scene Recorder Replay Popup: missing web fetching files panel.");
			}
			warningMessage = transform.Find ("WarningMessage").GetComponent<Text>();
			replayFileBrowseInput = transform.Find ("ReplayBrowseInput").GetComponent<InputField>();
			replayTime = transform.Find ("ReplayTime").GetComponent<Text>();
			// The max-time label and the slider are optional too, and every use of them checks for
			// null first.
			replayMaxTime = transform.Find ("ReplayMaxTime")?.GetComponent<Text>();
			replaySlider = transform.Find ("ReplaySlider")?.GetComponent<Slider>();

			// This stays null when the web-fetching panel is missing; RefreshFileName checks for
			// that.
			replayWebFetchingMessage = replayStates[3]?.transform.Find("ReplayWebFetchingMessage").GetComponent<Text> ();
		}

		void OnEnable ()
		{
			sceneRecorder.ReplayStarted += ReplayStarted;
			sceneRecorder.ReplayPaused += ReplayPaused;
			sceneRecorder.ReplayResumed += ReplayResumed;
			sceneRecorder.ReplayEnded += OperationEnded;
			// The end of a recording also returns this panel to idle.
			sceneRecorder.RecordEnded += OperationEnded;
			// InitRecorder runs again on ReplayLoaded, so the slider range and max time follow the
			// newly loaded replay.
			sceneRecorder.ReplayLoaded += InitRecorder;
			sceneRecorder.FetchingWebFilesStarted += FetchingWebFilesStarted;
			sceneRecorder.FetchingWebFilesEnded += FetchingWebFilesEnded;

			// The checks run in priority order: recording hides every panel, then web fetching,
			// then not replaying gives idle. Only a running replay then chooses between the pause
			// and replay panels.
			if (sceneRecorder.IsRecording)
			{
				SetState (State.UNKNOWN);
			}
			else if (sceneRecorder.IsFetchingFilesFromWeb)
			{
				SetState (State.WEB_FETCHING);
			}
			else if (!sceneRecorder.IsReplaying)
			{
				SetState (State.IDLE);
			}
			else if (sceneRecorder.IsPaused)
			{
				SetState (State.PAUSE);
			}
			else
			{
				SetState (State.REPLAY);
			}
			
			InitRecorder ();
		}

		void OnDisable ()
		{
			sceneRecorder.ReplayStarted -= ReplayStarted;
			sceneRecorder.ReplayPaused -= ReplayPaused;
			sceneRecorder.ReplayResumed -= ReplayResumed;
			sceneRecorder.ReplayEnded -= OperationEnded;
			sceneRecorder.RecordEnded -= OperationEnded;
			sceneRecorder.ReplayLoaded -= InitRecorder;
			sceneRecorder.FetchingWebFilesStarted -= FetchingWebFilesStarted;
			sceneRecorder.FetchingWebFilesEnded -= FetchingWebFilesEnded;
		}

		void Update ()
		{
			RefreshRecorder ();
		}

		void SetState (State state)
		{
			for (int i = 0; i < replayStates.Count; i++)
			{
				// Skips the missing optional panel so that SetActive is never called on null.
				if (replayStates[i] == null)
				{
                    continue;
				}
				if (i == (int)state)
				{
					replayStates[i].SetActive (true);
				}
				else
				{
					replayStates[i].SetActive (false);
				}
			}
		}

		void ReplayStarted ()
		{
			// A replay can start already paused, in which case the pause panel is shown straight
			// away.
			SetState (sceneRecorder.IsPaused ? State.PAUSE : State.REPLAY);
			FreezeMenu (true);
		}

		void ReplayPaused ()
		{
			SetState (State.PAUSE);
		}

		void ReplayResumed ()
		{
			SetState (State.REPLAY);
		}

		void OperationEnded ()
		{
			SetState (State.IDLE);
			FreezeMenu (false);
			RefreshTime ();
		}

		void FetchingWebFilesStarted ()
		{
			SetState (State.WEB_FETCHING);
			// The name is refreshed so the fetching message shows which file is being fetched.
			RefreshFileName ();
			FreezeMenu (true);
		}

		void FetchingWebFilesEnded (bool success)
		{
			// The panel returns to idle whether or not the fetch succeeded; a failure also shows a
			// warning.
			SetState (State.IDLE);
			FreezeMenu (false);
			if (!success)
			{
				SetWarningMessage ("Fetching from Web failed.");
			}
		}

		void RefreshRecorder ()
		{
			RefreshTime ();
			RefreshSlider ();
		}

		void RefreshFileName ()
		{
			replayFileBrowseInput.text = Path.GetFileNameWithoutExtension (sceneRecorder.recordPath);
			if (replayWebFetchingMessage != null)
			{
				replayWebFetchingMessage.text =
					"Fetching file from Web . . . Please wait . . .\n" + Path.GetFileName (sceneRecorder.recordPath);
			}
		}

		void RefreshTime ()
		{
			replayTime.text = TimeString (sceneRecorder.ReplayTime);
		}

		void InitRecorder ()
		{
			RefreshFileName ();
			InitSlider ();
			RefreshTime ();
		}

		void InitSlider ()
		{
			if (replaySlider != null)
			{
				replaySlider.minValue = 0.0f;
				// The slider covers frame indices from 0 to FrameCount - 1, so 120 frames give a
				// range of 0 to 119.
				replaySlider.maxValue = sceneRecorder.FrameCount - 1;
			}

			if (replayMaxTime != null)
			{
				replayMaxTime.text = TimeString (sceneRecorder.LastFrameTime);
			}
		}
		
		void RefreshSlider ()
		{
			if (replaySlider != null)
			{
				replaySlider.value = sceneRecorder.CurrentFrame;
			}
		}

		string TimeString (float t)
		{
			// Minutes and seconds are zero-padded and hundredths are dropped, so 125.5 gives
			// "02:05". Minutes do not wrap into hours, so 3725 gives "62:05".
			int seconds = ((int)t) % 60;
			int minutes = ((int)t) / 60;
			return string.Format ("{0:00}:{1:00}", minutes, seconds);
		}

		void SetWarningMessage (string message)
		{
			warningMessage.text = message;
			StartCoroutine (SetWarningMessageInDt (2.0f, ""));
		}

		IEnumerator SetWarningMessageInDt (float dt, string message)
		{
			yield return new WaitForSeconds (dt);
			warningMessage.text = message;
		}

		public void OnReplayFileBrowse ()
		{
			// Passing true means the file must exist and is loaded on confirm. The result is
			// ignored and InitRecorder runs again either way.
			RecordPopup.BrowseRecordingFile (true, sceneRecorder);
			InitRecorder ();
		}

		/// <summary>
		/// The warning appears only after the awaited ReplaySceneAsync call returns false.
		/// </summary>
		public async void OnStartReplay ()
		{
			if (!await sceneRecorder.ReplaySceneAsync (false))
			{
				SetWarningMessage ("Please specify a valid replay file.");
			}
		}

		public void OnStopReplay ()
		{
			sceneRecorder.StopCurrentOperation ();
		}

		public void OnPauseReplay ()
		{
			sceneRecorder.PauseCurrentOperation ();
		}

		public void OnResumeReplay ()
		{
			sceneRecorder.ResumeCurrentOperation ();
		}

		public void OnGoToFrame ()
		{
			if (replaySlider == null)
			    return;
			
			// The float slider value is truncated to a frame index. GoToFrame is called only when
			// that index differs from CurrentFrame, so a value equal to the frame already shown
			// causes no seek.
			int toFrame = (int) replaySlider.value;
			if (toFrame != sceneRecorder.CurrentFrame)
			{
				sceneRecorder.GoToFrame (toFrame);
			}
		}

	}
}
