/*
 * Keeps the collision setup that says which collision groups interact and in which mode. An
 * XdeCollisionRule asset holds a list of groups and pairwise CGInfo entries, and can look them up
 * through a symmetric matrix that it builds when first needed. XdeCollisionRuleSet joins its own
 * rules, every XdeAdditionalRules found in the scene and its override entries into one map from
 * group to index and one symmetric mode matrix. LoadConfiguration builds both the first time any
 * lazy getter needs them. The component then keeps them in step as groups are added or removed,
 * and passes interaction and body-membership changes on to the injected UCCollisionRuleSet.
 * PrepareBodyCollisionData separately collects the bodies in each group and the disabled body
 * pairs.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using xde_types;
using core = xde_types.core;
using xde_sdk_unity_component_cs = RalmeTor.Core.Component;

namespace RalmeTor.Core.Collision {

    /// <summary>
    /// Ruleset asset. The matrix indices used here are positions in groups, so reordering groups
    /// changes what every index means.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "CollisionRule", menuName = "XDE/CollisionRule", order = 1)]
    public class XdeCollisionRule : ScriptableObject {

        [HideInInspector]
        public string ruleName;

        public List<XdeCollisionGroup> groups = new List<XdeCollisionGroup>();
        public List<CGInfo> infos = new List<CGInfo>();

        /// <summary>
        /// Cached lookup of size groups.Count by groups.Count. Null means it must be rebuilt from
        /// infos. Unity does not serialize it, so it is rebuilt after every load.
        /// </summary>
        private CGInfo[,] matrix = null;

        /// <summary>
        /// Linear search that compares groups with the Unity object == operator. It returns the
        /// first matching position, so a group listed twice always resolves to its first index. It
        /// returns -1 for null or for a group not in the list.
        /// </summary>
        public int GetGroupIndex(XdeCollisionGroup g) {
            if (g == null) return -1;

            for (int i = 0; i < groups.Count; i++) {
                if (g == groups[i]) {
                    return i;
                }
            }
            return -1;
        }

        public void ResetMatrix() {
            matrix = null;
        }

        /// <summary>
        /// Writes each entry into both [I,J] and [J,I]. Entries that name a group missing from
        /// groups are skipped. When two entries name the same pair, the later one in infos wins,
        /// and pairs with no entry stay null.
        /// </summary>
        public void UpdateMatrix() {
            matrix = new CGInfo[groups.Count, groups.Count];
            foreach (CGInfo ci in infos) {
                int I = GetGroupIndex(ci.groupA);
                int J = GetGroupIndex(ci.groupB);
                if (I >= 0 && J >= 0) {
                    matrix[I, J] = ci;
                    matrix[J, I] = ci;
                }
            }
        }

        /// <summary>
        /// The indices come from the caller and are not checked against groups. When the matrix has
        /// not been built yet, only the list changes, and the next UpdateMatrix picks the entry up.
        /// </summary>
        public void AddInfo(CGInfo ci, int i, int j) {
            infos.Add(ci);
            if (matrix != null) {
                matrix[i, j] = ci;
                matrix[j, i] = ci;
            }
        }

        /// <summary>
        /// Builds the matrix lazily. Indices out of range return null, and so does a valid pair
        /// that has no entry.
        /// </summary>
        public CGInfo GetInfo(int i, int j) {
            if (matrix == null) {
                UpdateMatrix();
            }

            if (i >= 0 && i < groups.Count && j >= 0 && j < groups.Count) {
                return matrix[i, j];
            }

            return null;
        }

        /// <summary>
        /// For every entry that touches from with a mode other than NONE, adds a matching entry
        /// that pairs to with the other group. New entries go into a separate list because adding
        /// to infos inside the foreach would throw. If to is not in groups, UpdateMatrix leaves
        /// these entries out of the matrix.
        /// </summary>
        public void CopyGroupRules(XdeCollisionGroup from, XdeCollisionGroup to) {
            List<CGInfo> newInfos = new List<CGInfo>();
            foreach (CGInfo ci in infos) {
                if (ci.mode != core.collision_mode.NONE) {
                    XdeCollisionGroup other = null;

                    if (ci.groupA == from) other = ci.groupB;
                    if (ci.groupB == from) other = ci.groupA;

                    if (other != null) {
                        CGInfo nci = new CGInfo();
                        nci.groupA = to;
                        nci.groupB = other;
                        nci.mode = ci.mode;
                        newInfos.Add(nci);
                        // For a self entry (from,from), other is from, so the entry above becomes
                        // (to,from). This adds (to,to) as well, so the copied group also collides
                        // with itself. Example: (from,X,CONTACT) and (from,from,CONTACT) produce
                        // (to,X), (to,from) and (to,to).
                        if (ci.groupA == ci.groupB) {
                            CGInfo nci2 = new CGInfo();
                            nci2.mode = ci.mode;
                            nci2.groupA = to;
                            nci2.groupB = to;
                            newInfos.Add(nci2);
                        }
                    }
                }
            }
            infos.AddRange(newInfos);
            UpdateMatrix();
        }

        /// <summary>
        /// Removes null entries, entries whose group is not in groups, and repeated pairs in either
        /// order, keeping the first. When cleanGroups is true, the groups list is also rebuilt
        /// without nulls and duplicates.
        /// </summary>
        public void CleanUp(bool cleanGroups = false) {
            Dictionary<XdeCollisionGroup, bool> gdic = new Dictionary<XdeCollisionGroup, bool>();
            foreach (XdeCollisionGroup gr in groups) {
                if (gr != null) {
                    gdic[gr] = true;
                }
            }

            if (cleanGroups) {
                groups = new List<XdeCollisionGroup>(gdic.Keys);
            }

            List<CGInfo> cleanInfos = new List<CGInfo>(infos.Count);
            Dictionary<string, CGInfo> dic = new Dictionary<string, CGInfo>();
            foreach (CGInfo ci in infos) {
                if (ci != null && ci.groupA != null && ci.groupB != null
                    && gdic.ContainsKey(ci.groupA) && gdic.ContainsKey(ci.groupB)) {
                    // Puts the two Ids in order by hash code so (A,B) and (B,A) give the same key.
                    // If A.Id hashes no higher than B.Id, both orders give "A.Id/B.Id". Adding the
                    // char to the string joins it as text.
                    int ha = ci.groupA.Id.GetHashCode();
                    int hb = ci.groupB.Id.GetHashCode();
                    string key = ha <= hb ? ci.groupA.Id + '/' + ci.groupB.Id : ci.groupB.Id + '/' + ci.groupA.Id;
                    if (!dic.ContainsKey(key)) {
                        cleanInfos.Add(ci);
                        dic.Add(key, ci);
                    }
                }
            }

            infos = cleanInfos;
            UpdateMatrix();
        }

        /// <summary>
        /// Shares the same group objects but gives this rule its own CGInfo objects through the
        /// CGInfo(CGInfo) constructor. Resetting the matrix makes the next GetInfo rebuild it from
        /// the new lists.
        /// </summary>
        public void CopyFrom(XdeCollisionRule rule) {
            groups = new List<XdeCollisionGroup>(rule.groups);
            infos = new List<CGInfo>(rule.infos.Count);
            foreach (CGInfo c in rule.infos) {
                infos.Add(new CGInfo(c));
            }

            ResetMatrix();
        }
    }

    /// <summary>
    /// One add or remove of a body in a group, to be passed in a batch to
    /// GroupChangeOperationAsync.
    /// </summary>
    public struct BodyGroupOperation {
        public enum Type
        {
            Adding,
            Removing
        }

        public Type type;
        public XdeBody body;
        public XdeCollisionGroup group;

        public BodyGroupOperation(Type t, XdeBody b, XdeCollisionGroup g) {
            type = t; body = b; group = g;
        }
    }

    /// <summary>
    /// Scene component that holds the combined collision configuration and sends changes to the
    /// injected UCCollisionRuleSet.
    /// </summary>
    [AddComponentMenu("XDE/Collision/Xde Collision Rule Set")]
    public class XdeCollisionRuleSet : XdeBehaviour {

        public List<XdeCollisionRule> rules = new List<XdeCollisionRule>();
        public List<CGInfo> overrideRules = new List<CGInfo>();

        /// <summary>
        /// Maps each group to its index in groupList and its row and column in interactionMatrix.
        /// All three must change together, as AddGroups and RemoveGroups do.
        /// </summary>
        private Dictionary<XdeCollisionGroup, int> groupsRefs = new Dictionary<XdeCollisionGroup, int>();
        /// <summary>
        /// Rules from this component and from the additional rules, without repeats.
        /// LoadConfiguration adds to it each time it runs, and nothing here clears it.
        /// </summary>
        private List<XdeCollisionRule> fullRules = new List<XdeCollisionRule>();

        public bool InvalidGroups { get { return invalidGroups; } }
        public bool OrphanBodies { get { return orphanBodies; } }

        private bool invalidGroups = false;
        /// <summary>
        /// Set by PrepareBodyCollisionData. orphanBodies becomes true when a body names a group
        /// that has no index.
        /// </summary>
        private bool orphanBodies = false;

        [Inject]
        private xde_sdk_unity_component_cs.UCCollisionRuleSet m_ruleset = null;

        /// <summary>
        /// These three stay null until PrepareBodyCollisionData runs, even after the configuration
        /// is loaded.
        /// </summary>
        private Dictionary<XdeCollisionGroup, List<XdeBody>> groupBodyMap = null;
        private Dictionary<XdeBody, List<XdeCollisionGroup>> bodyMap = null;
        private List<XdeDisableCollisionPair> disabledPairs = null;

        private List<XdeCollisionGroup> groupList = null;
        /// <summary>
        /// Symmetric matrix indexed through groupsRefs. Pairs that no entry names hold the enum's
        /// zero value.
        /// </summary>
        private core.collision_mode[,] interactionMatrix = null;

        private bool configLoaded = false;

        /// <summary>
        /// Zenject calls this after injection. The component registers only when it is enabled in
        /// the hierarchy.
        /// </summary>
        [Inject]
        private void Register() {
            if (EnabledInHierarchy(this))
                m_ruleset.RegisterBehaviour(this);
        }

        private void Awake() {
            if (!configLoaded) {
                LoadConfiguration();
            }
        }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor. It leaves one rule
        /// slot, filled with a new rule whose default group collides with itself.
        /// </summary>
        private void Reset() {
            rules.Clear();
            rules.Add(null);
            CreateNewRule(0);
        }

        /// <summary>
        /// Replaces the rule at index, or returns null with no change if index is out of range. The
        /// rule is named after the active scene. If the default group fails to load from Resources,
        /// the rule keeps no groups and an empty infos list.
        /// </summary>
        public XdeCollisionRule CreateNewRule(int index, bool loadDefaultGroup = false) {
            if (index < 0 || index >= rules.Count)
                return null;

            XdeCollisionRule crule = ScriptableObject.CreateInstance<XdeCollisionRule>();
            crule.name = SceneManager.GetActiveScene().name + "_Collisions";
            rules[index] = crule;

            XdeCollisionGroup defaultGroup;
            if (loadDefaultGroup) {
                defaultGroup = Resources.Load("Collision/DefaultGroup") as XdeCollisionGroup;
            }
            else {
                defaultGroup = ScriptableObject.CreateInstance<XdeCollisionGroup>();
                defaultGroup.name = "DefaultGroup";
            }

            if (defaultGroup != null) {
                crule.groups.Add(defaultGroup);
                CGInfo defaultInfo = new CGInfo();
                defaultInfo.groupA = defaultGroup;
                defaultInfo.groupB = defaultGroup;
                defaultInfo.mode = core.collision_mode.CONTACT;
                crule.infos = new List<CGInfo>();
                crule.infos.Add(defaultInfo);
            }

            return crule;
        }

        public xde_sdk_unity_component_cs.UCCollisionRuleSet RuleSet {
            get { return m_ruleset; }
        }

        public override xde_sdk_unity_component_cs.IUnityComponent UnityComponent {
            get { return m_ruleset; }
        }

        /// <summary>
        /// This getter and the ones below load the configuration on first use, so reading any of
        /// them can trigger the scene searches in LoadConfiguration.
        /// </summary>
        public Dictionary<XdeCollisionGroup, List<XdeBody>> GroupMap {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return groupBodyMap;
            }
        }

        public Dictionary<XdeBody, List<XdeCollisionGroup>> BodyMap {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return bodyMap;
            }
        }

        public List<XdeDisableCollisionPair> DisabledPairs {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return disabledPairs;
            }
        }

        public core.collision_mode[,] InteractionMatrix {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return interactionMatrix;
            }
        }

        public List<XdeCollisionGroup> UniqueGroups {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return groupList;
            }
        }

        public List<XdeCollisionRule> UniqueRules {
            get {
                if (!configLoaded) {
                    LoadConfiguration();
                }
                return fullRules;
            }
        }

        /// <summary>
        /// Not lazy: before the configuration loads, it returns the empty dictionary.
        /// </summary>
        public Dictionary<XdeCollisionGroup, int> GroupIdMap {
            get { return groupsRefs; }
        }

        /// <summary>
        /// Returns -1 for null or for a group that has no index.
        /// </summary>
        public int GroupId(XdeCollisionGroup group) {
            if (GroupIdMap != null) {
                int id = 0;
                if (group == null)
                    return -1;

                if (GroupIdMap.TryGetValue(group, out id)) {
                    return id;
                }
            }
            return -1;
        }

        public core.collision_mode GetMode(int I, int J) {
            if (!configLoaded) {
                LoadConfiguration();
            }

            if (InteractionMatrix != null) {
                return InteractionMatrix[I, J];
            }

            return core.collision_mode.NONE;
        }

        /// <summary>
        /// If either group has no index, the result is NONE.
        /// </summary>
        public core.collision_mode GetMode(XdeCollisionGroup groupA, XdeCollisionGroup groupB) {
            if (!configLoaded) {
                LoadConfiguration();
            }

            if (GroupIdMap != null) {
                int I = GroupId(groupA);
                int J = GroupId(groupB);
                if (I >= 0 && J >= 0) {
                    return GetMode(I, J);
                }
                else
                    return core.collision_mode.NONE;
            }
            else
                return GetModeRaw(groupA, groupB);
        }

        /// <summary>
        /// Goes through every rule's entries in order and returns the mode of the first entry that
        /// names the pair in either order, or NONE if none does.
        /// </summary>
        private core.collision_mode GetModeRaw(XdeCollisionGroup groupA, XdeCollisionGroup groupB) {
            foreach (XdeCollisionRule r in rules) {
                foreach (CGInfo ci in r.infos) {
                    if ((ci.groupA == groupA && ci.groupB == groupB) || (ci.groupA == groupB && ci.groupB == groupA)) {
                        return ci.mode;
                    }
                }
            }
            return core.collision_mode.NONE;
        }

        /// <summary>
        /// Keeps the rule set on the XdeScene object, or the first one found if the scene object
        /// has none. It adds the other sets' rules to it, skipping nulls and repeats, and destroys
        /// those sets. It returns the number destroyed, so three sets give 2, and it returns 0 when
        /// there is no scene or fewer than two sets.
        /// </summary>
        public static int MergeRuleSets() {
            XdeScene scene = FindObjectOfType<XdeScene>();
            if (scene == null) return 0;

            XdeCollisionRuleSet dominant = scene.GetComponent<XdeCollisionRuleSet>();

            XdeCollisionRuleSet[] allRulesets = FindObjectsOfType<XdeCollisionRuleSet>();
            if (allRulesets.Length < 2) return 0;
            if (dominant == null) dominant = allRulesets[0];

            List<XdeCollisionRule> mRules = new List<XdeCollisionRule>(dominant.rules);
            foreach (XdeCollisionRuleSet rs in allRulesets) {
                if (rs != dominant) {
                    foreach (XdeCollisionRule rule in rs.rules) {
                        if (rule != null && !mRules.Contains(rule)) {
                            mRules.Add(rule);
                        }
                    }
                    GameObject.DestroyImmediate(rs);
                }
            }
            dominant.rules = mRules;

            return allRulesets.Length - 1;
        }

        /// <summary>
        /// The order matters: fullRules is gathered first, then indices are assigned, then the
        /// matrix is filled. The matrix size comes from groupList.
        /// </summary>
        public void LoadConfiguration() {
            // When the injected component already has a client component, nothing is built here
            // and configLoaded is not set.
            if (m_ruleset != null && m_ruleset.ClientComponent != null) {
                return;
            }

            XdeAdditionalRules[] additionalRules = FindObjectsOfType<XdeAdditionalRules>();

            foreach (XdeCollisionRule r in rules) {
                if (!fullRules.Contains(r)) {
                    fullRules.Add(r);
                }
            }

            foreach (XdeAdditionalRules xar in additionalRules) {
                foreach (XdeCollisionRule r in xar.rules) {
                    if (!fullRules.Contains(r)) {
                        fullRules.Add(r);
                    }
                }
            }

            UpdateUniqueGroups(additionalRules);
            UpdateGroupMatrix(additionalRules);

            configLoaded = true;
        }

        /// <summary>
        /// Assigns indices in the order groups are first seen: this component's rules, then
        /// additional rules, then override entries. Example: rule groups [A,B] and additional [B,C]
        /// give A=0, B=1, C=2.
        /// </summary>
        private void UpdateUniqueGroups(XdeAdditionalRules[] additional) {
            groupList = new List<XdeCollisionGroup>();
            groupsRefs.Clear();
            foreach (var rule in rules) {
                if (rule == null)
                    continue;

                foreach (XdeCollisionGroup group in rule.groups) {
                    if (group != null && !groupsRefs.ContainsKey(group)) {
                        groupsRefs.Add(group, groupList.Count);
                        groupList.Add(group);
                    }
                }
            }

            foreach (XdeAdditionalRules xar in additional) {
                if (xar != null) {
                    foreach (XdeCollisionRule rule in xar.rules) {
                        if (rule != null) {
                            foreach (XdeCollisionGroup group in rule.groups) {
                                if (group != null && !groupsRefs.ContainsKey(group)) {
                                    groupsRefs.Add(group, groupList.Count);
                                    groupList.Add(group);
                                }
                            }
                        }
                    }
                }
            }

            foreach (CGInfo c in overrideRules) {
                if(c!= null && c.groupA != null && c.groupB != null) {
                    if (!groupsRefs.ContainsKey(c.groupA) && !groupsRefs.ContainsKey(c.groupA)) {
                        groupsRefs.Add(c.groupA, groupList.Count);
                        groupList.Add(c.groupA);
                    }
                    if (c.groupB != c.groupA && !groupsRefs.ContainsKey(c.groupB)) {
                        groupsRefs.Add(c.groupB, groupList.Count);
                        groupList.Add(c.groupB);
                    }
                }
            }

        }

        /// <summary>
        /// Writes the mode both ways. An entry with a null group or a group with no index is not
        /// written, and a warning names its rule or the overrides.
        /// </summary>
        private void InsertMatrixValue(CGInfo cginfo, XdeCollisionRule rule) {
            int idA, idB;

            if (cginfo.groupA != null && cginfo.groupB != null && groupsRefs.TryGetValue(cginfo.groupA, out idA) && groupsRefs.TryGetValue(cginfo.groupB, out idB)) {
                interactionMatrix[idA, idB] = cginfo.mode;
                interactionMatrix[idB, idA] = cginfo.mode;
                return;
            }

            if (rule != null) {
                UnityEngine.Debug.LogWarning("invalid contact info in rule " + rule.name);
            }
            else {
                UnityEngine.Debug.LogWarning("invalid contact info in rule set overrides");                
            }
        }

        /// <summary>
        /// Fills the matrix from this component's rules, then overrides, then additional rules.
        /// Each write replaces the earlier value for that pair, so an additional rule's entry
        /// replaces an override for the same pair.
        /// </summary>
        private void UpdateGroupMatrix(XdeAdditionalRules[] additional) {
            int numGroups = groupList.Count;
            interactionMatrix = new core.collision_mode[numGroups, numGroups];

            foreach (XdeCollisionRule rule in rules) {
                if (rule != null) {
                    foreach (CGInfo c in rule.infos) {
                        InsertMatrixValue(c, rule);
                    }
                }
            }

            foreach (CGInfo oc in overrideRules) {
                InsertMatrixValue(oc, null);
            }

            foreach (XdeAdditionalRules xar in additional) {
                foreach (XdeCollisionRule rule in xar.rules) {
                    if (rule != null) {
                        foreach (CGInfo c in rule.infos) {
                            InsertMatrixValue(c, rule);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Puts new groups at the end so existing indices keep their meaning, and copies the old
        /// matrix into the top-left corner. Example: 3 groups plus 2 new ones give a 5x5 matrix
        /// whose first 3x3 is copied and whose new rows and columns hold the zero mode.
        /// </summary>
        public void AddGroups(List<XdeCollisionGroup> groups) {
            if (!configLoaded) {
                LoadConfiguration();
            }

            if (m_ruleset != null && m_ruleset.ClientComponent != null) {
                return;
            }

            List<XdeCollisionGroup> newlist = new List<XdeCollisionGroup>(groupList);

            foreach (XdeCollisionGroup g in groups) {
                if (g != null && !groupsRefs.ContainsKey(g)) {
                    groupsRefs.Add(g, newlist.Count);
                    newlist.Add(g);
                }
            }

            int oldcount = groupList.Count;
            int newcount = newlist.Count;

            // If no new group was added, the matrix is left as it was.
            if (newcount == oldcount) return;

            core.collision_mode[,] newm = new core.collision_mode[newcount, newcount];

            for (int i = 0; i < oldcount; ++i) {
                for (int j = 0; j < oldcount; ++j) {
                    newm[i, j] = interactionMatrix[i, j];
                }
            }

            groupList = newlist;
            interactionMatrix = newm;
        }

        /// <summary>
        /// Removes groups and moves the rest down so the indices stay contiguous, updating
        /// groupsRefs, groupList and the matrix together.
        /// </summary>
        public void RemoveGroups(List<XdeCollisionGroup> groups) {
            if (!configLoaded) {
                LoadConfiguration();
            }

            if (m_ruleset != null && m_ruleset.ClientComponent != null) {
                return;
            }

            int oldcount = groupList.Count;
            bool[] remove = new bool[oldcount];

            bool somethingDone = false;

            foreach (XdeCollisionGroup grr in groups) {
                int groupId;
                if (grr != null && groupsRefs.TryGetValue(grr, out groupId)) {
                    remove[groupId] = true;
                    somethingDone = true;
                }
            }
            
            if (!somethingDone)
                return;

            List<XdeCollisionGroup> keptGroups = new List<XdeCollisionGroup>();
            // For a kept group, this holds the number of removed groups before it; for a removed
            // group, it holds -1. Example: A,B,C,D with B removed gives [0,-1,1,1], so C moves
            // from 2 to 1 and D from 3 to 2.
            int[] indexMap = new int[oldcount];

            int removedCounter = 0;

            for (int i = 0; i < oldcount; ++i) {

                XdeCollisionGroup gi = groupList[i];
                if (remove[i]) {
                    indexMap[i] = -1;
                    groupsRefs.Remove(gi);
                    ++removedCounter;
                }
                else {
                    keptGroups.Add(gi);

                    indexMap[i] = removedCounter;

                    if (removedCounter > 0) {
                        groupsRefs[gi] -= removedCounter;
                    }
                }
            }

            int newcount = keptGroups.Count;

            core.collision_mode[,] newMatrix = new core.collision_mode[newcount, newcount];

            for (int i = 0; i < oldcount; ++i) {

                if (indexMap[i] < 0)
                    continue;

                int newI = i - indexMap[i];

                // Copies only the lower triangle and the diagonal, writing each value to both
                // mirrored cells. This relies on the old matrix being symmetric.
                for (int j = 0; j <= i; ++j) {

                    if (indexMap[j] < 0)
                        continue;

                    int newJ = j - indexMap[j];
                    newMatrix[newI, newJ] = interactionMatrix[i, j];
                    newMatrix[newJ, newI] = interactionMatrix[i, j];
                }
            }

            groupList = keptGroups;
            interactionMatrix = newMatrix;
        }

        /// <summary>
        /// Each call goes through the async void overload, so this returns before the component
        /// calls finish.
        /// </summary>
        public void SetInteractions(List<CGInfo> infos) {
            foreach (CGInfo ci in infos) {
                SetInteractionMode(ci.groupA, ci.groupB, ci.mode);
            }
        }

        /// <summary>
        /// Groups are added first so the rule's entries can find indices for them.
        /// </summary>
        public void IntegrateRule(XdeCollisionRule rule) {
            AddGroups(rule.groups);
            SetInteractions(rule.infos);
        }

        /// <summary>
        /// Only the groups are removed; their matrix rows and columns go with them.
        /// </summary>
        public void RemoveRule(XdeCollisionRule rule) {
            RemoveGroups(rule.groups);
        }


        /// <summary>
        /// Reads groupList, so it needs the configuration to be loaded first. groupBodyMap gets an
        /// empty list for every indexed group, and each body is listed under the known groups it
        /// names.
        /// </summary>
        public void PrepareBodyCollisionData() {
            invalidGroups = false;
            orphanBodies = false;

            groupBodyMap = new Dictionary<XdeCollisionGroup, List<XdeBody>>();
            bodyMap = new Dictionary<XdeBody, List<XdeCollisionGroup>>();

            foreach (XdeCollisionGroup g in groupList) {
                if (g != null)
                    groupBodyMap.Add(g, new List<XdeBody>());
            }

            XdeBody[] allBodies = FindObjectsOfType<XdeBody>();

            foreach (XdeBody b in allBodies) {
                // Null group slots are skipped. A body goes into bodyMap only if at least one of
                // its groups has an index.
                if (b.collisionGroups != null && b.collisionGroups.Count > 0) {

                    List<XdeCollisionGroup> bgroups = new List<XdeCollisionGroup>(b.collisionGroups.Count);

                    for (int j = 0; j < b.collisionGroups.Count; ++j) {
                        XdeCollisionGroup g = b.collisionGroups[j];

                        if (g == null)
                            continue;

                        if (!groupBodyMap.ContainsKey(g)) {
                            orphanBodies = true;
                        }
                        else {
                            groupBodyMap[g].Add(b);
                            bgroups.Add(g);
                        }
                    }

                    if (bgroups.Count > 0) {
                        bodyMap.Add(b, bgroups);
                    }
                }
            }

            // Keeps only active, enabled pairs whose two bodies are both set. Both bodies are
            // added to bodyMap, even if they belong to no group.
            disabledPairs = new List<XdeDisableCollisionPair>();
            XdeDisableCollisionPair[] allPairs = FindObjectsOfType<XdeDisableCollisionPair>();
            foreach (XdeDisableCollisionPair p in allPairs) {
                if (p.isActiveAndEnabled && p.bodyI != null && p.bodyJ != null) {

                    if (!bodyMap.ContainsKey(p.bodyI)) {
                        bodyMap.Add(p.bodyI, new List<XdeCollisionGroup>());
                    }

                    if (!bodyMap.ContainsKey(p.bodyJ)) {
                        bodyMap.Add(p.bodyJ, new List<XdeCollisionGroup>());
                    }

                    disabledPairs.Add(p);
                }
            }
        }

        /// <summary>
        /// Async void wrappers: callers cannot wait for them. Use the Async methods below when the
        /// order of calls matters.
        /// </summary>
        public async void SetInteractionMode(int gidA, int gidB, core.collision_mode mode) {
            await SetInteractionModeAsync(gidA, gidB, mode);
        }

        public async void SetInteractionMode(XdeCollisionGroup gA, XdeCollisionGroup gB, core.collision_mode mode) {
            await SetInteractionModeAsync(gA, gB, mode);
        }

        /// <summary>
        /// With updateBody, the body's own group list changes only after the component call has
        /// finished.
        /// </summary>
        public async void AddBodyToGroup(XdeCollisionGroup group, XdeBody body, bool applyChanges, bool updateBody) {
            await AddBodyToGroupAsync(group, body, applyChanges);
            if (updateBody) {
                body.collisionGroups.Add(group);
            }
        }

        public async void RemoveBodyFromGroup(XdeCollisionGroup group, XdeBody body, bool applyChanges, bool updateBody) {
            await RemoveBodyFromGroupAsync(group, body, applyChanges);
            if (updateBody) {
                body.collisionGroups.Remove(group);
            }
        }

        /// <summary>
        /// The removal does not apply changes and the addition does, so UpdateCollisions runs at
        /// most once. Every occurrence of from in the body's list becomes to.
        /// </summary>
        public async void MoveBody(XdeCollisionGroup from, XdeCollisionGroup to, XdeBody body, bool applyChanges, bool updateBody) {
            await RemoveBodyFromGroupAsync(from, body, false);
            await AddBodyToGroupAsync(to, body, applyChanges);
            if (updateBody) {
                for (int i = 0; i < body.collisionGroups.Count; ++i) {
                    if (body.collisionGroups[i] == from) {
                        body.collisionGroups[i] = to;
                    }
                }
            }
        }

        public async void GroupChangeOperation(List<BodyGroupOperation> operations) {
            await GroupChangeOperationAsync(operations);
        }

        /// <summary>
        /// Sends the whole batch in one component call. Nothing happens without an injected
        /// component.
        /// </summary>
        public async Task GroupChangeOperationAsync(List<BodyGroupOperation> operations) {
            if (m_ruleset != null) {
                await m_ruleset.MultiGroupOperation(operations);
            }
        }

        /// <summary>
        /// The local matrix is changed before the component is told. Invalid indices log a warning
        /// and change nothing.
        /// </summary>
        public async Task SetInteractionModeAsync(int gidA, int gidB, core.collision_mode mode) {
            if (gidA >= 0 && gidA < groupList.Count && gidB >= 0 && gidB < groupList.Count) {
                interactionMatrix[gidA, gidB] = mode;
                interactionMatrix[gidB, gidA] = mode;

                if (m_ruleset != null) {
                    await m_ruleset.SetInteraction(gidA, gidB, mode);
                }
            }
            else {
                UnityEngine.Debug.LogWarning(string.Format("SetInteractionMode : groups identifier {0} or {1} invalid", gidA, gidB));
            }
        }

        /// <summary>
        /// Null groups are ignored with no warning. A self pair looks its index up only once.
        /// </summary>
        public async Task SetInteractionModeAsync(XdeCollisionGroup gA, XdeCollisionGroup gB, core.collision_mode mode) {
            if (gA == null || gB == null)
                return;

            if (!configLoaded) {
                LoadConfiguration();
            }

            int gidA = GroupId(gA);
            int gidB = (gA == gB) ? gidA : GroupId(gB);
            if (gidA >= 0 && gidB >= 0) {
                await SetInteractionModeAsync(gidA, gidB, mode);
            }
            else {
                UnityEngine.Debug.LogWarning(string.Format("SetInteractionMode : unknown groups {0} or {1}", gA.name, gB.name));
            }
        }

        /// <summary>
        /// Does nothing without an injected component. With applyChanges, UpdateCollisions runs
        /// after the body is added.
        /// </summary>
        public async Task AddBodyToGroupAsync(XdeCollisionGroup group, XdeBody body, bool applyChanges) {
            if (m_ruleset != null) {
                await m_ruleset.AddBody(group, body);
                if (applyChanges) {
                    await m_ruleset.UpdateCollisions();
                }
            }
        }

        public async Task RemoveBodyFromGroupAsync(XdeCollisionGroup group, XdeBody body, bool applyChanges) {
            if (m_ruleset != null) {
                await m_ruleset.RemoveBody(group, body);
                if (applyChanges) {
                    await m_ruleset.UpdateCollisions();
                }
            }
        }
    }

    /// <summary>
    /// The instance ID is added to the name, so two materials with the same name still get
    /// different Ids within a session.
    /// </summary>
    [CreateAssetMenu(fileName = "ContactMaterial", menuName = "XDE/ContactMaterial", order = 1)]
    public class XdeContactMaterial: ScriptableObject {
        public string Id { get { return name + GetInstanceID().ToString(); } }
    }

    /// <summary>
    /// Contact law settings between two materials. By default there is no friction law, the normal
    /// law is Signorini, and the numeric fields are zero.
    /// </summary>
    [Serializable]
    public class ContactInfo {
        public core.contact_friction_law frictionLaw;
        public core.contact_normal_law normalLaw;
        public XdeContactMaterial materialA;
        public XdeContactMaterial materialB;

        public float frictionFactor;
        public float radius;
        public float compliance;

        public ContactInfo() {
            frictionLaw = core.contact_friction_law.FNone;
            normalLaw = core.contact_normal_law.NSignorini;
        }
        /// <summary>
        /// Copies field by field. The two material references are shared with the source, not
        /// duplicated.
        /// </summary>
        public ContactInfo(ContactInfo ci) {
            frictionLaw = ci.frictionLaw;
            normalLaw = ci.normalLaw;

            materialA = ci.materialA;
            materialB = ci.materialB;

            frictionFactor = ci.frictionFactor;
            radius = ci.radius; 
            compliance = ci.compliance;
        }
    }


}
