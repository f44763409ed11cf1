/*
 * Turns imported point-cloud files into point-cloud entities and rebuilds them from saved
 * behaviours. A loader registered through RegisterLoader raises FileLoaded, and
 * OnPointCloudImported then builds a GameObject under Source carrying the octree server, collider
 * and appearance components. It wraps that object in an entity inside a multi-creation operation
 * and sets its point budget. Saved paths are redirected to AssetPath by file name, and pasting
 * handles appearance and point-budget values itself.
 */
using GARTATRO.RuntimeEditor;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using xde.unity;
using cysario.unity;
namespace XRTwin.Data
{
    public class PointCloudEntityManager : EntityManager<PointCloudEntity>
    {
        /// <summary>
        /// The point budget given to every cloud created by import, four million points.
        /// </summary>
        private const int POINT_BUDGET = 4000000;
        private PointCloudHandler m_pointCloudHandlerCopy;
        private PCAppearanceHandler m_pcAppearanceHandlerCopy;

        public PointCloudEntityManager(string p_iconName, XRModelConfiguration p_xrModelConfiguration) : base(p_iconName, p_xrModelConfiguration, 50)
        {

        }

        public override void RegisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded += OnPointCloudImported;
        }

        public override void UnregisterLoader(IResourceLoader p_resourceLoader)
        {
            p_resourceLoader.FileLoaded -= OnPointCloudImported;
        }

        protected override PointCloudEntity CreateEntityFromData(List<Behaviour> p_data)
        {
            // The stored path is rewritten in place to the file name under AssetPath, so a saved
            // cloud is looked up in the asset folder whatever directory it was saved from.
            var l_behaviour = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.POINTCLOUD) as PointCloudBehaviour;
            l_behaviour.path = Path.Combine(AssetPath, Path.GetFileName(l_behaviour.path));

            PointCloudEntity l_entity = new PointCloudEntity(this);
            l_entity.CopyFeature(p_data);

            return l_entity;
        }

        protected override void PasteValue(ContextMenuItem<EntityManager<PointCloudEntity>.CopyDataHolder> p_item, Behaviour p_storedBehaviour)
        {
            // Nothing is pasted, not even through the base, when the target entity is not a point
            // cloud.
            if (p_item.Context.Entity is PointCloudEntity l_pointCloudEntity)
            {
                switch (p_item.Context.Feature)
                {
                    case Feature.APPEARANCE:
                        if (p_storedBehaviour is PCAppearanceBehaviour)
                        {
                            PCAppearanceBehaviour l_behaviour = (PCAppearanceBehaviour)p_storedBehaviour;

                            // The stored appearance is copied into the entity's handler, and the
                            // data update is reported only when the stored type matches.
                            l_pointCloudEntity.PCAppearanceHandler.CopyBehaviour(l_behaviour);
                            this.OnEntitiesDataUpdated(p_item.Context.Entity as PointCloudEntity);
                        }
                        break;
                    case Feature.POINTCLOUD:
                        PointCloudBehaviour l_pcBehaviour = p_storedBehaviour as PointCloudBehaviour;
                        if (l_pcBehaviour is not null)
                        {
                            // From a stored point-cloud behaviour only the point budget is copied.
                            // A stored behaviour of another type is ignored.
                            l_pointCloudEntity.PointCloudHandler.PointBudget = l_pcBehaviour.pointBudjet;
                            this.OnEntitiesDataUpdated(p_item.Context.Entity as PointCloudEntity);
                        }
                        break;
                    default:
                        base.PasteValue(p_item, p_storedBehaviour);
                        break;
                }
            }
        }

        protected override PointCloudEntity CreateEntityFromScenePart(GameObject p_scenePart)
        {
            PointCloudEntity l_entity = new PointCloudEntity(this);
            l_entity.BindScenePart(p_scenePart);

            return l_entity;
        }

        protected override PointCloudEntity CreateEntityForceId(List<Behaviour> p_data, int p_id)
        {
            var l_behaviour = p_data.FirstOrDefault(p_behaviour => p_behaviour.Feature == Feature.POINTCLOUD) as PointCloudBehaviour;
            l_behaviour.path = Path.Combine(AssetPath, Path.GetFileName(l_behaviour.path));

            PointCloudEntity l_entity = new PointCloudEntity(this, p_id);
            l_entity.CopyFeature(p_data);
            return l_entity;
        }

        private void OnPointCloudImported(IResourceLoader p_resourceLoader)
        {
            if (p_resourceLoader is not PointCloudLoader l_pclLoader)
            {
                return;
            }

            BeginOperation(EntityOperation.MULTI_CREATION);
            // The entity is named after the source file without its extension, while its data is
            // read from the imported file's name under AssetPath. For a source file hall.ply, the
            // name is hall.
            CreateEntity(Path.GetFileNameWithoutExtension(l_pclLoader.SourceFilePath), l_pclLoader.ImportedFilePath);

            EndOperation();

            // Cleanup runs only after the operation has closed.
            l_pclLoader.CleanUp();
        }

        private void CreateEntity(string p_name, string p_path)
        {
            //définis le nouveau chemin d'accés pour l'image
            string l_path = Path.Combine(AssetPath, Path.GetFileName(p_path));

            GameObject l_pcl = CreatePCLGameObject(p_name, l_path);
            PointCloudEntity l_pclEntity = CreateEntity(l_pcl) as PointCloudEntity;
            // The budget is set after the base CreateEntity returns, and the entity is then added
            // to the running operation's selection.
            l_pclEntity.PointCloudHandler.PointBudget = POINT_BUDGET;
            l_pclEntity.Path = l_path;
            m_creation.Selected.Add(l_pclEntity);
        }

        GameObject CreatePCLGameObject(string p_name, string p_path)
        {
            GameObject l_protoPCL = new GameObject(p_name);
            l_protoPCL.transform.SetParent(Source);

            OctopclTreeServer l_pclTree = l_protoPCL.AddComponent<OctopclTreeServer>();
            l_protoPCL.AddComponent<OctopclTreeCollider>();
            OctopclAbstractAppearance l_pclAppearance = l_protoPCL.GetComponent<OctopclAppearance>();

            // The file path and the RGB colour mode are set before Initialize and LoadFile run,
            // and the material is refreshed only after the file has loaded.
            l_pclTree.filePath = p_path;
            l_pclAppearance.colors = Colors.RGB;
            l_pclTree.Initialize();
            l_pclTree.LoadFile();
            l_pclAppearance.UpdateMaterial();

            return l_protoPCL;
        }
    }
}
