/*
 * Runs the MeshLab executable on one mesh file with one script and reports whether the process
 * exited successfully. Filter objects are first turned into a script file in a temporary directory
 * by MeshLabGenerator. Every path then converges on the string-path Execute, which checks that
 * both files exist before anything is launched. With no output path, the result is written to a
 * temporary file and copied over the input only on success. One ProcessExecutor is built in the
 * constructor and reused by every call, so calls on one instance must not overlap.
 */
using Calnelix.SDK.Projects.External.MeshLab.Core;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Tools.io;

using System;
using System.Collections.Generic;
using System.IO;

namespace Calnelix.SDK.Projects.External.MeshLab
{
    public class MeshLabExecutor : IDisposable
    {
        /// <summary>
        /// Placeholders are filled in order: input path, output path, script path, each wrapped in
        /// quotes.
        /// </summary>
        public const string Arguments = "-i \"{0}\" -o \"{1}\" -s \"{2}\" -om vn fn";

        private ProcessExecutor _meshlabProcess;
        private CancelationOperation _cancelationToken;

        /// <summary>
        /// The executable location comes from CalnelixPaths, and the process runs from that
        /// executable's own directory; the optional cancel token is handed to the process wrapper.
        /// </summary>
        public MeshLabExecutor(CancelationOperation cancelationToken = null)
        {
            _cancelationToken = cancelationToken;
            string path = CalnelixPaths.GetFile(CalnelixFile.MeshLab);

            _meshlabProcess = new ProcessExecutor(cancelationToken)
            {
                Executable = path,
                WorkingDirectory = System.IO.Path.GetDirectoryName(path)
            };
        }

        /// <summary>
        /// Both existence checks run first, so a missing input or script throws
        /// FileNotFoundException before MeshLab is started.
        /// </summary>
        public bool Execute(String intputFile, string scriptFile, String outputFile = null)
        {
            if (!File.Exists(intputFile))
                throw createFileNotFoundException("Input file not found", intputFile);

            if (!File.Exists(scriptFile))
                throw createFileNotFoundException("Script not found", scriptFile);

            // A null output path means the input file is processed in place.
            if (outputFile == null)
                return InternalExecute(intputFile, scriptFile, scriptFile);

            return InternalExecute(intputFile, scriptFile, outputFile, scriptFile );
        }

        private bool InternalExecute(String intputFile, string scriptFile, string outputFile, string scriptPath)
        {

            _meshlabProcess.Arguments = string.Format(Arguments, intputFile, outputFile, scriptPath );

            _meshlabProcess.Start();
            _meshlabProcess.WaitForExit();

            return _meshlabProcess.ExitSucceed;
        }

        /// <summary>
        /// For input "C:/m/part.stl" the result goes to a temporary "out.stl", keeping the input's
        /// extension so the output format matches.
        /// </summary>
        private bool InternalExecute(String intputFile, string scriptFile, string scriptPath)
        {
            var outFileName = "out" + Path.GetExtension(intputFile);
            using (var handler = new SDK.Projects.Tools.io.TemporaryFilesHandler())
            {
                var outPath = handler.GetPath(outFileName);
                _meshlabProcess.Arguments = string.Format(Arguments, intputFile, outPath, scriptPath);

                _meshlabProcess.Start();
                _meshlabProcess.WaitForExit();

                // The input is overwritten only after a successful exit; on failure it is left
                // unchanged and false is returned.
                if (_meshlabProcess.ExitSucceed)
                    File.Copy(outPath, intputFile, true);

                return _meshlabProcess.ExitSucceed;
            }
        }

        /// <summary>
        /// Wraps the filter sequence in a generator and uses the script-building overload, so the
        /// filters run in the order they are enumerated.
        /// </summary>
        public bool Execute(String intputFile, IEnumerable<IMeshLabFilter> filters, string outputFile = null)
        {
            return Execute(intputFile, new MeshLabGenerator (filters), outputFile);
        }

        /// <summary>
        /// Single-filter form; unlike the sequence form, the output path has no default here.
        /// </summary>
        public bool Execute(String intputFile, Core.IMeshLabFilter filter, string outputFile)
        {
            return Execute(intputFile, new MeshLabGenerator(filter), outputFile);
        }


        /// <summary>
        /// The script is written as "script.mlx" inside a temporary directory, and the run finishes
        /// before the handler's using block ends.
        /// </summary>
        public bool Execute(String intputFile, MeshLabGenerator exectuor, string outputFile)
        {
            using (var handler = new SDK.Projects.Tools.io.TemporaryFilesHandler())
            {
                string scriptFile = handler.GetPath("script.mlx");

                exectuor.GenrerteScript(scriptFile);

                return Execute(intputFile, scriptFile, outputFile);
            }
        }

        /// <summary>
        /// For "C:/m/a.stl" with "Script not found" the message reads "Script not found", then a
        /// line " - a.stl in C:/m"; the full path is also kept as the exception's FileName.
        /// </summary>
        private FileNotFoundException createFileNotFoundException(string msg, string path)
        {
            return new FileNotFoundException(string.Format("{0}\n\r - {1} in {2}\n\r", msg, System.IO.Path.GetFileName(path), System.IO.Path.GetDirectoryName(path)), path);
        }

        public void Dispose()
        {
            // Null-conditional, so disposal does not throw when the process wrapper was never
            // assigned.
            _meshlabProcess?.Dispose();
        }
    }
}
