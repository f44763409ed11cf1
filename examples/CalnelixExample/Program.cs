using System;
using System.Collections.Generic;
using System.IO;
using Calnelix.SDK.CalnelixProject;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.Configurations;

/// <summary>
/// Creates a Calnelix project with a tracking model and a job card made from bracket.obj, saves it
/// as a .dpp archive in the folder given as argument (default: the current folder), loads it back
/// and prints what it holds. Run it under Mono with MONO_IOMAP=all, as the SDK uses Windows paths.
/// </summary>
static class Program
{
    static void Main(string[] args)
    {
        var here = AppDomain.CurrentDomain.BaseDirectory;
        var outDir = Path.GetFullPath(args.Length > 0 ? args[0] : ".");

        // What a host application does once: name itself and install the MeshLab tool it ships.
        CalnelixPaths.CurrentApplication = "CalnelixExample";
        var meshlab = Path.Combine(CalnelixPaths.GetFolder(CalnelixFolders.Tools), "MeshLab", "meshlabserver.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(meshlab));
        File.Copy(Path.Combine(here, "meshlabserver.exe"), meshlab, true);

        var mesh = Path.Combine(here, "bracket.obj");
        var project = CalnelixProject.CreateCalnelixProject("Bracket", null, "Drilling of the L bracket");
        var trackingId = Guid.NewGuid();
        project.AddTrackingObjectWithGuid(mesh, "bracket", trackingId);
        project.AddJobCard(new List<string> { mesh }, trackingId, "Drill the holes", false, "Two holes on the upper face");
        project.AddVideoRecording();
        project.EnableFrame(true);
        project.Save("Bracket.dpp", outDir);

        var archive = Path.Combine(outDir, "Bracket.dpp");
        var loaded = CalnelixProject.LoadCalnelixProject(archive);
        Console.WriteLine("Saved {0} ({1} bytes), loaded back from {2}", archive, new FileInfo(archive).Length, loaded.GetCalnelixProjectWorkingDirectoryPath());
        var infos = loaded.GetInfos();
        Console.WriteLine("Project: {0} - {1} (ID {2})", infos, infos.Description, infos.ID);
        foreach (var model in loaded.GetTrackingModelsInfos())
        {
            var tracking = loaded.GetModuleTrackingConfig();
            Console.WriteLine("Tracking model {0}: {1} ({2} bytes), edgelets {3} ({4} lines)", model.Id, model.ObjectPath,
                new FileInfo(tracking.GetModuleDirectory(model.ObjectPath)).Length, model.EdgeletPath,
                File.ReadAllLines(tracking.GetModuleDirectory(model.EdgeletPath)).Length);
        }
        foreach (var view in loaded.GetModuleJobCardsConfigFile().JobCardConfig.JobCards)
        {
            Console.WriteLine("Job card {0}: \"{1}\" - {2}, tracking {3}", view.ID, view.Title, view.Description, view.Tracking.Id);
            foreach (var action in view.Actions)
                Console.WriteLine("  {0}: {1} (file present: {2})", action.GetType().Name, action.CADPath.path, File.Exists(action.CADPath.getAbsolutePath()));
        }
        foreach (var addon in loaded.GetConfigFor<AddonConfigFile>().Addons)
            Console.WriteLine("Addon: {0}", addon.Type);
        Console.WriteLine("Projector frame: {0}", loaded.GetConfigFor<ModuleDisplayModeConfigFile>().ProjectorConfiguration.EnableFrame);
    }
}
