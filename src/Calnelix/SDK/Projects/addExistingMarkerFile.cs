using Calnelix.SDK.Projects.Configurations.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;

namespace Calnelix.SDK.Projects
{
    class addExistingMarkerFile
    {
        //Import a traking model's associated marker file in the project
        //Can also be used if marker file has moved since import in project
        public static void addExistingTrackingModelMarkerFile(Project project, string filePath, Guid trackingModelGuid)
        {
            //Get marker list folder from project
            var trackingConfigurations = project.GetConfigFor<ModuleTrackingConfigFile>();
            // Resources subfolder of this directory is where the marker file is copied to.
            string markerFolder = trackingConfigurations.GetModuleDirectory(null);
            if (File.Exists(filePath))
            {
                //Import associated marker into project
                //Retrieve imported file
                string importedMarkerFromPath = Path.GetFileName(filePath);
                //Create Id from givent file
                Guid markerId = new Guid(importedMarkerFromPath.Substring(importedMarkerFromPath.IndexOf("_") + 1, importedMarkerFromPath.LastIndexOf(".") - importedMarkerFromPath.IndexOf("_") - 1));
                //Copy from that file in project folder
                System.IO.File.Copy(filePath, Path.Combine(markerFolder, "Resources\\" + importedMarkerFromPath), true);
                if (trackingConfigurations.Markers == null)
                {
                    trackingConfigurations.Markers = new MarkersConfiguration();
                }
                if (trackingConfigurations.Markers.MarkerDefinitions == null)
                {
                    trackingConfigurations.Markers.MarkerDefinitions = new List<Marker>();
                }
                // The definition is added only once per marker ID, but the tracking object link
                // below is always overwritten.
                if(!trackingConfigurations.Markers.MarkerDefinitions.Exists(md => md.ID == markerId))
                {
                    //Linking associated marker with current model by adding to definitions
                    trackingConfigurations.Markers.MarkerDefinitions.Add(
                       new Marker
                       {
                           Name = "Marker", ID = markerId, Path = filePath
                       }
                   );
                }
                //Add the associated marker with current tracking Id if not already done
                var trackingObject = trackingConfigurations.Tracking.Objects.Where(i => i.Id == trackingModelGuid).SingleOrDefault();
                // Throws when no tracking object has the given ID, because SingleOrDefault then
                // returns null.
                trackingObject.Marker = new IdAttribute<Guid>(markerId);
            }
        }
    }
}
