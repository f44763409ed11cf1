/*
 * Finds scene-checking plugins by loading each DLL in Assemblies.Path whose name matches
 * "xsm_*unity.dll" and creating an instance of the ISceneChecker type it holds. It then builds a
 * list of Option toggles that merges each checker's own options with previously saved ones,
 * matched by name. Check reruns that discovery, pushes each option's enabled flag into its
 * checker, then runs every discovered checker over the scene, collecting issues and modified
 * GameObjects into new lists. The checkers list is shared state that each discovery clears and
 * refills, so checks only run on instances from the latest scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using RalmeTor.Core.Utils;
using System.Reflection;
using System.Linq;

namespace RalmeTor.Core
{
    public class CheckScene
    {

        /// <summary>
        /// Checkers created by the latest scan; ResearchModules empties it first, so instances from
        /// earlier scans are dropped.
        /// </summary>
        [SerializeField] private List<ISceneChecker> checkers = new List<ISceneChecker>();

        [SerializeField]
        public bool checkSceneAtStartup;

        /// <summary>
        /// One toggle of one checker: index is the key handed to the checker's GetOption and
        /// SetOption, while name is what matches a saved entry to a freshly reported option.
        /// </summary>
        [Serializable]
        public struct Option
        {
            public ISceneChecker checker;
            public int index;
            public string name;
            public bool enabled;

            public Option(ISceneChecker checker, int index, string name, bool enabled)
            {
                this.checker = checker;
                this.index = index;
                this.name = name;
                this.enabled = enabled;
            }
        };
        /// <summary>
        /// Replaces localOptions with a new list built from the DLLs found now. Saved entries whose
        /// name no checker reports any more are dropped, and if no DLL matches the pattern the
        /// result is an empty list.
        /// </summary>
        public void ResearchModules(ref List<Option> localOptions)
        {
            checkers.Clear();

            List<Option> outOptions = new List<Option>();

            foreach (string foundDllName in Directory.GetFiles(Assemblies.Path, "xsm_*unity.dll"))
            {
                ResearchISceneChecker(foundDllName, ref localOptions, ref outOptions);
            }
            localOptions = outOptions;
        }

        private void ResearchISceneChecker(string filename, ref List<Option> localOptions, ref List<Option> outOptions)
        {

            try
            {
                Assembly assembly = Assembly.LoadFile(filename);
                Type typeClass = null;
                try
                {
                    // SingleOrDefault gives null when no type implements ISceneChecker; when two
                    // or more do, it throws InvalidOperationException, which the outer catch logs,
                    // so that DLL adds no checker.
                    typeClass = assembly.GetTypes().SingleOrDefault(
                        x => x.GetInterfaces().Contains(typeof(ISceneChecker)));
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // A DLL whose types can't all be loaded is logged and skipped instead of
                    // aborting the scan.
                    Debug.LogError("Failed loading " + filename + "\n\n" + ex.Message);
                    typeClass = null;
                }

                if (typeClass != null)
                {
                    // Needs a public parameterless constructor; if creation throws, the outer
                    // catch logs it and nothing is added.
                    var checker = (ISceneChecker)Activator.CreateInstance(typeClass);
                    checkers.Add(checker);
                    if (localOptions != null)
                    {
                        foreach (var o in checker.GetOptions())
                        {
                            bool seen = false;
                            foreach (var local in localOptions)
                            {
                                // Options are matched by display name, not key; on a match the
                                // saved index and enabled flag are kept rather than the checker's
                                // current key and value.
                                if (local.name == o.Value)
                                {
                                    seen = true;
                                    outOptions.Add(new Option(checker, local.index, local.name, local.enabled));
                                    break;
                                }
                            }
                            if (!seen)
                            {
                                // An option with no saved counterpart starts with the checker's
                                // current value.
                                outOptions.Add(new Option(checker, o.Key, o.Value, checker.GetOption(o.Key)));
                            }
                        }
                    }
                    else
                    {
                        // Without saved options every option takes the checker's own key, name and
                        // value.
                        foreach (var o in checker.GetOptions())
                        {
                            outOptions.Add(new Option(checker, o.Key, o.Value, checker.GetOption(o.Key)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure for this file is logged and the scan moves on to the next file; a
                // checker added before the failure stays in the list.
                Debug.LogError(string.Format("ResearchISceneChecker: Failed loading plugins {0} : {1}", filename, e));
            }


        }


        /// <summary>
        /// Same merging as ResearchISceneChecker, but creates one checker for every type
        /// implementing ISceneChecker, and a type-load failure drops the whole file through the
        /// single catch.
        /// </summary>
        private void ResearchISceneCheckers(string filename, ref List<Option> localOptions, ref List<Option> outOptions)
        {
            try
            {
                Assembly assembly = Assembly.LoadFile(filename);
                Type[] typeClasses = assembly.GetTypes().Where(x => x.GetInterfaces().Contains(typeof(ISceneChecker))).ToArray();
                foreach (Type typeClass in typeClasses)
                {
                    var checker = (ISceneChecker)Activator.CreateInstance(typeClass);
                    checkers.Add(checker);
                    if (localOptions != null)
                    {
                        foreach (var o in checker.GetOptions())
                        {
                            bool seen = false;
                            foreach (var local in localOptions)
                            {
                                if (local.name == o.Value)
                                {
                                    seen = true;
                                    outOptions.Add(new Option(checker, local.index, local.name, local.enabled));
                                    break;
                                }
                            }
                            if (!seen)
                            {
                                outOptions.Add(new Option(checker, o.Key, o.Value, checker.GetOption(o.Key)));
                            }
                        }
                    }
                    else
                    {
                        foreach (var o in checker.GetOptions())
                        {
                            outOptions.Add(new Option(checker, o.Key, o.Value, checker.GetOption(o.Key)));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(string.Format("ResearchISceneCheckers: Failed loading plugins {0} : {1}", filename, e));
            }


        }

        /// <summary>
        /// options is rebound locally by ResearchModules, so the caller's list is left as passed
        /// in; issues and dirtyGo are always new lists, even when no checker is found.
        /// </summary>
        public void Check(List<Option> options, bool dryrun, out List<Issue> issues, out List<GameObject> dirtyGo)
        {

            // Runs first so every option refers to a checker in the freshly built checkers list
            // that the loop below runs.
            ResearchModules(ref options);

            foreach (var checker in options)
            {
                checker.checker.SetOption(checker.index, checker.enabled);
            }

            dirtyGo = new List<GameObject>();
            issues = new List<Issue>();

            // Every checker runs and appends into the same two lists; dryrun is passed through
            // unchanged.
            foreach (var checker in checkers)
            {
                checker.CheckScene(dryrun, issues, dirtyGo);
            }
        }
    }
}//EoNamespace
