/*
 * Copies an old project into a fresh folder, upgrades it, reloads it and checks what each upgrade
 * step left behind. The upgrader is disposed before the reload, so the project is read again only
 * after the upgrade has finished with it. The checks fall into two groups. The 2.3 step regroups
 * the tracking, job card, display and addon settings in the project's own config files. The 2.4
 * step moves the job's data into an item that is found by a scan and then deleted.
 */
using System;
using System.IO;
using System.Linq;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.ConfigurationItem;
using Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data.Actions;
using Calnelix.SDK.Projects.Configurations.Data.References;
using Calnelix.SDK.Projects.Tools;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.SDK.Projects.Upgrade;
using Xunit;

namespace Tests.Calnelix
{
    public class UpgradeTests
    {
        [Fact]
        public void ProjectSavedByPlayer22IsUpgradedTo24()
        {
            // The copy is upgraded in place, so the shared OldProject data stays at its old
            // version for every run.
            var dir = Path.Combine(Host.NewDir(), "OldPlant");
            PathExtensions.DirectoryCopy(Host.Data("OldProject"), dir);
            var old = Project.Load(dir);
            // The ID is read before the upgrade because the upgraded project must carry a
            // different one.
            var oldId = old.Infos.ID;
            using (var upgrader = new ProjectUpgrader(old))
            {
                Assert.True(upgrader.HasUpgrade);
                upgrader.UpgradeProject();
            }

            var project = Project.Load(dir);
            Assert.Equal(new Version(2, 4, 0, 0), project.Infos.CalnelixPlayerVersion);
            Assert.NotEqual(oldId, project.Infos.ID);
            // A fresh upgrader over the reloaded project must report no further upgrade.
            Assert.False(new ProjectUpgrader(project).HasUpgrade);

            // 2.3: the flat tracking settings are regrouped and one tracking object is made.
            var tracking = project.GetConfigFor<ModuleTrackingConfigFile>();
            var model = tracking.Tracking.Objects.Single();
            Assert.Equal("Resources/Engine.stl", model.ObjectPath);
            Assert.Equal("Resources/engine", model.LastUsedLearning);
            // The tracking object's marker refers by ID to the only marker definition in the same
            // config file.
            Assert.Equal(tracking.Markers.MarkerDefinitions.Single().ID, model.Marker.Id);
            Assert.True(tracking.Learning.EnableOnlineLearning);
            Assert.Equal(0.5, tracking.Learning.ConfianceThreshold);
            Assert.Equal(new[] { 0, 1, 2 }, tracking.Pyramidal.Levels);
            Assert.Equal(30u, tracking.Matching.EdgeSearchSize);
            Assert.Equal(50, tracking.Matching.CannyThreshold.Low);
            var video = tracking.VideoSource.VideoSourceVideoFiles.Single();
            // Path.Combine builds the expected value, so the separator matches the platform the
            // test runs on.
            Assert.Equal(Path.Combine("FenranexVideoData", "clip.avi"), video.VideoFilePath);
            Assert.Equal(30, video.FPS);

            // 2.3: old action types are renamed, parts get ids and the standard control class.
            var view = project.GetConfigFor<ModuleJobCardsConfigFile>().JobCardConfig.JobCards.Single();
            // The job card links to the new tracking object by its ID, across two config files.
            Assert.Equal(model.Id, view.Tracking.Id);
            Assert.IsType<ActionDIFLoadingXML>(view.Actions[0]);
            // The second action must be the asset bundle type, flagged as a conformity check.
            Assert.True(((ActionAssetBundleLoadingXML)view.Actions[1]).IsConformityCheckAction);
            Assert.Equal(@"..\CADImport\cover.dif", view.Actions[0].CADPath.path);
            var part = view.Actions[0].Parts.Single();
            // ID and Name are compared in one array: the new ID is "bolt1" while the name is
            // "Bolt_1".
            Assert.Equal(new[] { "bolt1", "Bolt_1" }, new[] { part.ID, part.Name });
            // The standard control class added to the job cards config holds four values.
            Assert.Equal(4, project.GetConfigFor<ModuleJobCardsConfigFile>().ControlsDefinition.ControlsClass.Single().Values.Count);

            var display = project.GetConfigFor<ModuleDisplayModeConfigFile>();
            Assert.True(display.MultipleDisplays);
            Assert.Equal(new[] { "DESKTOP", "PROJECTOR" }, new[] { display.MainDisplay, display.SecondaryDisplay });
            // Each addon is reduced to "Type:HideMenu", so the order and the hide flag of both
            // addons are checked in one comparison.
            Assert.Equal(new[] { "AddonTracking:False", "AddonJobCards:True" }, project.GetConfigFor<AddonConfigFile>().Addons.Select(a => a.Type + ":" + a.HideMenu));

            // 2.4: the job's data moves to a new item of the project.
            var scaner = new ProjectScaner();
            // The copied project's parent folder is scanned as a project source, and the items
            // folder is scanned for instances.
            scaner.AddSource(Path.GetDirectoryName(dir), SourceType.Project);
            scaner.AddSource(CalnelixPaths.GetFolder(CalnelixFolders.Items), SourceType.Instance);
            scaner.ScanSource();
            // Single on both levels requires exactly one project with exactly one instance after
            // the scan.
            var item = scaner.Projects.Single().Instances.Single().Item;
            var cards = item.GetConfigFor<JobCardsItemXML>();
            Assert.Equal(1, cards.JobCardCurrentIndex);
            Assert.True(cards.EnableGlobalTrackingOcclusion);
            var card = cards.JobCards.Single();
            Assert.Equal(view.ID, card.ID);
            Assert.Equal(120u, card.WorkingTime);
            Assert.Equal("bolt1", item.GetConfigFor<ConformitiesItemXML>().Conformities.Controls.Single().PartId);
            var comments = item.GetConfigFor<CommentsItemXML>().Comments;
            Assert.Equal(new[] { "Torque checked", "All good" }, comments.Select(c => c.Content));
            // References store the job card ID as a string, hence the ToString before comparing.
            Assert.Equal(card.ID.ToString(), ((JobCardReference)comments[0].Reference).ID);
            var snapshot = item.GetConfigFor<SnapshotsItemXML>().Snapshots.Single();
            Assert.Equal(card.ID.ToString(), snapshot.Reference.ID);
            Assert.Equal(model.Id, snapshot.TrackingID);
            Assert.Equal(Path.Combine("Screenshots", "s1.png"), snapshot.ScreenshotPathWith3D);
            Assert.Equal(3, snapshot.Transform.position.z);
            Assert.Equal("Scan 42", item.GetConfigFor<MiscContentItemXML>().ScanData);
            Assert.Equal(MarkerShape.CIRCLE, item.GetConfigFor<MarkersItemXML>().Markers.Single().Shape);
            // The item lives in the items folder, outside the temporary project copy, so the test
            // removes it here.
            item.Delete();
        }
    }
}
