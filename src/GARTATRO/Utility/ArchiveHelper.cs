using System;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace GARTATRO.Utility
{
	/// <summary>
	/// Zips a project folder into an archive and unzips an archive into a folder. The archive keeps the
	/// folder's own name as its first path segment; the given events are raised for each file, and the
	/// work stops when p_shouldContinue answers false.
	/// </summary>
	public static class ArchiveHelper
	{
		/// <summary>
		/// Extracts the archive into the target folder.
		/// </summary>
		public static void ImportFolder(string p_archive, string p_targetFolder, FastZipEvents p_events, Func<bool> p_shouldContinue)
		{
			new FastZip(WithStop(p_events, p_shouldContinue)) { CreateEmptyDirectories = true }.ExtractZip(p_archive, p_targetFolder, null);
		}

		/// <summary>
		/// Writes the folder to the target archive, replacing it if it exists.
		/// </summary>
		public static void ExportFolder(string p_folder, string p_archive, FastZipEvents p_events, Func<bool> p_shouldContinue)
		{
			p_folder = Path.GetFullPath(p_folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var names = new ZipNameTransform(Path.GetDirectoryName(p_folder));
			using (var zip = new ZipOutputStream(File.Create(p_archive)))
			{
				foreach (string directory in Directory.GetDirectories(p_folder, "*", SearchOption.AllDirectories))
					zip.PutNextEntry(new ZipEntry(names.TransformDirectory(directory)));
				foreach (string file in Directory.GetFiles(p_folder, "*", SearchOption.AllDirectories))
				{
					var args = new ScanEventArgs(file);
					zip.PutNextEntry(new ZipEntry(names.TransformFile(file)) { DateTime = File.GetLastWriteTime(file) });
					using (var input = File.OpenRead(file))
						input.CopyTo(zip);
					p_events?.ProcessFile?.Invoke(null, args);
					if (!p_shouldContinue())
						break;
				}
			}
		}

		/// <summary>
		/// Writes the folder to the target archive and, once every file is in it, removes the folder.
		/// </summary>
		public static void ArchiveFolder(string p_folder, string p_archive, FastZipEvents p_events, Func<bool> p_shouldContinue)
		{
			ExportFolder(p_folder, p_archive, p_events, p_shouldContinue);
			if (p_shouldContinue())
				Directory.Delete(p_folder, true);
		}

		private static FastZipEvents WithStop(FastZipEvents p_events, Func<bool> p_shouldContinue)
		{
			return new FastZipEvents
			{
				ProcessFile = (p_sender, p_args) =>
				{
					p_events?.ProcessFile?.Invoke(p_sender, p_args);
					p_args.ContinueRunning = p_shouldContinue();
				},
				Progress = p_events?.Progress,
				ProgressInterval = p_events?.ProgressInterval ?? TimeSpan.FromSeconds(3),
			};
		}
	}
}
