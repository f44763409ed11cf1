/*
 * Runs a fixed series of consistency checks over the loaded Unity scenes for the simulation
 * components (singleton managers, rigid bodies, joints, mesh colliders, beams, joint controllers,
 * input callbacks and clientId data) and appends each finding as an Issue with a severity level.
 * CheckScene(bool) is the entry point, and the overload taking lists first rebinds the shared
 * issues and modifiedGameObjects lists so that every private check appends to the caller's lists.
 * The dryrun flag separates reporting from repairing: with dryrun true, repairable problems become
 * Issue entries, often with a suggested action. With dryrun false, CheckEngineConsistency,
 * CheckHelicalJoints, CheckCircularBeam, CheckClientId, CheckContactDisplay and
 * CheckRemovableElements change, add or destroy components and record the touched GameObjects. Six
 * boolean options, addressed by integer index through GetOptions, GetOption and SetOption, switch
 * individual checks off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

using RalmeTor.Core;
using XdeRendering;
using RalmeTor.Core.Monitoring;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;
using RalmeTor.Core.Device;
using RalmeTor.Core.UI;
using XdeNetwork;
using xde_types;
using core = xde_types.core;

namespace RalmeTor.Core
{
    /// <summary>
    /// One instance carries the option flags and the two output lists between calls, so the checks
    /// are instance methods that write into shared state rather than returning results; ModuleName
    /// identifies this checker as "core".
    /// </summary>
    public class CoreChecker : ISceneChecker
    {
        /// <summary>
        /// Members carry the default values 0 to 5 in declaration order, and those integers are the
        /// indices used by GetOptions, GetOption and SetOption; adding an option needs a new flag
        /// field plus a case in both switches, or the new index reads false and ignores writes.
        /// </summary>
        private enum Options
        {
            CHECK_MULTIPLE_MESH_COLLIDERS,
            CHECK_UNKNOWN_MATERIAL,
            CHECK_ORPHAN_XDE_MESH_COLLIDER,
            CHECK_PERSISTENCE_NAME_UNICITY,
            CHECK_PARENT_SCALE,
            CHECK_CLIENT_ID
        }

        /// <summary>
        /// All flags default to true, so every optional check runs until a caller turns it off;
        /// checkMultipleMeshColliders only gates the pairwise same-mesh test inside
        /// CheckUnicityOfXdeMeshCollider, not the rest of that method.
        /// </summary>
        [SerializeField]
        public bool checkMultipleMeshColliders = true;
        [SerializeField]
        public bool checkUnknownMaterial = true;
        [SerializeField]
        public bool checkOrphanXdeMeshCollider = true;
        [SerializeField]
        public bool checkPersistenceNameUnicity = true;
        [SerializeField]
        public bool checkParentScale = true;
        [SerializeField]
        public bool checkClientId = true;

        /// <summary>
        /// Every check appends here and nothing in this class clears the list, so calling
        /// CheckScene twice on the same list reports each finding twice.
        /// </summary>
        private List<Issue> issues = new List<Issue>();
        /// <summary>
        /// Receives a GameObject each time a non-dryrun repair touches it; no duplicate check is
        /// made, so an object with several removable components or several repairs appears once per
        /// repair.
        /// </summary>
        private List<GameObject> modifiedGameObjects = new List<GameObject>();

        /// <summary>
        /// Builds the index-to-name table from the enum itself, so the keys always match the
        /// indices accepted by GetOption and SetOption; for example the entry 4 maps to
        /// "CHECK_PARENT_SCALE".
        /// </summary>
        public Dictionary<int, string> GetOptions()
        {
            Dictionary<int, string> options = new Dictionary<int, string>();
            foreach (Options option in Enum.GetValues(typeof(Options)))
            {
                options.Add((int)option, option.ToString());
            }
            return options;
        }

        /// <summary>
        /// Translates an option index into its flag, e.g. index 2 returns
        /// checkOrphanXdeMeshCollider; an index outside 0 to 5 returns false rather than throwing.
        /// </summary>
        public bool GetOption(int index)
        {
            switch (index)
            {
                case (int)Options.CHECK_MULTIPLE_MESH_COLLIDERS: return checkMultipleMeshColliders;
                case (int)Options.CHECK_UNKNOWN_MATERIAL: return checkUnknownMaterial;
                case (int)Options.CHECK_ORPHAN_XDE_MESH_COLLIDER: return checkOrphanXdeMeshCollider;
                case (int)Options.CHECK_PERSISTENCE_NAME_UNICITY: return checkPersistenceNameUnicity;
                case (int)Options.CHECK_PARENT_SCALE: return checkParentScale;
                case (int)Options.CHECK_CLIENT_ID: return checkClientId;
                default: return false;
            }
        }
        /// <summary>
        /// Same index mapping as GetOption; an unknown index is silently ignored, so no flag
        /// changes.
        /// </summary>
        public void SetOption(int index, bool value)
        {
            switch (index)
            {
                case (int)Options.CHECK_MULTIPLE_MESH_COLLIDERS: checkMultipleMeshColliders = value; break;
                case (int)Options.CHECK_UNKNOWN_MATERIAL: checkUnknownMaterial = value; break;
                case (int)Options.CHECK_ORPHAN_XDE_MESH_COLLIDER: checkOrphanXdeMeshCollider = value; break;
                case (int)Options.CHECK_PERSISTENCE_NAME_UNICITY: checkPersistenceNameUnicity = value; break;
                case (int)Options.CHECK_PARENT_SCALE: checkParentScale = value; break;
                case (int)Options.CHECK_CLIENT_ID: checkClientId = value; break;
                default: return;
            }
        }

        public string ModuleName
        {
            get
            {
                return "core";
            }
        }


        /// <summary>
        /// Stores the caller's lists by reference and keeps them after returning, so later calls to
        /// CheckScene(bool) on this instance go on appending to those same lists.
        /// </summary>
        public void CheckScene(bool dryrun, List<Issue> issues, List<GameObject> modifiedGameObjects)
        {
            this.issues = issues;
            this.modifiedGameObjects = modifiedGameObjects;
            CheckScene(dryrun);
        }

        /// <summary>
        /// Objects are gathered with FindObjectsOfType, which returns only active objects of the
        /// loaded scenes, so disabled components are not checked by the array-based passes. The
        /// singleton checks and CheckOldCollisionSystem are called with their default dryrun of
        /// true and therefore only report, whatever dryrun is passed here.
        /// </summary>
        public void CheckScene(bool dryrun)
        {
            // Singletons
            CheckUnicityOfXdeScene();
            // Each singleton check keeps the first instance found per Unity scene and reports any
            // later one in that same scene together with the first.
            CheckUnicityOfXdeCollisionRuleSet();
            CheckUnicityOfXdeContactRuleSet();
            CheckOldCollisionSystem();

            // Engine consistency
            CheckEngineConsistency(dryrun);

            // RigidBodies
            XdeRigidBody[] rbList = GameObject.FindObjectsOfType<XdeRigidBody>();
            // The rigid body array is found once and shared by every rigid body pass below and by
            // CheckRigidBodyDynamicParameters.
            CheckUnicityOfXdeMeshCollider(rbList, dryrun);
            CheckUnicityOfPersistenceName(rbList);
            CheckUnknownMaterial(rbList, dryrun);
            CheckNoLoop(rbList, false);
            CheckOneRigidBodyPerMonoBehaviour(rbList, false);
            CheckPDControllers();
            CheckHelicalJoints(dryrun);
            CheckCartesianPDCouplings();
            // Unlike the other options, checkParentScale is tested here rather than inside its
            // method, so calling CheckRigidBodyParentScale directly ignores the flag.
            if (checkParentScale)
                CheckRigidBodyParentScale(rbList);

            // Joints
            XdeJoint[] jointList = GameObject.FindObjectsOfType<XdeJoint>();
            // The joint array is shared with CheckMappedJoints and with the leaf computation in
            // CheckRigidBodyDynamicParameters.
            CheckJoints(jointList);
            CheckMappedJoints(jointList);
            CheckJointCycle();

            // Needs both arrays: a body counts as a leaf when no joint names it as parentBody, and
            // leaves get errors where inner bodies only get warnings.
            CheckRigidBodyDynamicParameters(rbList, jointList);

            // MeshCollider
            if (checkOrphanXdeMeshCollider)
            {
                // The collider search only happens when the option is on, avoiding a full scene
                // scan otherwise.
                XdeMeshCollider[] mcList = GameObject.FindObjectsOfType<XdeMeshCollider>();
                CheckOrphanXdeMeshCollider(mcList);
            }

            CheckCircularBeam(dryrun);
            CheckMethodCaller();
            if (checkClientId)
                CheckClientId(dryrun);

            CheckContactDisplay(dryrun);

            // Each of these three component types is either reported as deprecated (dryrun) or
            // destroyed, with only the XdeCheckScene message carrying a hint about its
            // replacement.
            CheckRemovableElements(GameObject.FindObjectsOfType<XdeCutJoint>(), dryrun);

            CheckRemovableElements(GameObject.FindObjectsOfType<XdeNetwork.NetworkDisplay>(), dryrun);

            CheckRemovableElements(GameObject.FindObjectsOfType<XdeCheckScene>(), dryrun,
                                   "Use RalmeTor.Core.CheckScene instead, or use the window CheckScene in Editor");
        }

        /// <summary>
        /// Groups XdeScene instances by the Unity scene owning their GameObject, so one instance
        /// per additively loaded scene is accepted. Each later duplicate adds two errors, one on
        /// the first instance and one on itself: three XdeScene in one scene give four issues, the
        /// first object appearing twice.
        /// </summary>
        private void CheckUnicityOfXdeScene(bool dryrun = true)
        {
            XdeScene[] sceneList = GameObject.FindObjectsOfType<XdeScene>();
            if (sceneList.Length > 1)
            {
                Dictionary<Scene, XdeScene> dict = new Dictionary<Scene, XdeScene>();
                for (int i = 0; i < sceneList.Length; i++)
                {
                    Scene s = sceneList[i].gameObject.scene;
                    if (dict.ContainsKey(s))
                    {
                        issues.Add(new Issue("'" + dict[s].gameObject.name +
                            "' There can be only one XdeScene in the scene! (scene A)", dict[s].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + sceneList[i].gameObject.name +
                            "' There can be only one XdeScene in the scene! (scene B)", sceneList[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        dict[s] = sceneList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Same per-scene grouping and double reporting as CheckUnicityOfXdeScene, applied to
        /// XdeContactLaws.
        /// </summary>
        private void CheckUnicityOfXdeContactLaws(bool dryrun = true)
        {
            XdeContactLaws[] sceneList = GameObject.FindObjectsOfType<XdeContactLaws>();
            if (sceneList.Length > 1)
            {
                Dictionary<Scene, XdeContactLaws> dict = new Dictionary<Scene, XdeContactLaws>();
                for (int i = 0; i < sceneList.Length; i++)
                {
                    Scene s = sceneList[i].gameObject.scene;
                    if (dict.ContainsKey(s))
                    {
                        issues.Add(new Issue("'" + dict[s].gameObject.name +
                            "' There can be only one XdeContactLaws in the scene! (contact law A)", dict[s].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + sceneList[i].gameObject.name +
                            "' There can be only one XdeContactLaws in the scene! (contact law B)", sceneList[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        dict[s] = sceneList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Same per-scene grouping and double reporting as CheckUnicityOfXdeScene, applied to
        /// XdeContactRuleSet.
        /// </summary>
        private void CheckUnicityOfXdeContactRuleSet(bool dryrun = true)
        {
            XdeContactRuleSet[] sceneList =
                GameObject.FindObjectsOfType<XdeContactRuleSet>();
            if (sceneList.Length > 1)
            {
                Dictionary<Scene, XdeContactRuleSet> dict =
                    new Dictionary<Scene, XdeContactRuleSet>();
                for (int i = 0; i < sceneList.Length; i++)
                {
                    Scene s = sceneList[i].gameObject.scene;
                    if (dict.ContainsKey(s))
                    {
                        issues.Add(new Issue("'" + dict[s].gameObject.name +
                            "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet A)",
                             dict[s].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + sceneList[i].gameObject.name +
                            "' There can be only one XdeContactRuleSet in the scene! (XdeContactRuleSet B)",
                        sceneList[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        dict[s] = sceneList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Same per-scene grouping and double reporting as CheckUnicityOfXdeScene, applied to
        /// XdeCollisionRuleSet.
        /// </summary>
        private void CheckUnicityOfXdeCollisionRuleSet(bool dryrun = true)
        {
            XdeCollisionRuleSet[] sceneList =
                GameObject.FindObjectsOfType<XdeCollisionRuleSet>();
            if (sceneList.Length > 1)
            {
                Dictionary<Scene, XdeCollisionRuleSet> dict =
                    new Dictionary<Scene, XdeCollisionRuleSet>();
                for (int i = 0; i < sceneList.Length; i++)
                {
                    Scene s = sceneList[i].gameObject.scene;
                    if (dict.ContainsKey(s))
                    {
                        issues.Add(new Issue("'" + dict[s].gameObject.name +
                            "' There can be only one XdeContactRuleSet in the scene! (XdeCollisionRuleSet A)",
                             dict[s].gameObject, Issue.LEVEL.ERROR));
                        issues.Add(new Issue("'" + sceneList[i].gameObject.name +
                            "' There can be only one XdeCollisionRuleSet in the scene! (XdeCollisionRuleSet B)",
                        sceneList[i].gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        dict[s] = sceneList[i];
                    }
                }
            }
        }

        /// <summary>
        /// Adds one DEPRECATION issue per instance of each of the six listed component types;
        /// nothing is converted or removed here, the messages point to the inspector or to removal.
        /// </summary>
        private void CheckOldCollisionSystem(bool dryrun = true)
        {
            XdeLayers[] layersList = GameObject.FindObjectsOfType<XdeLayers>();
            XdeContactLaws[] contactLawsList = GameObject.FindObjectsOfType<XdeContactLaws>();
            XdeArrowDisplay[] arrowList = GameObject.FindObjectsOfType<XdeArrowDisplay>();
            XdeContactMonitor[] contactMonitorList = GameObject.FindObjectsOfType<XdeContactMonitor>();
            XdeInterferenceMonitor[] interferenceMonitorList = GameObject.FindObjectsOfType<XdeInterferenceMonitor>();
            XdeInterferenceDisplay[] interferenceDisplayList = GameObject.FindObjectsOfType<XdeInterferenceDisplay>();

            foreach (XdeLayers a in layersList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeLayers is now deprecated. "
                                     + "It can be converted via its inspector",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
            foreach (XdeContactLaws a in contactLawsList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeContactLaws is now deprecated. "
                                     + "It can be converted via its inspector",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
            foreach (XdeArrowDisplay a in arrowList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeArrowDisplay is now deprecated. "
                                     + "Remove it or convert XdeLayers/XdeContactLaw",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
            foreach (XdeContactMonitor a in contactMonitorList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeContactMonitor is now deprecated. "
                                     + "Remove it or convert XdeLayers/XdeContactLaw",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
            foreach (XdeInterferenceMonitor a in interferenceMonitorList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeInterferenceMonitor is now deprecated. "
                                     + "Remove it or convert XdeLayers/XdeContactLaw",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
            foreach (XdeInterferenceDisplay a in interferenceDisplayList)
            {
                issues.Add(new Issue("'" + a.gameObject.name + "' XdeInterferenceDisplay is now deprecated. "
                                     + "Remove it or convert XdeLayers/XdeContactLaw",
                                     a.gameObject, Issue.LEVEL.DEPRECATION));
            }
        }

        /// <summary>
        /// Uses the first XdeScene found as the scene configuration; without one, no engine check
        /// runs at all, including the beam check at its end.
        /// </summary>
        private void CheckEngineConsistency(bool dryrun = true)
        {
            XdeScene scene = GameObject.FindObjectOfType<XdeScene>();
            if (scene == null)
                return;
            // Takes the highest declared collision_solver value, so any stored engine above it
            // (for instance an integer cast into the enum) is reported as unknown.
            core.collision_solver lastEnum = Enum.GetValues(typeof(core.collision_solver))
                                                .Cast<core.collision_solver>()
                                                .Max();
            if (scene.engine > lastEnum)
            {
                issues.Add(new Issue("'" + scene.name + "' Unknown engine value", scene.gameObject, Issue.LEVEL.WARNING));
            }

            // Interference mode and circular beams are tied to the LMD engine, so both are checked
            // only when another engine is selected.
            if (scene.engine != core.collision_solver.LMD)
            {
                XdeCollisionRuleSet rs = GameObject.FindObjectOfType<XdeCollisionRuleSet>();
                if (rs != null)
                {
                    // The break leaves only the inner loop, so the warning is added at most once
                    // per rule but once for every rule holding an INTERFERENCE entry: three such
                    // rules give three warnings, plus at most one more from overrideRules.
                    foreach (var rule in rs.rules)
                    {
                        foreach (var info in rule.infos)
                        {
                            if (info.mode == core.collision_mode.INTERFERENCE)
                            {
                                issues.Add(new Issue(string.Format("'{0}' Interferences are not supported for {1} engine.",
                                                                   scene.name, scene.engine),
                                                    rs.gameObject, Issue.LEVEL.WARNING));
                                break;
                            }
                        }
                    }
                    foreach (var info in rs.overrideRules)
                    {
                        if (info.mode == core.collision_mode.INTERFERENCE)
                        {
                            issues.Add(new Issue(string.Format("'{0}' Interferences are not supported for {1} engine.",
                                                               scene.name, scene.engine),
                                                rs.gameObject, Issue.LEVEL.WARNING));
                            break;
                        }
                    }
                }

                // In dryrun each beam gets an error and the method returns; otherwise the scene
                // engine itself is switched to LMD and the scene object recorded as modified.
                XdeCircularBeam[] beamList = GameObject.FindObjectsOfType<XdeCircularBeam>();
                if (beamList != null && beamList.Length > 0)
                {
                    string message = "XdeCircularBeam can only be used with LMD engine!";
                    if (dryrun)
                    {
                        foreach (var beam in beamList)
                        {
                            issues.Add(new Issue("'" + beam.name + "' " + message,
                                                 beam.gameObject, Issue.LEVEL.ERROR, "Change engine to LMD"));
                        }
                        return;
                    }
                    Debug.LogWarning(message + " >> Changing engine to LMD");
                    modifiedGameObjects.Add(scene.gameObject);
                    scene.engine = core.collision_solver.LMD;
                }
            }
        }

        /// <summary>
        /// Detects rigid bodies of one Unity scene sharing the same PersistenceFilename. pMap holds
        /// names of bodies using mesh collider persistence and otherMap names of the others; only
        /// the first body with a given name is stored, and each later body with that name is
        /// reported while the first one never is.
        /// </summary>
        private void CheckUnicityOfPersistenceName(XdeRigidBody[] rbList, bool dryrun = true)
        {
            if (!checkPersistenceNameUnicity)
                return;

            Dictionary<Scene, HashSet<string>> pMap = new Dictionary<Scene, HashSet<string>>();
            Dictionary<Scene, HashSet<string>> otherMap = new Dictionary<Scene, HashSet<string>>();

            foreach (XdeRigidBody rb in rbList)
            {
                Scene scene = rb.gameObject.scene;
                string filename = rb.PersistenceFilename;

                // A name already present in either map counts as a clash, whichever map it came
                // from.
                bool inPMap = pMap.ContainsKey(scene) && pMap[scene].Contains(filename);
                bool inOtherMap = otherMap.ContainsKey(scene) && otherMap[scene].Contains(filename);

                if (inPMap || inOtherMap)
                {
                    string message = "Two XdeRigidBodies have the same absolute name, which is forbidden if you want to use persistence\n"
                                   + "Name: " + XdeRigidBody.GetGameObjectPath(rb.gameObject);
                    // The clash is an error only when both the current body and the earlier stored
                    // one use mesh collider persistence. Example: A and B both persistent, same
                    // name, gives an error on B; A not persistent and B persistent gives only a
                    // warning on B.
                    if (rb.useMeshColliderPersistence && inPMap)
                    {
                        issues.Add(new Issue("'" + rb.name + "' " + message, rb.gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        issues.Add(new Issue("'" + rb.name + "' " + message, rb.gameObject, Issue.LEVEL.WARNING));
                    }
                }
                else
                {
                    // A name enters exactly one map, the one matching the persistence setting of
                    // the first body that carried it.
                    if (rb.useMeshColliderPersistence)
                    {
                        if (!pMap.ContainsKey(scene))
                            pMap[scene] = new HashSet<string>();
                        pMap[scene].Add(filename);
                    }
                    else
                    {
                        if (!otherMap.ContainsKey(scene))
                            otherMap[scene] = new HashSet<string>();
                        otherMap[scene].Add(filename);
                    }
                }
            }

        }

        /// <summary>
        /// For each rigid body, inspects the XdeMeshCollider components on it and on all its
        /// descendants: warns when there are none and inertia would have to be guessed, fills in a
        /// missing mesh from a MeshFilter, and optionally flags colliders sharing a mesh and a
        /// transform.
        /// </summary>
        private void CheckUnicityOfXdeMeshCollider(XdeRigidBody[] rbList, bool dryrun)
        {
            // Check multiple MeshColliders in XdeRigidBody
            foreach (XdeRigidBody rb in rbList)
            {
                XdeMeshCollider[] mcList = rb.GetComponentsInChildren<XdeMeshCollider>();

                // Bodies with custom moments of inertia or marked generated need no collider for
                // inertia, so only the remaining ones are warned about.
                if (mcList.Length == 0 && !rb.customMomentsOfInertia && !rb.generated)
                {
                    string message = "'" + rb.name + "' XdeRigidBody has no mesh collider, but the moments of inertia were not specified. Using dummy moments of inertia";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                }

                for (int i = 0; i < mcList.Length; i++)
                {
                    // dryrun is not consulted in this branch; a missing mesh is taken from a
                    // MeshFilter on the same object and the change is reported as a warning.
                    if (mcList[i].mesh == null)
                    {
                        // A collider found under this body but owned by a nested rigid body is
                        // left to that body; the continue also skips the duplicate test below for
                        // this collider.
                        if (mcList[i].Body != rb)
                            continue;
                        MeshFilter mf = mcList[i].GetComponent<MeshFilter>();

                        if (mf != null && mf.sharedMesh != null)
                        {
                            // Using XdeRigidBody 0.15 (XdeBehaviourOld3)
                            string message = "'" + mcList[i].name + "' Reassigning mesh for XdeMeshCollider";
                            mcList[i].mesh = mf.sharedMesh;
                            issues.Add(new Issue(message, mcList[i].gameObject, Issue.LEVEL.WARNING));
                        }
                        else if (!mcList[i].generated)
                        {
                            string message = "'" + mcList[i].name + "' XdeMeshCollider can't be associated to a mesh!";
                            issues.Add(new Issue(message, mcList[i].gameObject, Issue.LEVEL.WARNING));
                        }
                    }

                    // Pairwise test over i < j, so n colliders take n(n-1)/2 comparisons and three
                    // identical colliders on one transform produce three warnings.
                    if (checkMultipleMeshColliders)
                    {
                        for (int j = i + 1; j < mcList.Length; j++)
                        {
                            if (mcList[i].mesh == mcList[j].mesh
                                && mcList[i].transform == mcList[j].transform)
                            {
                                issues.Add(new Issue("'" + rb.name + "' Two XdeMeshCollider consider the same mesh " +
                                                     "for one rigid body (" + mcList[i].name + ", " + mcList[j].name + ")",
                                                     rb.gameObject, Issue.LEVEL.WARNING));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports, at INFO level, bodies with an empty material name that still take part in
        /// collisions through at least one layer reference; generated bodies are skipped.
        /// </summary>
        private void CheckUnknownMaterial(XdeRigidBody[] rbList, bool dryrun)
        {
            if (checkUnknownMaterial)
            {
                // Check Unknown material
                foreach (XdeRigidBody rb in rbList)
                {
                    if (string.IsNullOrEmpty(rb.material) && rb.layers != null && rb.layers.refs.Count > 0 && !rb.generated)
                    {
                        string message = "'" + rb.name + "' Rigid Body has no material";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.INFO));
                    }
                }
            }
        }

        /// <summary>
        /// Follows, from each body, the chain of parentBody links through the XdeJoint on each
        /// body, for at most rbList.Length steps. Reaching that many steps is treated as a cycle,
        /// since the walk has then taken as many steps as there are bodies.
        /// </summary>
        private void CheckNoLoop(XdeRigidBody[] rbList, bool dryrun)
        {
            // Check loop
            List<XdeRigidBody> waitingList = new List<XdeRigidBody>();
            foreach (XdeRigidBody rb in rbList) waitingList.Add(rb);
            while (waitingList.Count > 0)
            {
                // Bodies met along a walk are removed from waitingList, so they are not used again
                // as starting points and each chain is mostly walked once.
                int count = 0;
                XdeRigidBody finder = waitingList[0];
                XdeRigidBody cursor = finder;
                waitingList.Remove(finder);
                XdeJoint j = cursor.GetComponent<XdeJoint>();
                while (j?.parentBody != null && count < rbList.Length)
                {
                    cursor = j.parentBody;
                    j = cursor.GetComponent<XdeJoint>();
                    waitingList.Remove(cursor);
                    count++;
                }
                // Example: bodies A and B whose joints name each other as parent. From A the walk
                // goes to B (count 1) then back to A (count 2 = rbList.Length), so a loop is
                // reported.
                if (count == rbList.Length)
                {
                    // There must be circuits
                    HashSet<XdeRigidBody> visited = new HashSet<XdeRigidBody>();
                    // The second walk records visited bodies and stops at the first one met again,
                    // which lies on the cycle; in the A/B example it stops on A, and the error is
                    // attached to that body.
                    cursor = finder;
                    j = cursor.GetComponent<XdeJoint>();
                    while (j.parentBody != null && !visited.Contains(cursor))
                    {
                        visited.Add(cursor);
                        cursor = j.parentBody;
                        j = cursor.GetComponent<XdeJoint>();
                    }

                    string m = "There is a closed loop in the scene, starting from " + cursor.name;
                    issues.Add(new Issue(m, cursor.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Every rigid body on a GameObject holding k bodies triggers the check, so such an object
        /// gets k errors.
        /// </summary>
        private void CheckOneRigidBodyPerMonoBehaviour(XdeRigidBody[] rbList, bool dryrun)
        {
            // Check only one RB per monoBehaviour
            foreach (XdeRigidBody rb in rbList)
            {
                if (rb.GetComponents<XdeRigidBody>().Length != 1)
                {
                    string message = "'" + rb.name + "' Only one Rigid Body per GameObject is authorized";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Reports, at INFO level, rigid bodies whose parent transform has a non-uniform world
        /// scale; bodies at the hierarchy root are skipped.
        /// </summary>
        private void CheckRigidBodyParentScale(XdeRigidBody[] rbList, bool dryrun = true)
        {
            // Check inhomogeneous parent scale
            foreach (XdeRigidBody rb in rbList)
            {
                if (rb.transform.parent != null)
                {
                    Vector3 sc = rb.transform.parent.lossyScale;
                    // Compares the three scale components pairwise with a 1e-6 tolerance: (1, 1,
                    // 2) is reported, (2, 2, 2.0000001) is not.
                    if (Math.Abs(sc.x - sc.y) > 1e-06 || Math.Abs(sc.x - sc.z) > 1e-06 || Math.Abs(sc.y - sc.z) > 1e-06)
                    {
                        issues.Add(new Issue("'" + rb.gameObject.name + "' Lossy scale of RigidBody's parent is not homogeneous " + sc.ToString("F4"),
                                             rb.gameObject, Issue.LEVEL.INFO));
                    }
                }
            }
        }

        /// <summary>
        /// A zero mass, zero custom moments or a zero diagonal term in the full inertia matrix is
        /// an error on a leaf body and a warning on a body that parents other joints; a negative
        /// mass is always an error.
        /// </summary>
        private void CheckRigidBodyDynamicParameters(XdeRigidBody[] rbList, XdeJoint[] jointList, bool dryrun = true)
        {
            // Leaves start as all bodies and lose every body named as parentBody by some joint.
            // Example: a joint on B with parent A removes A, leaving B as a leaf.
            List<XdeRigidBody> leafs = new List<XdeRigidBody>(rbList);
            foreach (XdeJoint joint in jointList)
            {
                if (joint != null && joint.parentBody != null && leafs.Contains(joint.parentBody))
                {
                    leafs.Remove(joint.parentBody);
                }
            }

            foreach (XdeRigidBody rb in rbList)
            {
                // Exact comparison with 0, so a tiny positive mass passes; generated bodies are
                // exempt from the zero test but not from the negative one.
                if (rb.mass == 0 && !rb.generated)
                {
                    if (leafs.Contains(rb))
                    {
                        string message = "'" + rb.gameObject.name + "'. A rigibody with no child cannot have a null mass.";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        string message = "'" + rb.gameObject.name + "' Rigibody with null mass. This can be a problem";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                    }
                }
                else if (rb.mass < 0)
                {
                    string message = "'" + rb.gameObject.name + "' Rigibody with negative mass";
                    issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                }
                // Diagonal moments are only checked when they are custom and no full matrix is
                // used, and only flagged when all three are exactly zero.
                if (rb.customMomentsOfInertia && !rb.defineFullInertiaMatrix
                    && rb.momentsOfInertia.x == 0 && rb.momentsOfInertia.y == 0 && rb.momentsOfInertia.z == 0)
                {
                    if (leafs.Contains(rb))
                    {
                        string message = "'" + rb.gameObject.name + "'. A rigibody with no child cannot have"
                                       + " a null moment of inertia";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                    }
                    else
                    {
                        string message = "'" + rb.gameObject.name + "' Rigibody with null moment of inertia."
                                       + " This can be a problem";
                        issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                    }
                }


                // With a full matrix, any single zero on the diagonal is enough to report, unlike
                // the diagonal-only case which needs all three.
                if (rb.customMomentsOfInertia && rb.defineFullInertiaMatrix)
                {
                    var m = rb.inertiaMatrix;
                    // m11, m22 and m33 are the diagonal of the symmetric inertia matrix.
                    if (m.m11 == 0 || m.m22 == 0 || m.m33 == 0)
                    {
                        if (leafs.Contains(rb))
                        {
                            string message = "'" + rb.gameObject.name + "'. A rigibody with no child cannot have"
                                           + " a null inertia matrix.";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.ERROR));
                        }
                        else
                        {
                            string message = "'" + rb.gameObject.name + "' Rigibody with null inertia matrix."
                                           + " This can be a problem";
                            issues.Add(new Issue(message, rb.gameObject, Issue.LEVEL.WARNING));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates each joint's bodies and its GameObject: an active child body must exist, the
        /// parent must differ from the child, and only one XdeJoint may sit on a GameObject.
        /// </summary>
        private void CheckJoints(XdeJoint[] jointList, bool dryrun = false)
        {
            // Check child body
            foreach (XdeJoint j in jointList)
            {
                // A joint without an active explicit child is accepted when its own GameObject
                // carries an XdeRigidBody, which then serves as the child.
                if (!XdeBehaviour.EnabledInHierarchy(j.childBody)
                    && j.gameObject.GetComponent<XdeRigidBody>() == null)
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' Joint has no active child rigid body. "
                                        + "To display it in the editor, enable the display in Projects Settings / Xsm", j.gameObject, Issue.LEVEL.ERROR));
                }

                // Covers both ways of naming the child: an explicit childBody equal to parentBody,
                // or no childBody with parentBody being the XdeRigidBody on the joint's own
                // object.
                if (j.parentBody != null
                     && ((j.childBody != null && j.parentBody == j.childBody)
                          || (j.childBody == null && j.parentBody == j.gameObject.GetComponent<XdeRigidBody>())))
                {
                    string message = "'" + j.name + "' Joint's parent body cannot be child body";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.ERROR));
                }
                // Each joint on a shared GameObject reports, so k joints there give k errors.
                if (j.GetComponents<XdeJoint>().Length > 1)
                {
                    string message = "'" + j.name + "' gameObject has more than one XdeJoint. "
                                             + "This is no longer accepted, please associate one GameObject per XdeJoint";
                    issues.Add(new Issue(message, j.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }


        /// <summary>
        /// Delegates the graph analysis to XdeGraphAnalysis; each call returns false together with
        /// the joints at fault, illegal cycles as errors and suspicious geometry as warnings.
        /// </summary>
        private void CheckJointCycle(bool dryrun = false)
        {
            List<XdeJoint> badJoints;
            // badJoints is reused as the out target of the second analysis, so its first contents
            // are only read before that call.
            if (!XdeGraphAnalysis.CheckSceneIllegalCycles(out badJoints))
            {
                // Check only one rb on each side
                foreach (var badJoint in badJoints)
                {
                    issues.Add(new Issue("'" + badJoint.gameObject.name + "' creates illegal kinematic graph",
                                                        badJoint.gameObject, Issue.LEVEL.ERROR));
                }
            }

            if (!XdeGraphAnalysis.CheckSceneProblematicGeometry(out badJoints))
            {
                foreach (var badJoint in badJoints)
                {
                    issues.Add(new Issue("'" + badJoint.gameObject.name + "' may have a geometry issue",
                                                        badJoint.gameObject, Issue.LEVEL.WARNING));
                }
            }
        }

        /// <summary>
        /// Reports mapped joints that are active while their controlling joint is missing or
        /// inactive.
        /// </summary>
        private void CheckMappedJoints(XdeJoint[] jointList, bool dryrun = false)
        {
            // Check controling joint
            foreach (XdeJoint j in jointList)
            {
                // The as cast yields null for joints that are not XdeMappedJoint.
                XdeMappedJoint mj = j as XdeMappedJoint;
                if (XdeBehaviour.EnabledInHierarchy(mj) && !XdeBehaviour.EnabledInHierarchy(mj.controllingJoint))
                {
                    issues.Add(new Issue("'" + j.gameObject.name + "' Mapped joint has no active controlling joint",
                                        mj.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Reports every mesh collider with no XdeRigidBody on itself or any ancestor;
        /// GetComponentInParent also looks at the collider's own GameObject, so a collider beside
        /// its body is not an orphan.
        /// </summary>
        private void CheckOrphanXdeMeshCollider(XdeMeshCollider[] mcList, bool dryrun = false)
        {
            // check orphan
            foreach (XdeMeshCollider mc in mcList)
            {
                if (mc.GetComponentInParent<XdeRigidBody>() == null)
                {
                    issues.Add(new Issue("'" + mc.gameObject.name + "' MeshCollider has no parent", mc.gameObject, Issue.LEVEL.ERROR));
                }
            }
        }

        /// <summary>
        /// Validates every active circular beam: reference configuration, material composition,
        /// reference data and attach points. It then adds scene-wide notes about contact monitoring
        /// and deprecated beam and spline renderers.
        /// </summary>
        private void CheckCircularBeam(bool dryrun = true)
        {
            XdeCircularBeam[] beamList = GameObject.FindObjectsOfType<XdeCircularBeam>();
            foreach (XdeCircularBeam cb in beamList)
            {
                // Inactive beams skip all per-beam checks but still count in beamList.Length for
                // the contact monitoring note below.
                if (!XdeBehaviour.EnabledInHierarchy(cb))
                {
                    continue;
                }
                // A configurationType equal to the number of declared beam_configuration names is
                // handled as the position-reference form named in the messages; it is converted
                // when dryrun is false and reported as deprecated otherwise.
                if ((int)cb.configurationType == Enum.GetNames(typeof(core.beam_configuration)).Length)
                {
                    if (!dryrun)
                    {
                        Debug.LogWarning(string.Format(string.Format("'{0}' converting beam {1} from position to displacement references",
                                                                     cb.gameObject.name, (int)(core.beam_configuration.straight)),
                                                        cb.name));
                        modifiedGameObjects.Add(cb.gameObject);
                        cb.ConvertPositionsConfig();
                    }
                    else
                    {
                        issues.Add(new Issue("'" + cb.gameObject.name + "' Using positions for reference is now deprecated",
                                            cb.gameObject, Issue.LEVEL.DEPRECATION, "Convert position references into displacement references"));
                    }
                }

                // Without a material no composition check is possible; with material_layers
                // stiffness the composition array must hold at least one layer.
                if (cb.beamMaterial == null)
                {
                    issues.Add(new Issue("'" + cb.gameObject.name + "' CircularBeam has no material",
                                         cb.gameObject, Issue.LEVEL.ERROR));
                }
                else if (cb.beamMaterial.stiffnessComputationMode == core.beam_stiffness_computation_mode.material_layers)
                {
                    if (cb.beamMaterial.composition == null || cb.beamMaterial.composition.Length == 0)
                    {
                        issues.Add(new Issue("'" + cb.gameObject.name + "' CircularBeam's material must have at least one layer in its composition",
                                                cb.gameObject, Issue.LEVEL.ERROR));
                    }
                }

                // Straight beams need both reference positions; displacement beams must have no
                // two consecutive equal entries.
                if (cb.configurationType == core.beam_configuration.straight)
                {
                    if (cb.referenceStartPosition == null)
                    {
                        string message = "'" + cb.gameObject.name + "' Null reference start position for beam.";
                        issues.Add(new Issue(message, cb.gameObject, Issue.LEVEL.ERROR));
                    }
                    if (cb.referenceEndPosition == null)
                    {
                        string message = "'" + cb.gameObject.name + "' Null reference end position for beam.";
                        issues.Add(new Issue(message, cb.gameObject, Issue.LEVEL.ERROR));
                    }
                }
                else if (cb.configurationType == core.beam_configuration.displacements)
                {
                    // Compares neighbours only: a configuration of length 4 checks the pairs
                    // (0,1), (1,2) and (2,3), and equal but non-adjacent entries are not reported.
                    for (int i = 0; i < cb.referenceConfiguration.Length - 1; i++)
                    {
                        if (cb.referenceConfiguration[i] == cb.referenceConfiguration[i + 1])
                        {
                            string message = string.Format("'{0}' Beam: reference configuration's displacement {1} and {2} are equal. This is not allowed.",
                                                           cb.gameObject.name, i, i + 1);
                            issues.Add(new Issue(message, cb.gameObject, Issue.LEVEL.ERROR));
                        }
                    }
                }

                // Null attach point entries are skipped; node-index attach points must address an
                // existing node, and every attach point needs an active body.
                foreach (var ap in cb.attachPoints)
                {
                    if (ap == null)
                        continue;
                    if (ap.mode == core.beam_attach_mode.node_index)
                    {
                        // Valid indices run from 0 to NbNodes - 1; with NbNodes = 10, index 10 is
                        // reported.
                        if (ap.nodeId < 0 || ap.nodeId >= cb.NbNodes)
                        {
                            string message = string.Format("'{0}' Invalid node index for beam attach point. Should be in [0, {1}]",
                                                           ap.gameObject.name, cb.NbNodes);
                            issues.Add(new Issue(message, ap.gameObject, Issue.LEVEL.ERROR));
                        }
                    }
                    if (!XdeBehaviour.EnabledInHierarchy(ap.body))
                    {
                        string message = (ap.body == null ? "Null body" : "Deactivated body")
                                       + " for beam attach point " + ap.gameObject.name + ".";
                        issues.Add(new Issue(message, ap.gameObject, Issue.LEVEL.WARNING));
                    }
                }
            }
            // Added once for the whole scene, and only when an XdeScene exists with
            // contactMonitoring on.
            if (beamList.Length > 0)
            {
                var scene = GameObject.FindObjectOfType<XdeScene>();
                if (scene != null && scene.contactMonitoring)
                {
                    issues.Add(new Issue("When the flag XdeScene.contactMonitoring is activated,"
                                         + " beams self-collisions are ignored.", scene.gameObject, Issue.LEVEL.INFO));
                }
            }

            // Every XdeBeamRenderer and XdeSplineRenderer is reported as deprecated with no
            // automatic conversion, whatever dryrun is.
            XdeBeamRenderer[] xdeBeamRenderers = GameObject.FindObjectsOfType<XdeBeamRenderer>();
            foreach (var xdeBeamRenderer in xdeBeamRenderers)
            {
                issues.Add(new Issue("'" + xdeBeamRenderer.gameObject.name + "' XdeBeamRenderer is now deprecated. " +
                                     "It can be converted via its inspector",
                                     xdeBeamRenderer.gameObject, Issue.LEVEL.DEPRECATION));
            }
            XdeSplineRenderer[] xdeSplineRenderers = GameObject.FindObjectsOfType<XdeSplineRenderer>();
            foreach (var xdeSplineRenderer in xdeSplineRenderers)
            {
                issues.Add(new Issue("'" + xdeSplineRenderer.gameObject.name + "' XdeSplineRenderer is now deprecated. " +
                                     "It can be converted via its inspector",
                                     xdeSplineRenderer.gameObject, Issue.LEVEL.DEPRECATION));
            }

        }

        /// <summary>
        /// A non-zero h marks the old pitch setting. In dryrun it is reported; otherwise
        /// CorrectDeprecation is tried, and only a successful correction records the object as
        /// modified, a failure being logged for manual handling.
        /// </summary>
        private void CheckHelicalJoints(bool dryrun = true)
        {
            foreach (var joint in GameObject.FindObjectsOfType<XdeHelicalJoint>())
            {
                if (joint.h != 0)
                {
                    if (dryrun)
                    {
                        issues.Add(new Issue("'" + joint.gameObject.name + "' XdeHelicalJoint uses obsolete 'h' property",
                                             joint.gameObject, Issue.LEVEL.DEPRECATION,
                                             "Initialize the value of lead using the current h value, then reset the deprecated value h"));
                    }
                    else if (joint.CorrectDeprecation())
                    {
                        modifiedGameObjects.Add(joint.gameObject);
                        Debug.Log("'" + joint.gameObject.name + "' XdeHelicalJoint uses obsolete 'h' property " + joint.gameObject.name + " : deprecation corrected.",
                                  joint.gameObject);
                    }
                    else
                    {
                        Debug.LogWarning("'" + joint.gameObject.name + "' Cannot automatically solve deprecation of XdeHelicalJoint. Please do it manually",
                                         joint.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Ensures each unit joint has at most one controller across both PD and PID controllers.
        /// controlledJoints is shared by the two loops, so a joint driven by one PD and one PID
        /// controller is reported when the PID controller is reached.
        /// </summary>
        private void CheckPDControllers()
        {
            List<XdeUnitJoint> controlledJoints = new List<XdeUnitJoint>();
            XdeUnitJointPDController[] pdControllers = GameObject.FindObjectsOfType<XdeUnitJointPDController>();
            XdeUnitJointPIDController[] pidControllers = GameObject.FindObjectsOfType<XdeUnitJointPIDController>();
            for (int i = 0; i < pdControllers.Length; i++)
            {
                XdeUnitJointPDController pdc = pdControllers[i];
                XdeUnitJoint targetJoint = pdc.targetJoint;
                // A PD controller whose target is missing or inactive is reported and its target
                // is not registered.
                if (!XdeBehaviour.EnabledInHierarchy(targetJoint))
                {
                    issues.Add(new Issue("'" + pdc.gameObject.name + "' XdeUnitJointPDController without target",
                                        pdc.gameObject, Issue.LEVEL.ERROR));
                }
                else if (controlledJoints.Contains(targetJoint))
                {
                    // Example: two PD controllers on joint J; the first registers J, the second
                    // adds an error attached to J's GameObject.
                    issues.Add(new Issue("'" + targetJoint.gameObject.name + "' Unit joint has multiple controllers",
                                        targetJoint.gameObject, Issue.LEVEL.ERROR));
                }
                else
                {
                    controlledJoints.Add(targetJoint);
                }
            }
            for (int i = 0; i < pidControllers.Length; i++)
            {
                XdeUnitJointPIDController pidc = pidControllers[i];
                XdeUnitJoint targetJoint = pidc.targetJoint;
                // The PID loop tests only for a null target, and its duplicate error is attached
                // to the controller's GameObject rather than the joint's.
                if (targetJoint == null)
                {
                    issues.Add(new Issue("'" + pidc.gameObject.name + "' XdeUnitJointPIDController without target",
                                        pidc.gameObject, Issue.LEVEL.ERROR));
                }
                else if (controlledJoints.Contains(targetJoint))
                {
                    issues.Add(new Issue("'" + targetJoint.gameObject.name + "' Unit joint has multiple controllers",
                                         pidc.gameObject, Issue.LEVEL.ERROR));
                }
                else
                {
                    controlledJoints.Add(targetJoint);
                }
            }
        }

        /// <summary>
        /// Produces only a console warning, not an Issue, for each coupling whose target rigid body
        /// sits on a different transform than the coupling itself.
        /// </summary>
        private void CheckCartesianPDCouplings()
        {
            var pdCouplings = GameObject.FindObjectsOfType<XdeCartesianPDcoupling>();
            foreach (var pdCoupling in pdCouplings)
            {
                if (pdCoupling.targetRigidBody != null &&
                    pdCoupling.targetRigidBody.transform != pdCoupling.transform)
                {
                    Debug.LogWarning("'" + pdCoupling.gameObject.name + "' XdeCartesianPDCoupling: if behaviour is incorrect after upgrade, check targetRigidBody and H_ic_0_t0.",
                                     pdCoupling);
                }
            }
        }

        /// <summary>
        /// Handles component types that are removed wholesale. In dryrun each instance gets a
        /// DEPRECATION issue naming its concrete type, with additionalMessage appended; otherwise
        /// each component (not its GameObject) is destroyed immediately.
        /// </summary>
        private void CheckRemovableElements<T>(T[] elmts, bool dryrun, string additionalMessage = "") where T : MonoBehaviour
        {
            if (dryrun)
            {
                foreach (var elmt in elmts)
                {
                    issues.Add(new Issue(string.Format("'{0}' {1} is now deprecated. ", elmt.gameObject.name, elmt.GetType()) + additionalMessage,
                                         elmt.gameObject, Issue.LEVEL.DEPRECATION, "Remove the component"));
                }
            }
            else
            {
                for (int i = 0; i < elmts.Length; i++)
                {
                    // The GameObject is recorded before DestroyImmediate because the destroyed
                    // component can no longer be used to reach it.
                    modifiedGameObjects.Add(elmts[i].gameObject);
                    GameObject.DestroyImmediate(elmts[i]);
                }
            }
        }

        /// Checker for XdeCSharpScriptMethods

        /// XdeCSharpScriptMethods can have those types as return value
        private static bool CheckReturnType(MethodInfo minfo)
        {
            // Exact type equality: Task<bool> is accepted while Task<string> or a derived return
            // type is not.
            return minfo.ReturnType == typeof(void)
                    || minfo.ReturnType == typeof(bool)
                    || minfo.ReturnType == typeof(int)
                    || minfo.ReturnType == typeof(System.Threading.Tasks.Task)
                    || minfo.ReturnType == typeof(System.Threading.Tasks.Task<bool>)
                    || minfo.ReturnType == typeof(System.Threading.Tasks.Task<int>);
        }

        /// <summary>
        /// Collects the public methods (instance and static, inherited included) that a
        /// MethodCaller may target on the component's concrete type: those with an accepted return
        /// type and valid arguments, or with another return type but an InteractiveUserAction
        /// attribute and valid arguments. A null component gives an empty list.
        /// </summary>
        private static List<MethodInfo> FindAllowedMethods(UnityEngine.Component co)
        {
            List<MethodInfo> methods = new List<MethodInfo>();
            if (co == null)
                return methods;
            Type t = co.GetType();
            foreach (var m in t.GetMethods())
            {
                if (m.IsPublic)
                {
                    if (CheckReturnType(m))
                    {
                        if (MethodCaller.CheckArguments(m))
                        {
                            methods.Add(m);
                        }
                    }
                    else
                    {
                        // Attributes are read with inheritance; the method is added once per
                        // matching InteractiveUserAction attribute it carries.
                        foreach (var attribute in m.GetCustomAttributes(true))
                        {
                            if ((attribute is InteractiveUserAction) && MethodCaller.CheckArguments(m))
                            {
                                methods.Add(m);
                            }
                        }
                    }
                }
            }
            return methods;
        }

        /// <summary>
        /// Warns, on the GameObject of bh, when the caller names a method and argument type that no
        /// allowed method of the target component matches. Incomplete callers, or targets typed
        /// exactly as UnityEngine.Component, are skipped without any issue.
        /// </summary>
        public static void CheckMethodCaller(MethodCaller mc, MonoBehaviour bh, List<Issue> issues)
        {
            if (mc == null || mc.targetComponent == null || mc.targetMethod == null
                || mc.targetComponent.GetType().ToString() == "UnityEngine.Component")
            {
                return;
            }
            else
            {
                foreach (var m in FindAllowedMethods(mc.targetComponent))
                {
                    // Any allowed overload whose name and parameter type name both match is
                    // enough.
                    if (m.Name == mc.targetMethod && MethodCaller.GetMethodParamName(m) == mc.arg_type)
                    {
                        return;
                    }
                }
                issues.Add(new Issue(string.Format("'{0}' has no method '{1}'", mc.targetComponent.GetType(), mc.targetMethod),
                                    bh.gameObject, Issue.LEVEL.WARNING));
            }
        }

        /// <summary>
        /// Gathers each MethodCaller from the callbacks of the four matcher types, pairing it with
        /// its owning matcher so a failure is reported on the matcher's GameObject; null callback
        /// arrays are skipped and null callers are left to the early return of the static check.
        /// </summary>
        private void CheckMethodCaller()
        {
            List<KeyValuePair<MethodCaller, MonoBehaviour>> mcList =
                new List<KeyValuePair<MethodCaller, MonoBehaviour>>();
            var keyMatchers = GameObject.FindObjectsOfType<XdeKeyMatcher>();
            foreach (var km in keyMatchers)
            {
                if (km.callbacks != null)
                {
                    foreach (var cb in km.callbacks)
                    {
                        mcList.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.caller, km));
                    }
                }
            }
            var spaceMouseMatchers = GameObject.FindObjectsOfType<XdeSpaceMouseMatcher>();
            foreach (var smm in spaceMouseMatchers)
            {
                if (smm.callbacks != null)
                {
                    foreach (var cb in smm.callbacks)
                    {
                        mcList.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.caller, smm));
                    }
                }
            }
            var flystickMatchers = GameObject.FindObjectsOfType<ArtFlystickMatcher>();
            foreach (var fm in flystickMatchers)
            {
                if (fm.m_callbacks != null)
                {
                    foreach (var cb in fm.m_callbacks)
                    {
                        mcList.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.cbMatch, fm));
                    }
                }
            }
            var vrButtonMatchers = GameObject.FindObjectsOfType<OpenVRButtonMatcher>();
            foreach (var vrbm in vrButtonMatchers)
            {
                if (vrbm.m_callbacks != null)
                {
                    foreach (var cb in vrbm.m_callbacks)
                    {
                        mcList.Add(new KeyValuePair<MethodCaller, MonoBehaviour>(cb.cbMatch, vrbm));
                    }
                }
            }
            foreach (var mc in mcList)
            {
                CheckMethodCaller(mc.Key, mc.Value, issues);
            }
        }


        /// <summary>
        /// Scans every active GameObject for public "clientId" fields on any of its components.
        /// Values found outside XdeIdentity are reported as deprecated, differing values are
        /// errors, and clientId fields on non-XdeIdentity components lacking Obsolete are warned
        /// about. When dryrun is false and there is exactly one distinct value, that value is moved
        /// into an XdeIdentity and the other fields are blanked.
        /// </summary>
        private void CheckClientId(bool dryrun)
        {
            foreach (var go in GameObject.FindObjectsOfType<GameObject>())
            {
                if (go == null)
                    continue;
                bool weirdValues = false;
                string clientId = null;
                var fields = new List<UnityEngine.Component>();
                // Null entries, which Unity returns for components whose script cannot be loaded,
                // are skipped.
                foreach (var c in go.GetComponents(typeof(UnityEngine.Component)))
                {
                    if (c == null)
                        continue;
                    var t = c.GetType();
                    // GetMember matches public members only, of any kind; only fields are
                    // processed below, and each component holding such a field is kept for the
                    // migration step.
                    var imember = t.GetMember("clientId");
                    foreach (var m in imember)
                    {
                        if (m.MemberType == MemberTypes.Field)
                        {
                            fields.Add(c);
                            FieldInfo fieldInfo = (FieldInfo)m;
                            string clientId2 = (string)fieldInfo.GetValue(c);
                            if (clientId2 != null && !string.IsNullOrWhiteSpace(clientId2))
                            {
                                // Uses Unity's object-to-bool conversion on the cast result, which
                                // is false when the component is not an XdeIdentity.
                                if (!(c as XdeIdentity))
                                {
                                    issues.Add(new Issue(string.Format("'{0}' Deprecated location for clientId info on {1}", go.name, t),
                                                         go, Issue.LEVEL.DEPRECATION, "Move clientId info in a XdeIdentity"));
                                }

                                // The first non-blank value becomes the reference; a later
                                // different one marks the object as conflicting. Example: "A" and
                                // "A" migrate, while "A" and "B" give an error and block
                                // migration.
                                if (string.IsNullOrWhiteSpace(clientId))
                                {
                                    clientId = clientId2;
                                }
                                else if (clientId != clientId2)
                                {
                                    weirdValues = true;
                                    issues.Add(new Issue("'" + go.name + "'" + " Multiple clientId values on a same GameObject, this must be corrected manually",
                                                      go, Issue.LEVEL.ERROR));
                                }
                            }
                            // The Obsolete warning is emitted for every non-XdeIdentity clientId
                            // field, even an empty one.
                            if (!(c as XdeIdentity)) // Exception for XdeIdentity
                            {
                                object[] customAttributes = m.GetCustomAttributes(false);
                                bool isObsolete = false;
                                foreach (var ca in customAttributes.OfType<ObsoleteAttribute>())
                                {
                                    isObsolete = true;
                                }
                                if (!isObsolete)
                                {
                                    issues.Add(new Issue(string.Format("'{0}' clientId should be declared as obsolete {1}", go.name, t),
                                                      go, Issue.LEVEL.WARNING));
                                }
                            }
                        }
                    }
                }

                // Migration runs only outside dryrun, without conflicting values, with a non-blank
                // value and with at least one component holding the field.
                if (!dryrun && !weirdValues && !string.IsNullOrWhiteSpace(clientId) && fields.Count > 0)
                {
                    XdeIdentity xi = go.GetComponent<XdeIdentity>();
                    if (xi == null)
                    {
                        // An XdeIdentity is created when missing so the value has a place to live
                        // before the old fields are cleared.
                        xi = go.AddComponent<XdeIdentity>();
                    }
                    xi.clientId = clientId;
                    modifiedGameObjects.Add(go);

                    // Old fields are set to an empty string rather than null, leaving XdeIdentity
                    // as the only holder of the value.
                    foreach (var c in fields)
                    {
                        if (c as XdeIdentity)
                            continue;
                        var t = c.GetType();
                        var imember = t.GetMember("clientId");
                        foreach (var m in imember)
                        {
                            FieldInfo fieldInfo = (FieldInfo)m;
                            fieldInfo.SetValue(c, "");
                        }
                    }
                    Debug.Log("ClientId handling corrected for " + go.name, go);
                }
            }
        }

        /// <summary>
        /// Each XdeContactsDisplay lacking any of its three materials is either reset to default
        /// materials and recorded as modified (dryrun false) or reported with the suggestion to set
        /// them.
        /// </summary>
        private void CheckContactDisplay(bool dryrun)
        {
            var cds = GameObject.FindObjectsOfType<XdeContactsDisplay>();
            foreach (var cd in cds)
            {
                if (cd.materialActive == null || cd.materialInactive == null || cd.materialViolated == null)
                {
                    if (!dryrun)
                    {
                        cd.ResetMaterial();
                        modifiedGameObjects.Add(cd.gameObject);
                    }
                    else
                    {
                        issues.Add(new Issue("'" + cd.gameObject.name + "' XdeContactsDisplay has null material(s). "
                                            + "This may prevent contact display in built executables.\n"
                                            + "Fill those materials or set the value of 'Instancing Variants' in Project Settings > Graphics to 'Keep all'.",
                                            cd.gameObject, Issue.LEVEL.WARNING, "Set the default materials to the XdeContactsDisplay"));
                    }
                }
            }
        }

    }
}
