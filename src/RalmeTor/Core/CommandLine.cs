/*
 * Reads the process command-line arguments once Zenject initializes this and exposes them through
 * Args.
 */
using System;
using Zenject;

namespace RalmeTor.Core {
    public class CommandLine : IInitializable {
        string[] args;

        public void Initialize() {
            args = Environment.GetCommandLineArgs();
        }

        public string[] Args { get { return args; } }
    }
}
