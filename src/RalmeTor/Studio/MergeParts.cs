/*
 * Merges the meshes under the current selection into new GameObjects, grouping submeshes by
 * material. InitPopup and UpdateSelectedObjText capture the mesh-holding objects of
 * ObjectManager's current target into shared fields, SetMergeType and SetMergingPaternName set the
 * options, and ProcessMerge runs Initialise. Initialise picks the objects to merge and the parent
 * or transform model. DecompositionInSubmesh then bakes one mesh per material in that object's
 * local space, and Combine, called directly or through FilterByMaterials, builds the result
 * objects. Finally the sources are destroyed and MergeEnded is raised.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace RalmeTor.Studio
{
    public class MergeParts : MonoBehaviour
    {
        private ObjectManager objectManager;
        /// <summary>
        /// Parent of the merged result. When null, the result goes to the scene root and
        /// m_transformModel supplies its pose.
        /// </summary>
        private GameObject m_mergeParent;
        /// <summary>
        /// When there is no merge parent, vertices are baked into this object's local space and the
        /// result copies its world pose.
        /// </summary>
        private GameObject m_transformModel;
        public MergeType m_mergeType = MergeType.simpleMerge;
        private int m_nbOfMeshesOfSelection;
        /// <summary>
        /// Name of the result for simpleMerge and byName. byColor names each result after its
        /// material instead.
        /// </summary>
        private string m_generatedObjName;
        /// <summary>
        /// Substring that FilterByName looks for in names. It must be set before a byName merge,
        /// because string.Contains throws on a null argument.
        /// </summary>
        private string m_mergingPatern;
        /// <summary>
        /// Every object carrying a MeshFilter under the current target, inactive ones included. Its
        /// first entry is the root transform model.
        /// </summary>
        private GameObject[] m_gameobjectSelected;
        private bool m_createPrefab;
        private string m_labelTextObjectToMerge;
        private GameObject m_lastSelectedObject;
        public enum MergeType
        {
            simpleMerge,//step0
            byColor, //step1
            byName  //step2
        }

        public delegate void OnMergeEndedHandler();
        /// <summary>
        /// Raised at the end of every Initialise call, including when nothing was merged.
        /// </summary>
        public event OnMergeEndedHandler MergeEnded;

        private void Awake()
        {
            objectManager = FindObjectOfType<ObjectManager>();
        }

        /// <summary>
        /// Destroys each merged source. When a source is the only child of a parent that holds
        /// nothing but a Transform, the parent is destroyed instead, so no empty container is left.
        /// Entries already destroyed with an earlier parent compare equal to null under Unity's
        /// equality and are skipped.
        /// </summary>
        public void CleanAfterMerge(List<GameObject> pListToSuppress)
        {
            for (int i = 0; i < pListToSuppress.Select(x => x).Count(); i++)
            {
                if (pListToSuppress[i] != null)
                {
                    if (pListToSuppress[i].transform.parent != null &&
                        pListToSuppress[i].transform.parent.childCount == 1)
                    {
                        GameObject pGO = pListToSuppress[i].transform.parent.gameObject;
                        Component[] cpts = pGO.GetComponents(typeof(Component));
                        if (cpts.Length == 1 && cpts[0].GetType() == typeof(Transform))
                        {
                            DestroyImmediate(pGO);
                        }
                        else
                        {
                            DestroyImmediate(pListToSuppress[i]);
                        }
                    }
                    else
                    {
                        DestroyImmediate(pListToSuppress[i]);
                    }
                }
            }
            pListToSuppress = null;
        }

        /// <summary>
        /// Requires a non-empty list, and on the root branch m_gameobjectSelected must already be
        /// set by InitPopup. A target under a parent merges into that parent, which is also the
        /// transform model. Otherwise, or when forced, the result lands at the root with the first
        /// selected object as model.
        /// </summary>
        public void SetMergeParentAndTransformModel(List<GameObject> p_targetList, bool hasToSetItToRoot)
        {
            if (hasToSetItToRoot || p_targetList[0].transform.parent == null)
            {
                m_mergeParent = null;
                m_transformModel = m_gameobjectSelected[0];
            }
            else
            {
                m_mergeParent = p_targetList[0].transform.parent.gameObject;
                m_transformModel = m_mergeParent;
            }
        }
        /// <summary>
        /// The switch reads p_mergeType, while DecompositionInSubmesh and Combine read m_mergeType.
        /// ProcessMerge passes the field, so both agree.
        /// </summary>
        public void Initialise(GameObject[] p_gameobjectSelected, MergeType p_mergeType)
        {
            List<GameObject> gameobjectsSelected = new List<GameObject>(p_gameobjectSelected);
            List<GameObject> targetList = new List<GameObject>();
            switch (p_mergeType)
            {
                case MergeType.simpleMerge:

                    m_generatedObjName = gameobjectsSelected[0].name + "_" + p_mergeType.ToString();
                    targetList = gameobjectsSelected;
                    SetMergeParentAndTransformModel(targetList, false);
                    break;

                case MergeType.byColor:
                    targetList = gameobjectsSelected;
                    SetMergeParentAndTransformModel(targetList, false);

                    // byColor results are grouped under a new empty object placed at the first
                    // target's pose. That object becomes the merge parent and therefore the space
                    // the meshes are baked into.
                    GameObject merger = new GameObject();
                    merger.transform.position = targetList[0].transform.position;
                    merger.transform.rotation = targetList[0].transform.rotation;
                    if (m_mergeParent != null)
                    {
                        merger.transform.SetParent(m_mergeParent.transform);
                    }
                    merger.name = "MergeByColor";
                    m_mergeParent = merger;
                    break;

                case MergeType.byName:
                    m_generatedObjName = m_mergingPatern + "_" + p_mergeType.ToString();

                    targetList = FilterByName(gameobjectsSelected);
                    if (targetList.Count != 0)
                    {
                        // With more than one selected object, the result is placed at the root
                        // rather than under the first match's parent.
                        SetMergeParentAndTransformModel(targetList, gameobjectsSelected.Count > 1);
                    }
                    break;
            }
            if (targetList.Count != 0)
            {
                // Sources are destroyed only after the new meshes are built, because the build
                // reads their meshes and transforms.
                DecompositionInSubmesh(targetList);
                CleanAfterMerge(targetList);
                objectManager.UnselectTarget();
            }
            else
            {
                Debug.Log("Merge : Nothing to merge");
            }
            MergeEnded?.Invoke();
        }
        public List<GameObject> FilterByName(List<GameObject> l_groupByName)
        {
            List<GameObject> l_objectsFiltered = new List<GameObject>();
            foreach (GameObject g in l_groupByName)
            {
                // GetComponentsInChildren includes each object itself and, by default, only active
                // descendants. A match reached from several selected objects is added once.
                foreach (Transform t in g.GetComponentsInChildren<Transform>())
                {
                    if (t.name.Contains(m_mergingPatern))
                    {
                        if (!l_objectsFiltered.Contains(t.gameObject))
                        {
                            l_objectsFiltered.Add(t.gameObject);
                        }
                    }
                }
            }
            return l_objectsFiltered;
        }

        public void DecompositionInSubmesh(List<GameObject> p_gameobjectSelected) //SubmeshesGenerator
        {
            //Get all of the materials on this object and child objects
            List<Mesh> l_Submeshes = new List<Mesh>();
            List<Material> l_materials = new List<Material>();
            List<MeshFilter> MF = new List<MeshFilter>();
            List<MeshRenderer> MRs = new List<MeshRenderer>();

            // Collects each mesh filter once, plus every material used by the renderers gathered
            // so far, without duplicates. The order of l_materials fixes the submesh order later
            // on.
            foreach (GameObject g in p_gameobjectSelected)
            {
                MF.AddRange(g.GetComponentsInChildren<MeshFilter>().Where(f => !MF.Contains(f)).ToArray());
                MRs.AddRange(g.GetComponentsInChildren<MeshRenderer>());

                foreach (MeshRenderer mr in MRs)
                {
                    foreach (Material mat in mr.sharedMaterials)
                    {
                        if (!l_materials.Contains(mat)) l_materials.Add(mat);
                    }
                }
            }

            //Les meshes ayant un suffixe LOD autre que LOD0 sont ignorés (suppression des doublons).
            foreach (Material mat in l_materials)
            {//Pour chaque materials on recupère les mesh associé.
                List<CombineInstance> combines = new List<CombineInstance>();
                foreach (MeshFilter meshFilter in MF)
                {
                    // For example, names such as Door and Door_LOD0 pass while Door_LOD1 does not.
                    if (!meshFilter.gameObject.name.Contains("_LOD") || meshFilter.gameObject.name.EndsWith("_LOD0"))
                    {
                        MeshRenderer mr = meshFilter.GetComponent<MeshRenderer>();

                        if (mr == null)
                        {
                            Debug.LogError(meshFilter.name + " has no MeshRenderer");
                            continue;
                        }

                        Material[] mats = mr.sharedMaterials;
                        // A renderer may use the same material on several submeshes. Each such
                        // slot i adds one instance taking submesh i of the shared mesh.
                        for (int i = 0; i < mats.Length; i++)
                        {
                            if (mats[i] != mat)
                                continue;

                            CombineInstance ci = new CombineInstance();
                            ci.mesh = meshFilter.sharedMesh;
                            ci.subMeshIndex = i;

                            Matrix4x4 matrix = new Matrix4x4();
                            // Maps the mesh from its own local space through world space into the
                            // merge parent's or model's local space. Combine later places the
                            // result at that object's world pose, so the merged vertices keep
                            // their world positions.
                            matrix = (m_mergeParent != null ? m_mergeParent.transform : m_transformModel.transform).worldToLocalMatrix * meshFilter.transform.localToWorldMatrix;

                            ci.transform = matrix;
                            combines.Add(ci);
                        }
                    }
                }

                Mesh objectMesh = new Mesh();
                // Merging submeshes yields a single-submesh mesh, so l_Submeshes[k] pairs with
                // l_materials[k]. A material found only on skipped LOD meshes still adds an empty
                // mesh, which keeps that pairing.
                objectMesh.CombineMeshes(combines.ToArray(), true);
                l_Submeshes.Add(objectMesh);
            }

            // simpleMerge and byName produce one object with one submesh per material. byColor
            // produces one object per material.
            if (m_mergeType == MergeType.simpleMerge || m_mergeType == MergeType.byName)
            {
                Combine(l_Submeshes, l_materials);
            }
            else
            {
                FilterByMaterials(l_Submeshes, l_materials);
            }
        }
        public void FilterByMaterials(List<Mesh> l_Submeshes, List<Material> l_materials)
        {
            //filter per material
            List<Mesh> groupedMeshes = new List<Mesh>();
            List<Material> groupedMaterials = new List<Material>();
            // Since l_materials holds no duplicates, each pass finds only the material's own
            // index, so each material yields its own object. For example, materials Red and Blue
            // give objects named Red and Blue.
            foreach (Material material in l_materials)
            {
                for (int j = 0; j < l_materials.Count; j++)
                {
                    if (l_materials[j] == material)
                    {
                        if (!groupedMeshes.Contains(l_Submeshes[j]))
                        {
                            groupedMeshes.Add(l_Submeshes[j]);
                            groupedMaterials.Add(material);
                        }
                    }
                }
                Combine(groupedMeshes, groupedMaterials);
                groupedMeshes.Clear();
                groupedMaterials.Clear();
            }
        }
        /// <summary>
        /// Builds one GameObject from the per-material meshes. Submesh k of the result is input
        /// mesh k and is drawn with material k.
        /// </summary>
        public void Combine(List<Mesh> l_submeshes, List<Material> l_associatedMaterials)
        {
            string strName;
            if (m_mergeType == MergeType.simpleMerge || m_mergeType == MergeType.byName)
            {
                strName = m_generatedObjName;
            }
            else
            {
                strName = l_associatedMaterials[0].name;
            }

            List<CombineInstance> combineMeshList = new List<CombineInstance>();
            foreach (Mesh m in l_submeshes)
            { //For each Material Create a submesh of the combination of all Meshes with that Material.
                CombineInstance combine = new CombineInstance();
                combine.mesh = m;
                // Each input mesh has a single submesh after the merging combine, and its vertices
                // are already in the model's local space, hence index 0 and the identity
                // transform.
                combine.subMeshIndex = 0;
                combine.transform = Matrix4x4.identity;
                combineMeshList.Add(combine);
            }
            Mesh combinedMesh = new Mesh();
            // Passing false keeps one submesh per input, so the material array lines up.
            combinedMesh.CombineMeshes(combineMeshList.ToArray(), false);

            GameObject newGo = new GameObject();
            newGo.name = strName;
            Transform model = m_mergeParent != null ? m_mergeParent.transform : m_transformModel.transform;
            // The pose is set while the object has no parent, so these are world values. SetParent
            // keeps the world pose, leaving the result exactly over the object whose local space
            // the vertices use.
            newGo.transform.position = model.position;
            newGo.transform.rotation = model.rotation;
            newGo.transform.localScale = model.lossyScale;
            newGo.transform.SetParent(m_mergeParent != null ? m_mergeParent.transform : null);

            MeshCollider mc = newGo.AddComponent<MeshCollider>();
            MeshFilter mf = newGo.AddComponent<MeshFilter>();
            MeshRenderer mr = newGo.AddComponent<MeshRenderer>();
            mr.materials = l_associatedMaterials.ToArray();
            mf.sharedMesh = combinedMesh;
            mc.sharedMesh = combinedMesh;
            if (m_createPrefab)
            {
                // Path.GetFullPath resolves Assets against the process's current directory.
                if (!Directory.Exists(Path.GetFullPath("Assets") + Path.DirectorySeparatorChar + "3DModels/MergedMesh"))
                {
                    Directory.CreateDirectory(Path.GetFullPath("Assets") + Path.DirectorySeparatorChar + "3DModels/MergedMesh");
                }
            }
        }
        public static string GetTimestamp(DateTime value)
        {
            // Produces an underscore-prefixed stamp to the minute, with no colons or spaces.
            return value.ToString("_yyyy-MM-dd_HH-mm");
        }

        public void InitPopup()
        {
            if (objectManager != null && objectManager.CurrentTarget != null)
            {
                m_lastSelectedObject = objectManager.CurrentTarget.gameObject;
                // The true argument includes inactive children. Each entry is an object that owns
                // a mesh filter, which need not be the target itself.
                m_gameobjectSelected = objectManager.CurrentTarget.gameObject.GetComponentsInChildren<MeshFilter>(true).Select(x => x.gameObject).ToArray();
                if (m_gameobjectSelected != null)
                {
                    m_nbOfMeshesOfSelection = 0;
                    foreach (GameObject g in m_gameobjectSelected)
                    {
                        m_nbOfMeshesOfSelection += g.GetComponentsInChildren<MeshFilter>().Length;
                    }
                }
                // At least two meshes are needed for the count message; otherwise the prompt text
                // is shown.
                m_labelTextObjectToMerge = m_nbOfMeshesOfSelection >= 2 ? m_nbOfMeshesOfSelection.ToString() + " meshes to be merged" : "Select object(s) to be merged";
            }
        }
        public string GetObjectToMergeText()
        {
            return m_labelTextObjectToMerge;
        }

        public void SetMergingPaternName(string pValue)
        {
            m_mergingPatern = pValue;
        }

        public void SetMergeType(int pValue)
        {
            m_mergeType = (MergeType)pValue;
        }

        public void ProcessMerge()
        {
            // m_gameobjectSelected is null until InitPopup or UpdateSelectedObjText has run, so
            // one of them must be called first.
            if (m_gameobjectSelected.Length != 0)
            {
                Initialise(m_gameobjectSelected, m_mergeType);
            }
        }

        public void UpdateSelectedObjText()
        {
            // With no target, the selection becomes an empty array, so ProcessMerge does nothing.
            // A changed target rebuilds the selection, and an unchanged target keeps it.
            if (objectManager == null || objectManager.CurrentTarget == null)
            {
                m_labelTextObjectToMerge = "";
                m_lastSelectedObject = null;
                m_gameobjectSelected = new GameObject[0];
            }
            else if (m_lastSelectedObject != objectManager.CurrentTarget.gameObject)
            {
                InitPopup();
            }
        }
        public void ResetPopUp()
        {
            // Only the merge type is reset; the naming pattern and the selection are kept.
            m_mergeType = MergeType.simpleMerge;
        }

    }
}
