/*
 * Drives a recording popup over the scene's SceneRecorder. While enabled, it subscribes to the
 * recorder's start and end events, shows one state panel (idle or recording) and freezes the menu
 * during a recording. The user picks a target file through a save-style file dialog that stores
 * the path on the recorder, then starts or stops recording, and Update shows the elapsed time
 * while recording runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Windows.Forms;
using System.IO;
using RalmeTor.Studio;
using System;

namespace XRTwin
{
	// Popup class for SceneRecorder menu
	public class RecordPopup : RalmeTor.Studio.UI.Popup 
	{
		/// <summary>
		/// The values index m_recordStates: 0 is idle, 1 is recording, and 2 is shown while a
		/// replay runs.
		/// </summary>
		enum State
		{
			IDLE,
			RECORD,
			UNKNOWN
		}

		SceneRecorder	m_sceneRecorder	= null;

		/// <summary>
		/// Holds one GameObject per State, in enum order; SetState activates only the entry at the
		/// state's index.
		/// </summary>
		[SerializeField] System.Collections.Generic.List<GameObject>    m_recordStates;
		[SerializeField]	Text	m_warningMessage	= null;
		[SerializeField]	InputField	m_recordFileBrowseInput	= null;
		[SerializeField]	Text	m_recordTime	= null;

		//-----------------------------------------
		void Awake()
		{
			m_sceneRecorder = FindObjectOfType<SceneRecorder>();
		}

		//-----------------------------------------
		void OnEnable()
		{
			m_sceneRecorder.RecordStarted += OperationStarted;
			m_sceneRecorder.RecordEnded += OperationEnded;
			// The end of a replay also returns this popup to idle and unfreezes it.
			m_sceneRecorder.ReplayEnded += OperationEnded;

			// A running replay maps to UNKNOWN because this popup has no replay controls.
			if(m_sceneRecorder.IsReplaying)
				SetState(State.UNKNOWN);
			else if(m_sceneRecorder.IsRecording)
				SetState(State.RECORD);
			else
				SetState(State.IDLE);

			RefreshFileName();
		}

		//-----------------------------------------
		void OnDisable()
		{
			m_sceneRecorder.RecordStarted -= OperationStarted;
			m_sceneRecorder.RecordEnded -= OperationEnded;
			m_sceneRecorder.ReplayEnded -= OperationEnded;
		}

		//-----------------------------------------
		void Update()
		{
			RefreshRecorder();
		}

		//-----------------------------------------
		void SetState(State p_state)
		{
			for(int i=0 ; i<m_recordStates.Count ; i++)
			{
				m_recordStates[i].SetActive(i == (int)p_state);
			}
		}


		//-----------------------------------------
		void OperationStarted()
		{
			SetState(State.RECORD);
			FreezeMenu(true);
		}

		//-----------------------------------------
		void OperationEnded()
		{
			SetState(State.IDLE);
			FreezeMenu(false);
		}

		//-----------------------------------------
		void RefreshRecorder()
		{
			if(m_sceneRecorder.IsRecording)
			{
				// The time is written only while recording, so after a stop the label keeps its
				// last value.
				SetRecordTime(m_sceneRecorder.RecordTime);
			}
		}

		//-----------------------------------------
		void RefreshFileName()
		{
			SetFileName(Path.GetFileNameWithoutExtension(m_sceneRecorder.recordPath));
		}

		//-----------------------------------------
		void SetFileName(string p_name)
		{
			m_recordFileBrowseInput.text = p_name;
		}

		//-----------------------------------------
		void SetRecordTime(float p_t)
		{
			m_recordTime.text = TimeString(p_t);
		}

		//-----------------------------------------
		string TimeString(float p_t)
		{
			// For example, 75.25 s gives 25 hundredths, 15 seconds and 1 minute, shown as 1:15:25
			// with no zero padding.
			int centi = (int)(p_t*100) % 100;
			int seconds= (int)(p_t) % 60;
			int mins = (int)(p_t) / 60;
			return mins + ":" + seconds + ":" + centi;
		}

		//-----------------------------------------
		void SetWarningMessage(string p_message)
		{
			m_warningMessage.text = p_message;
			// The coroutine below clears the message two seconds later.
			StartCoroutine(SetWarningMessageInDt(2, ""));
		}

		//-----------------------------------------
		System.Collections.IEnumerator SetWarningMessageInDt(float p_dt, string p_message)
		{
			yield return new WaitForSeconds(p_dt);
			m_warningMessage.text = p_message;
		}


		//-----------------------------------------
		public void OnSaveRecordingFile()
		{
			SaveRecordingFile();
			RefreshFileName();
		}

		//-----------------------------------------
		public void OnStartRecording()
		{
			// An empty path blocks recording and shows a warning instead.
			if(m_sceneRecorder.recordPath.Length == 0)
			{
				SetWarningMessage("Please specify a valid record file.");
				return;
			}

			m_sceneRecorder.RecordScene();
		}

		//-----------------------------------------
		public void OnStopRecording()
		{
			m_sceneRecorder.StopCurrentOperation();
		}

		//-----------------------------------------
		void SaveRecordingFile()
		{
			OpenFileDialog ofd = new OpenFileDialog();

			ofd.AutoUpgradeEnabled	= false;
			ofd.RestoreDirectory	= true;
			// Setting CheckFileExists to false lets the user type a new file name.
			ofd.CheckFileExists		= false;
			// Starts in the application data path when no path is set, otherwise in the folder of
			// the current path.
			ofd.InitialDirectory	= (m_sceneRecorder.recordPath.Length == 0) ? UnityEngine.Application.dataPath : Path.GetDirectoryName(m_sceneRecorder.recordPath);
			ofd.Filter				= "Record files (*.xrreplay)|*.xrreplay";

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				var extension = Path.GetExtension(ofd.FileName).TrimStart('.');

				// Any extension other than xrreplay or xrf, compared case-sensitively, gets
				// .xrreplay appended: run1 becomes run1.xrreplay and run1.txt becomes
				// run1.txt.xrreplay.
				if(extension != "xrreplay" && extension != "xrf")
				{
					ofd.FileName += ".xrreplay";
				}

				m_sceneRecorder.recordPath = ofd.FileName;

			}
		}
	}
}
