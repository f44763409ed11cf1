/*
 * Drives a recording panel that mirrors a SceneRecorder found in the scene. Awake caches the child
 * panels and widgets. OnEnable subscribes to recorder events and picks the visible panel from the
 * recorder's current flags, and OnDisable removes the same handlers. While recording, Update
 * copies the elapsed record time into a label each frame. Button handlers check the record path,
 * then start or stop recording, or open a file dialog that writes the chosen path back into the
 * recorder; the replay panel calls the same static dialog helper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Windows.Forms;


namespace RalmeTor.Studio.UI
{
	public class RecordPopup : Popup
	{
		/// <summary>
		/// Each value doubles as an index into recordStates, following the Add order in Awake: IDLE
		/// is 0 and RECORD is 1. UNKNOWN is 2, which is past the end of the list, so SetState with
		/// it hides both panels.
		/// </summary>
		enum State
		{
			IDLE,
			RECORD,
			UNKNOWN
		}

		SceneRecorder sceneRecorder;
		List<GameObject> recordStates = new List<GameObject> ();
		Text warningMessage;
		InputField recordFileBrowseInput;
		Text recordTime;

		void Awake ()
		{
			sceneRecorder = FindObjectOfType<SceneRecorder>();
			// The Add order must match State: index 0 is the idle panel and index 1 is the record
			// panel.
			recordStates.Add (transform.Find ("RecorderIdle").gameObject);
			recordStates.Add (transform.Find ("RecorderRecord").gameObject);
			warningMessage = transform.Find ("WarningMessage").GetComponent<Text>();
			recordFileBrowseInput = transform.Find ("RecordBrowseInput").GetComponent<InputField>();
			recordTime = transform.Find ("RecordTime").GetComponent<Text>();
		}

		void OnEnable ()
		{
			sceneRecorder.RecordStarted += OperationStarted;
			sceneRecorder.RecordEnded += OperationEnded;
			// The end of a replay also returns this panel to idle, because recording and replaying
			// go through the same recorder.
			sceneRecorder.ReplayEnded += OperationEnded;

			// A running replay shows neither record panel, because UNKNOWN matches no list index.
			if (sceneRecorder.IsReplaying)
			{
				SetState (State.UNKNOWN);
			}
			else if (sceneRecorder.IsRecording)
			{
				SetState (State.RECORD);
			}
			else
			{
				SetState (State.IDLE);
			}

			RefreshFileName ();
		}

		void OnDisable ()
		{
			sceneRecorder.RecordStarted -= OperationStarted;
			sceneRecorder.RecordEnded -= OperationEnded;
			sceneRecorder.ReplayEnded -= OperationEnded;
		}

		void Update ()
		{
			RefreshRecorder ();
		}

		/// <summary>
		/// Turns on only the panel whose list index equals the enum value and turns every other
		/// panel off.
		/// </summary>
		void SetState (State state)
		{
			for (int i = 0; i < recordStates.Count; i++)
			{
				if (i == (int)state)
				{
					recordStates[i].SetActive (true);
				}
				else
				{
					recordStates[i].SetActive (false);
				}
			}
		}

		void OperationStarted ()
		{
			SetState (State.RECORD);
			// The menu stays frozen from here until OperationEnded passes false.
			FreezeMenu (true);
		}

		void OperationEnded ()
		{
			SetState (State.IDLE);
			FreezeMenu (false);
		}

		void RefreshRecorder ()
		{
			// The label is written only while recording, so it keeps showing the last time after
			// recording stops.
			if (sceneRecorder.IsRecording)
			{
				SetRecordTime (sceneRecorder.RecordTime);
			}
		}

		void RefreshFileName ()
		{
			// The input shows only the bare file name, while the full path stays in
			// sceneRecorder.recordPath.
			SetFileName (Path.GetFileNameWithoutExtension (sceneRecorder.recordPath));
		}

		void SetFileName (string name)
		{
			recordFileBrowseInput.text = name;
		}
		
		void SetRecordTime (float t)
		{
			recordTime.text = TimeString (t);
		}

		/// <summary>
		/// t = 125.5 gives "2:5:50" (whole minutes, seconds, hundredths), with no zero padding.
		/// </summary>
		string TimeString (float t)
		{
			int hundredths = ((int)(t * 100)) % 100;
			int seconds = ((int)t) % 60;
			int minutes = ((int)t) / 60;

			return minutes + ":" + seconds + ":" + hundredths;
		}

		void SetWarningMessage (string message)
		{
			warningMessage.text = message;
			// The coroutine sets the text back to empty after two seconds.
			StartCoroutine (SetWarningMessageInDt (2.0f, ""));
		}

		IEnumerator SetWarningMessageInDt (float dt, string message)
		{
			yield return new WaitForSeconds (dt);
			warningMessage.text = message;
		}

		public void OnRecordFileBrowse ()
		{
			// The dialog's result is ignored and the name is refreshed either way, so cancelling
			// leaves the old name in place.
			BrowseRecordingFile (false, sceneRecorder);
			RefreshFileName ();
		}

		public void OnStartRecording ()
		{
			// With an empty path, recording does not start and a two-second warning is shown
			// instead.
			if (sceneRecorder.recordPath.Length == 0)
			{
				SetWarningMessage ("Please specify a valid record file.");
			}
			else
			{
				sceneRecorder.RecordScene ();
			}
		}

		public void OnStopRecording ()
		{
			sceneRecorder.StopCurrentOperation ();
		}

		/// <summary>
		/// Returns true only when the user confirms a file. With checkFileExists true, the chosen
		/// file must already exist and is loaded for replay at once; with false, a new name can be
		/// typed for recording.
		/// </summary>
		public static bool BrowseRecordingFile (bool checkFileExists, SceneRecorder sceneRecorder)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.AutoUpgradeEnabled = false;
			dialog.RestoreDirectory = true;
			dialog.CheckFileExists = checkFileExists;
			// With no path set yet, the dialog starts in Unity's data folder; otherwise it opens
			// in the folder of the current path, with backslashes turned into forward slashes.
			if (sceneRecorder.recordPath.Length == 0)
			{
				dialog.InitialDirectory = UnityEngine.Application.dataPath;
			}
			else
			{
				dialog.InitialDirectory = Path.GetDirectoryName (sceneRecorder.recordPath).Replace ('\\', '/');
			}
			dialog.Filter = "Record files (*.xrf)|*.xrf|XR files (*.xrreplay)|*.xrreplay";
			if (dialog.ShowDialog () == DialogResult.OK)
			{
				// Only a confirmed dialog changes recordPath; a cancelled dialog leaves it as it
				// was and returns false.
				sceneRecorder.recordPath = dialog.FileName;
				if (checkFileExists)
				{
					sceneRecorder.LoadReplayScene();
				}
				return true;
			}
			return false;
		}
	}
}
