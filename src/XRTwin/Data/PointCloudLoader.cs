/*
 * Imports point cloud files into the project's assets as .db databases. A .db source is copied in
 * directly. Any other supported format is converted by an external encoder process, whose standard
 * output is parsed line by line to track a stage and report messages and progress. The encoder's
 * location is resolved once in the constructor, and DoLoad is handed to the base background
 * worker.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Linq;
using System.IO;
using UnityEngine;
using GARTATRO.Tools;
using almedor.wamp;

namespace XRTwin.Data
{
	public class PointCloudLoader : ResourceLoader
	{
			/// <summary>
			/// Passed to ClientSession.TimeBasedSignature to build the --totp argument for the
			/// encoder.
			/// </summary>
			private const string m_pointcloudKey       = "POINTCLOUD_KEY_PLACEHOLDER";
			private const string OCTOPCL_LOG_FILE_NAME = "OctopclLogFile.log";
		
		public string           ImportedFilePath   { get; private set; }
		public override string[] Filter            { get { return new[] { "Point Cloud files (*.e57; *.ptx; *.pts; *.las; *.db; *.ply; *.laz)|*.e57; *.ptx; *.pts; *.las; *.db; *.ply; *.laz" }; } }
		public override string[] SupportedFormats  { get { return new[] { "*.e57", "*.ptx", "*.pts", "*.las", "*.db", "*.ply", "*.laz" };                       } }

		private enum State
		{
			IDLE,
			PREPARING_CREATION,
			PROCESSING_FILE,
			FILTERING,
			CREATING_DATABASE,
			IMPORTING_DATABASE
		}

		private readonly string m_encoderPath;
		
		private State  m_state;
		private string m_databasePath;
		private string m_appDataPath;

		public PointCloudLoader(string p_appDataPath) : base("PointCloud", "PointCloud Import")
		{
			this.m_appDataPath = p_appDataPath;
			
			InitializeBackgroundWorker(DoLoad);

			this.m_state = State.IDLE;
			
			// Two install layouts are probed in order. If neither holds the encoder, an error is
			// logged and the path stays empty, which LaunchEncoder later reports as a failure.
			if (File.Exists(Application.dataPath + "/Plugins/x86_64/octopclenc.exe"))
			{
				this.m_encoderPath = Application.dataPath + "/Plugins/x86_64/octopclenc.exe";
				return;
			}
			
			if (File.Exists(Application.dataPath + "/XDE/bin/Plugins/x86_64/octopclenc.exe"))
			{
				this.m_encoderPath = Application.dataPath + "/XDE/bin/Plugins/x86_64/octopclenc.exe";
				return;
			}
			
			UnityEngine.Debug.LogError("Could not find octopclenc.exe");
			this.m_encoderPath = string.Empty;
		}


		protected override void DoLoad()
		{
			ImportedFilePath = GetImportedFilePath();
			if (SourceFilePath.EndsWith(".db"))
			{
				CopyFileIntoAsset(ImportedFilePath);
				return;
			}
			
			var process = LaunchEncoder();
			WaitForEncoder(process);
		}

		protected override string GetImportedFilePath()
		{
			var filename = Path.GetFileName(SourceFilePath);
			filename = PathUtils.RemoveDiacritics(filename);
			filename = PathUtils.GetValidAsciiString(filename);

			// Existing destination file names are compared without extensions. The result always
			// ends in .db, whatever the source extension.
			var files = new DirectoryInfo(DestinationPath).GetFiles().Select(p_fileInfo => Path.GetFileNameWithoutExtension(p_fileInfo.Name)).ToList();
			filename = Utility.GetIncrementalName(Path.GetFileNameWithoutExtension(filename), files) + ".db";
			return Path.Combine(DestinationPath, filename);
		}
		
		private Process LaunchEncoder()
		{
			this.m_state = State.PREPARING_CREATION;
			
			// An existing database at the target path aborts before the encoder starts. Returning
			// null makes WaitForEncoder exit at once.
			if (File.Exists(ImportedFilePath))
			{
				this.m_state = State.IDLE;
				OnImportFailed("File already exists", "Point Cloud database file already exists. Import the database or change the file name");
				return null;
			}

			if (string.IsNullOrEmpty(this.m_encoderPath))
			{
				this.m_state = State.IDLE;
				ImportedFilePath = string.Empty;
				OnImportFailed("Point cloud reader not found", "Could not find point cloud reader library, please check your XRTwin installation");
				return null;
			}


			var process = new Process();
			process.StartInfo.FileName = this.m_encoderPath;

			// Shell execution is off because .NET requires that for redirecting standard output,
			// which WaitForEncoder reads.
			process.StartInfo.UseShellExecute        = false;
			process.StartInfo.CreateNoWindow         = true;
			process.StartInfo.RedirectStandardOutput = true;

			var signature = ClientSession.TimeBasedSignature(m_pointcloudKey);
			
			process.StartInfo.Arguments = $"-i \"{SourceFilePath}\" -o \"{ImportedFilePath}\" -t \"{DestinationPath}\" -l \"{Path.Combine(this.m_appDataPath, OCTOPCL_LOG_FILE_NAME)}\" -v --totp {signature}";

			process.Start();

			return process;
		}

		private void WaitForEncoder(Process p_process)
		{
			string line;
			// Reads until the encoder closes its output. Keywords are tested in order, so a line
			// containing both import and database sets PROCESSING_FILE.
			while (p_process != null && (line = p_process.StandardOutput.ReadLine()) != null)
			{
				if (line.Contains("import"))
				{
					this.m_state = State.PROCESSING_FILE;
					OnMessageUpdated("Processing file");
				}
				else if (line.Contains("filtering"))
				{
					this.m_state = State.FILTERING;
					OnMessageUpdated("Filtering points and smoothing colors");
				}
				else if (line.Contains("database"))
				{
					this.m_state = State.CREATING_DATABASE;
					OnMessageUpdated("Creating database");
				}

				var match = new Regex(@"(\d+)%").Match(line);
				if (match.Success)
				{
					// Maps the percentage into the overall bar: processing covers 0 to 0.33 and
					// database creation 0.33 to 0.66, while filtering reports none. For example,
					// 50% while creating the database gives 0.33 + 0.5 × 0.33 = 0.495.
					var progress = int.Parse(match.Groups[1].Value);
					if (this.m_state == State.PROCESSING_FILE)
					{
						OnProgressUpdated((progress / 100f) * 0.33f);
					}

					if (this.m_state == State.CREATING_DATABASE)
					{
						OnProgressUpdated(0.33f + ((progress / 100f) * 0.33f));
					}
				}
			}

			// Clears the status message once output ends, including when no encoder ran.
			OnMessageUpdated(string.Empty);
		}
	}
}
