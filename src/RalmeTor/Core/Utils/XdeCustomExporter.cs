using System.IO;
using UnityEngine;
using System.Text;

namespace RalmeTor.Core.Utils
{
	/** \brief XdeCustomExporter class has the ability to record custom values at run-time to a file
		and then read them back.
		When user starts to record data, it creates a data file and fills the file by calling WriteData method frequently.
		When user starts to replay the data, it opens the recorded data file and passes each row to ReadData at its recorded time. **/
	public class XdeCustomExporter : MonoBehaviour
	{
		public delegate void RecordStartedHandler();

		public delegate void RecordEndedHandler();

		public delegate void ReplayStartedHandler();

		public delegate void ReplayPausedHandler();

		public delegate void ReplayResumedHandler();

		public delegate void ReplayEndedHandler();

		/**
              XdeCustomExporter record event delegate. It is called once when the record starts. **/
		public event RecordStartedHandler RecordStarted;

		/**
              XdeCustomExporter record event delegate. It is called once when the record stops. **/
		public event RecordEndedHandler RecordEnded;

		/**
              XdeCustomExporter replay event delegate. It is called once when the replay starts. **/
		public event ReplayStartedHandler ReplayStarted;

		/**
              XdeCustomExporter replay event delegate. It is called once when the replay pauses. **/
		public event ReplayPausedHandler ReplayPaused;

		/**
              XdeCustomExporter replay event delegate. It is called once when the replay resumes. **/
		public event ReplayResumedHandler ReplayResumed;

		/**
              XdeCustomExporter replay event delegate. It is called once when the replay ends.**/
		public event ReplayEndedHandler ReplayEnded;

		/**
		      Path to the export file. **/
		[HideInInspector]
		public string recordFile = "";

		/**
		      Time interval for data recording. **/
		public float recordTimeStep = 0.05f;

		// begin time of the record operation
		protected float recordBeginTime;

		// recording time
		protected float recordTime;

		// recording time for each data record
		protected float recordDataTime;

		// begin time of the replay operation
		protected float replayBeginTime;

		// replay time
		protected float replayTime;

		// when pausing of replay, set beginning time.
		protected float pauseBeginTime;

		// when pausing of replay, set time.
		protected float pauseTime;

		// pause flag
		protected bool pauseCurrentOperation;

		// row string from the exported file during the replay
		protected string replayLine = "";

		// string used to join data values
		protected string dataDelim = ";";
		/// <summary>
		/// Char form of dataDelim, used by Split when reading rows back; it must stay in step with
		/// dataDelim or written rows will not split into the same fields.
		/// </summary>
		protected char[] dataDelimChar = { ';' };

		// record flag
		protected bool isRecording;

		// file writer
		protected StreamWriter writer;

		// replay flag
		protected bool isReplaying;

		// file reader
		protected StreamReader reader;

		// time of the first entry of the replay file
		protected float replayDataInitTime;

		// data titles (assigned in child classes)
		protected string dataTitles;

		/////////// GETTERS ///////////
		/**
		      Returns if the exporter is recording its custom values. **/
		public bool IsRecording
		{
			get
			{
				return isRecording;
			}
		}

		/**
		      Returns if the exporter is replaying its custom values. **/
		public bool IsReplaying
		{
			get
			{
				return isReplaying;
			}
		}

		/**
		      Returns the current recording time. **/
		public float RecordTime
		{
			get { return recordTime; }
		}

		/**
		      Returns the current replay time. **/
		public float ReplayTime
		{
			// Pause time is taken away so the reported replay time stands still while paused and
			// does not jump forward after a resume.
			get { return replayTime - pauseTime; }
		}

		/**
		      Returns if the exporter' operation (record or replay) is paused. **/
		public bool IsPaused
		{
			get { return pauseCurrentOperation; }
		}

		/**
		      Returns if the exporter is recording or replaying its custom values. **/
		public bool IsOperating
		{
			get { return isRecording || isReplaying; }
		}

		/**
		      Checks if custom exporter values are recording or replaying and if the file path is correct. **/
		public bool CheckExporter(bool checkFile)
		{
			if (IsOperating)
			{
				Debug.Log("Custom Exporter is already at work. Try later.");
				return false;
			}
			// An empty path always fails; the file only has to exist when replaying, because
			// recording creates it.
			if (recordFile.Length == 0 || (checkFile && !File.Exists(recordFile)))
			{
				Debug.Log("Custom Exporter file path is not correct.");
				return false;
			}
			return true;
		}

		/////////// UNITY METHODS ///////////
		// Use this for initialization
		void Start()
		{
			InitDataTitles();
		}

		// Generate the data titles to include values of transforms that must be recorded
		protected virtual void InitDataTitles()
		{
			StringBuilder s = new StringBuilder();
			// Every row starts with a time column, so the header starts with "Time"; subclasses
			// add their own titles after it.
			s.Append(SingleTitleToString("Time"));
			dataTitles = s.ToString();
		}

		// Update is called once per frame
		void Update()
		{
			// Both run every frame, but each returns at once unless its own flag is set.
			WriteFile();
			ReadFile();
		}

		void OnDestroy()
		{
			StopCurrentOperation();
		}


		//Write a new file from the current time
		protected void WriteFile()
		{
			if (isRecording)
			{
				float current = Time.realtimeSinceStartup;
				recordTime = current - recordBeginTime;
				// Rows are written at most once per frame and only after more than recordTimeStep
				// seconds, so the real spacing is rounded up to frame times. For example, with a
				// step of 0.05 and frames every 0.03 s, rows are about 0.06 s apart.
				if (current - recordDataTime > recordTimeStep)
				{
					writer.WriteLine(WriteData());
					recordDataTime = current;
				}
			}
		}

		//Read positions from a existing file from the beginning of the file.
		protected void ReadFile()
		{
			if (isReplaying)
			{
				// While paused, no row is consumed and replayTime is not updated; the pause gap is
				// added to pauseTime on resume.
				if (pauseCurrentOperation)
					return;

				// An empty line means the file ran out, or had no data row at all, so the replay
				// ends on the next frame.
				if (string.IsNullOrEmpty(replayLine)){
					StopReplaying ();
					return;
				}
				
				replayTime = Time.realtimeSinceStartup - replayBeginTime;

				string[] data = replayLine.Split(dataDelimChar);
				// A row is applied once its recorded time, taken relative to the first row, is
				// behind the time played so far without pauses. Only one row is applied per frame,
				// so a slow frame rate makes replay fall behind the recording.
				if (float.Parse(data[0]) - replayDataInitTime < Time.realtimeSinceStartup - replayBeginTime - pauseTime)
				{
					data = replayLine.Split(dataDelimChar);
					ReadData(data);
					if (reader.Peek() >= 0)
						replayLine = reader.ReadLine();
					else
						replayLine = "";
				}
			}
		}

		// write custom data (child class must call this to get the header - actual data are written by childs methods)
		protected virtual string WriteData()
		{
			StringBuilder s = new StringBuilder();
			s.Append(FloatToString(recordTime));
			return s.ToString();
		}

		// Read custom data from the exported file (to have the ability to replay it later from exported data)
		protected virtual void ReadData(string[] data)
		{

		}

		/////////// TOGGLE METHODS ///////////
		// Start to record from the beginning of the sumulation
		public void StartRecording()
		{
			if (!CheckExporter(false))
				return;

			//for the directory where the output file will be saved, check if it exists before trying to create the file
			//(if .csv file is in a subfolder of 'output/' for instance)
			string directory = Path.GetDirectoryName(recordFile);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory)){
				Directory.CreateDirectory(directory);
			}
		
			writer = new StreamWriter(recordFile);
			// Titles are rebuilt here because a subclass may change what it records between runs.
			InitDataTitles();
			writer.WriteLine(dataTitles);
			recordBeginTime = Time.realtimeSinceStartup;
			// recordTime holds an absolute clock value until the first WriteFile call turns it
			// into elapsed time.
			recordTime = recordBeginTime;
			// Setting recordDataTime to the start time means the first row is written only after
			// one full step has passed.
			recordDataTime = recordBeginTime;
			isRecording = true;

			if (RecordStarted != null)
				RecordStarted();
		}

		// Stop the recording
		public void StopRecording()
		{
			if (!isRecording)
				return;

			isRecording = false;
			writer.Close();

			if (RecordEnded != null)
				RecordEnded();
		}


		// Start to replay positions from the beginning of the simulation
		public void StartReplaying()
		{
			if (!CheckExporter(true))
				return;

			reader = new StreamReader(recordFile);
			// Skip The Headers Of the csv file
			if (reader.Peek() >= 0)
			{
				reader.ReadLine();
			}

			// Read data
			if (reader.Peek() >= 0)
			{
				replayLine = reader.ReadLine();
			}
			else
			{
				replayLine = "";
			}
			// If the file has no data row, replayLine is empty. Split of an empty string gives
			// one empty field, so the first time is only parsed when that field is not empty.
			string[] data = replayLine.Split(dataDelimChar);
			if (data.Length > 0 && data[0].Length > 0)
				replayDataInitTime = float.Parse(data[0]);

			replayBeginTime = Time.realtimeSinceStartup;
			replayTime = replayBeginTime;
			// Pauses from an earlier replay must not shift the new one.
			pauseTime = 0.0f;
			isReplaying = true;

			if (ReplayStarted != null)
				ReplayStarted();
		}

		// Stop the replay
		public void StopReplaying()
		{
			if (!isReplaying)
				return;
			isReplaying = false;
			// The pause flag is cleared so the next replay does not start already paused.
			pauseCurrentOperation = false;
			reader.Close();

			if (ReplayEnded != null)
				ReplayEnded();
		}

		// Stop the record or replay
		public void StopCurrentOperation()
		{
			// Only one operation can run at a time, because CheckExporter refuses to start while
			// either one is active.
			if (isRecording)
			{
				StopRecording();
			}
			else if (isReplaying)
			{
				StopReplaying();
			}
		}

		// Pause the replay
		public void PauseCurrentOperation()
		{
			// Only replays can pause; a recording ignores pause and resume.
			if (isReplaying && !pauseCurrentOperation)
			{
				pauseBeginTime = Time.realtimeSinceStartup;
				pauseCurrentOperation = true;

				if (ReplayPaused != null)
					ReplayPaused();
			}
		}

		public void ResumeCurrentOperation()
		{
			if (isReplaying && pauseCurrentOperation)
			{
				// Pause lengths add up, so several pauses in one replay are all taken off the
				// replay time.
				pauseTime += Time.realtimeSinceStartup - pauseBeginTime;
				pauseCurrentOperation = false;

				if (ReplayResumed != null)
					ReplayResumed();
			}
		}

		// Put a title to string
		protected string SingleTitleToString(string title)
		{
			StringBuilder s = new StringBuilder();
			s.Append(title).Append(dataDelim);
			return s.ToString();
		}

		// Put a Transform title to string
		protected string TransformTitleToString(string title)
		{
			StringBuilder s = new StringBuilder();
			// Gives seven columns, position then quaternion, in the same order that
			// TransformToString writes and StringToTransform reads.
			s.Append(title).Append(" px").Append(dataDelim);
			s.Append(title).Append(" py").Append(dataDelim);
			s.Append(title).Append(" pz").Append(dataDelim);
			s.Append(title).Append(" qx").Append(dataDelim);
			s.Append(title).Append(" qy").Append(dataDelim);
			s.Append(title).Append(" qz").Append(dataDelim);
			s.Append(title).Append(" qw").Append(dataDelim);
			return s.ToString();
		}

		// Add Vector3 title to string
		protected string Vector3TitleToString(string title)
		{
			StringBuilder s = new StringBuilder();
			s.Append(title).Append(" px").Append(dataDelim);
			s.Append(title).Append(" py").Append(dataDelim);
			s.Append(title).Append(" pz").Append(dataDelim);
			return s.ToString();
		}

		// Float to string
		protected string FloatToString(float value)
		{
			StringBuilder s = new StringBuilder();
			// StringBuilder.Append formats the number with the current culture, and float.Parse
			// reads with it too. A culture that uses ';' in numbers, or different cultures when
			// writing and reading, would break the columns.
			s.Append(value).Append(dataDelim);
			return s.ToString();
		}

		// Int to string
		protected string IntToString(int value)
		{
			StringBuilder s = new StringBuilder();
			s.Append(value).Append(dataDelim);
			return s.ToString();
		}

		// Add Transform to sting
		protected string TransformToString(Transform t)
		{
			StringBuilder s = new StringBuilder();
			// Values are stored in world space, and StringToTransform writes them back in world
			// space.
			var d = xde.unity.math.Displacement.FromTransformWorld(t);
			s.Append(d.position.x).Append(dataDelim);
			s.Append(d.position.y).Append(dataDelim);
			s.Append(d.position.z).Append(dataDelim);
			s.Append(d.rotation.x).Append(dataDelim);
			s.Append(d.rotation.y).Append(dataDelim);
			s.Append(d.rotation.z).Append(dataDelim);
			s.Append(d.rotation.w).Append(dataDelim);
			return s.ToString();
		}

		// Add Vector3 to sting
		protected string Vector3ToString(Vector3 v)
		{
			StringBuilder s = new StringBuilder();
			s.Append(v.x).Append(dataDelim);
			s.Append(v.y).Append(dataDelim);
			s.Append(v.z).Append(dataDelim);
			return s.ToString();
		}

		// string to Float
		protected int StringToFloat(string[] data, int id, ref float value)
		{
			// Returns the index just past the value read, so calls can be chained across a row.
			value = float.Parse(data[id++]);
			return id;
		}

		// string to int
		protected int StringToInt(string[] data, int id, ref int value)
		{
			value = int.Parse(data[id++]);
			return id;
		}


		// string to Transform
		protected int StringToTransform(string[] data, int id, Transform t)
		{
			float px = float.Parse(data[id++]);
			float py = float.Parse(data[id++]);
			float pz = float.Parse(data[id++]);
			float qx = float.Parse(data[id++]);
			float qy = float.Parse(data[id++]);
			float qz = float.Parse(data[id++]);
			float qw = float.Parse(data[id++]);
			var d = new xde.unity.math.Displacement(px, py, pz, qx, qy, qz, qw);
			d.ToTransformWorld(t);
			return id;
		}


		// string to Vector3
		protected int StringToVector3(string[] data, int id, ref Vector3 v)
		{
			v.x = float.Parse(data[id++]);
			v.y = float.Parse(data[id++]);
			v.z = float.Parse(data[id++]);
			return id;
		}
	}
}
