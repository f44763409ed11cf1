/*
 * Writes marker corner points to a file in the tracking module's Resources folder and registers
 * that file in the tracking configuration. A constructor picks a marker id and opens a
 * StreamWriter on Resources\cibles_<id><extension> under the module directory. Output counts as
 * legacy only when the extension is ".db". Callers then use WriteAllMarkers for the legacy
 * point-block format or WriteAllUcoMarkers for the YAML format. Both add a Marker definition
 * pointing at the relative file path unless one with the same id already exists. Dispose closes
 * the writer, adding a final separator line for legacy output. These methods change the
 * configuration only in memory.
 */
using Calnelix.SDK.Maths;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using Calnelix.SDK.Projects.Configurations; 
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Tracking;
using System.Linq;

namespace Calnelix.SDK.Projects.Markers
{
    public class WriteMarkersFiles : IDisposable
    {
        /// <summary>
        /// Open from construction until EndWriter, which sets it back to null.
        /// </summary>
        StreamWriter _writer;
        ModuleTrackingConfigFile _config;
        string _markersFilePath;
        /// <summary>
        /// The same id names the file and the Marker definition, and is linked to tracking objects.
        /// </summary>
        Guid _markerId;
        /// <summary>
        /// Checked only in EndWriter, to decide on the closing separator line.
        /// </summary>
        bool isLegacy = true;

        public WriteMarkersFiles(Project project, string extention = ".db")
        {
            _config = project.GetConfigFor<ModuleTrackingConfigFile>(true);
            _markerId = Guid.NewGuid();

            // Exact string comparison, so ".DB" or "db" count as non-legacy.
            if (extention != ".db")
            {
                isLegacy = false;
            }

            string moduleDirectory = _config.GetModuleDirectory(null);
            // Relative path kept in the config, for example "Resources\cibles_<guid>.db" with the
            // default extension.
            _markersFilePath = "Resources\\cibles_" + _markerId.ToString() + extention;

            string exportPath = Path.Combine(moduleDirectory, _markersFilePath);
            StartWriter(exportPath);
        }

        public WriteMarkersFiles(Project project, System.Guid trackingModelGuid, string extention = ".db")
        {
            _config = project.GetConfigFor<ModuleTrackingConfigFile>(true);
            // Reuses the marker id already linked to the tracking object with this guid, so
            // rewriting keeps the same file name and definition. Any null along the chain (no
            // tracking, no objects, no match or no marker) falls back to a new guid.
            _markerId = _config.Tracking?.Objects?.Find(t => t.Id == trackingModelGuid)?.Marker?.Id ?? Guid.NewGuid();

            if (extention != ".db")
            {
                isLegacy = false;
            }

            string moduleDirectory = _config.GetModuleDirectory(null);
            _markersFilePath = "Resources\\cibles_" + _markerId.ToString() + extention;

            string exportPath = Path.Combine(moduleDirectory, _markersFilePath);
            StartWriter(exportPath);
        }

        void StartWriter(string exportPath)
        {
            // Closes any earlier writer before replacing it.
            if (_writer != null)
            {
                _writer.Close();
                _writer.Dispose();
            }

            // Creates the file or overwrites an existing one; the Resources folder must already
            // exist.
            _writer = new StreamWriter(exportPath);
        }


        /// <summary>
        /// Writes eight points per marker and then registers the definition once. A second call on
        /// the same instance appends more points to the same file but adds no second definition.
        /// </summary>
        public void WriteAllMarkers(List<MarkerXML> markers, string name = "Marker")
        {
            foreach (MarkerXML marker in markers)
            {
                WriteMarker(marker);
            }

            if (_config.Markers == null)
            {
                _config.Markers = new MarkersConfiguration();
            }

            if (_config.Markers.MarkerDefinitions == null)
            {
                _config.Markers.MarkerDefinitions = new List<Marker>();
            }

            if (!_config.Markers.MarkerDefinitions.Exists(md => md.ID == _markerId))
            {
                _config.Markers.MarkerDefinitions.Add(new Marker() { Name = name, ID = _markerId, Path = _markersFilePath });
            }
        }

        public void WriteAllMarkers(Guid trackingModelGuid, List<MarkerXML> markers)
        {
            WriteAllMarkers(markers);

            // SingleOrDefault throws if several objects share the guid and returns null if none
            // match, and the next line needs a non-null result.
            var trackingObject = _config.Tracking.Objects.Where(i => i.Id == trackingModelGuid).SingleOrDefault();
            trackingObject.Marker = new IdAttribute<Guid>(_markerId);
        }


        /// <summary>
        /// Local-frame corners: an outer square of half-width 0.3911 and an inner one of 0.2789,
        /// both at height 0.55, before scaling.
        /// </summary>
        Vector3D[] _verts =
        {
            new Vector3D(0.3911f, 0.55f, -0.3911f),
            new Vector3D(-0.3911f, 0.55f, -0.3911f),
            new Vector3D(-0.3911f, 0.55f, 0.3911f),
            new Vector3D(0.3911f, 0.55f, 0.3911f),
            new Vector3D(0.2789f, 0.55f, -0.2789f),
            new Vector3D(-0.2789f,0.55f, -0.2789f),
            new Vector3D(-0.2789f, 0.55f, 0.2789f),
            new Vector3D(0.2789f, 0.55f, 0.2789f),
        };

        /// <summary>
        /// Write all points of a marker in the legacy file
        /// </summary>
        /// <param name="marker"></param>
        void WriteMarker(MarkerXML marker)
        {
            // write Points
            for (int i = 0; i < _verts.Length; i++)
            {
                // Each corner is scaled by marker.Scale, rotated, then moved to the marker's
                // position.
                Vector3D scaled = _verts[i];
                scaled = scaled.Scale(marker.Scale);
                Vector3D point = (marker.Rotation * scaled) + marker.Position;

                // X is negated, mirroring every point across the YZ plane before it is written.
                var newPoint = new Vector3D(-point.X, point.Y, point.Z);

                // i is zero-based here; WritePointMarker numbers points from 1.
                WritePointMarker(newPoint, i, marker.ID);
            }
        }

        /// <summary>
        /// Four corners of a square of half-width 0.5 at height 0.5, in the marker's local frame.
        /// </summary>
        Vector3D[] _ucoVerts =
        {
            
            new Vector3D(0.5f, 0.5f, -0.5f),
            new Vector3D(-0.5f, 0.5f, -0.5f),
            new Vector3D(-0.5f, 0.5f, 0.5f),
            new Vector3D(0.5f, 0.5f, 0.5f),
        };

        /// <summary>
        /// Write all markers in the YAML file
        /// </summary>
        /// <param name="markers"></param>
        /// <param name="name"></param>
        public void WriteAllUcoMarkers(List<MarkerXML> markers, int delta = 100, string name = "Marker")
        {
            // The header and marker count come before all marker blocks.
            _writer.WriteLine("%YAML:1.0");
            _writer.WriteLine(string.Format("nb_Markers : {0}", markers.Count));

            foreach (MarkerXML marker in markers)
            {
                WriteUcoMarker(marker, delta);
            }
            if (_config.Markers == null)
            {
                _config.Markers = new MarkersConfiguration();
            }

            if (_config.Markers.MarkerDefinitions == null)
            {
                _config.Markers.MarkerDefinitions = new List<Marker>();
            }

            if (!_config.Markers.MarkerDefinitions.Exists(md => md.ID == _markerId))
            {
                _config.Markers.MarkerDefinitions.Add(new Marker() { Name = name, ID = _markerId, Path = _markersFilePath });
            }
        }

        public void WriteAllUcoMarkers(System.Guid trackingModelGuid, List<MarkerXML> markers, int delta = 100)
        {
            WriteAllUcoMarkers(markers, delta);

            var trackingObject = _config.Tracking.Objects.Where(i => i.Id == trackingModelGuid).SingleOrDefault();
            trackingObject.Marker = new IdAttribute<Guid>(_markerId);


        }

        /// <summary>
        /// Write one marker in the YAML file
        /// </summary>
        /// <param name="marker"></param>
        void WriteUcoMarker(MarkerXML marker, int delta)
        {
            _writer.WriteLine(string.Format("#Marker_{0}", marker.ID));
            // The written id is the marker id minus delta; for example, marker 105 with the
            // default delta of 100 is written as "id_105 : 5".
            _writer.WriteLine(string.Format("id_{0} : {1}", marker.ID, marker.ID - delta));

            // write Points 
            List<string> list = new List<string>();
            // Uses the same scale, rotate, translate and X-flip steps as the legacy writer,
            // collecting twelve numbers.
            for (int i = 0; i < _ucoVerts.Length; i++)
            {
                Vector3D scaled = _ucoVerts[i];
                scaled = scaled.Scale(marker.Scale);
                Vector3D point = (marker.Rotation * scaled) + marker.Position;
                var newPoint = new Vector3D(-point.X, point.Y, point.Z);
                // The format strings use the invariant culture, so the decimal separator is always
                // a dot.
                list.Add(newPoint.X.ToString("0.00000", CultureInfo.InvariantCulture));
                list.Add(newPoint.Y.ToString("0.00000", CultureInfo.InvariantCulture));
                list.Add(newPoint.Z.ToString("0.00000", CultureInfo.InvariantCulture));
            }

            // All twelve numbers go on one line, as x y z for each corner in order.
            _writer.WriteLine(string.Format("corners_{0} : [{1}]", marker.ID, string.Join(", ", list.ToArray())));
            _writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "scale_{0} : [{1}, {2}, {3}]", marker.ID, marker.Scale.X, marker.Scale.Y, marker.Scale.Z));
        }

        void WritePointMarker(Vector3D point, int countPoint, int markerID)
        {
            _writer.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
            _writer.WriteLine("Object___________________________class lcvi::Point3D");
            // Zero-pads the marker id to two digits and adds the 1-based point index; for example,
            // marker 7 with index 0 gives "CIBLE07.1".
            _writer.WriteLine("Object ID : CIBLE" + markerID.ToString("00") + "." + (countPoint + 1).ToString());

            _writer.WriteLine("real 3D parameters :            Row(3)");

            // The same coordinates, rounded to two decimals, fill both parameter rows.
            _writer.WriteLine("{0} {1} {2}", point.X.ToString("0.00", CultureInfo.InvariantCulture), point.Y.ToString("0.00", CultureInfo.InvariantCulture), point.Z.ToString("0.00", CultureInfo.InvariantCulture));
            _writer.WriteLine("3D parameters :");
            _writer.WriteLine("{0} {1} {2}", point.X.ToString("0.00", CultureInfo.InvariantCulture), point.Y.ToString("0.00", CultureInfo.InvariantCulture), point.Z.ToString("0.00", CultureInfo.InvariantCulture));
            _writer.WriteLine("3D covariance :            Row(3) x Col(3)");

            // Covariance is written as zeros, and the observation list is left empty.
            _writer.WriteLine("0.00000000  0.00000000  0.00000000");
            _writer.WriteLine("0.00000000  0.00000000  0.00000000");
            _writer.WriteLine("0.00000000  0.00000000  0.00000000");
            _writer.WriteLine("2D observations list of sensor  0 :");
            _writer.WriteLine("-------------- BEGIN ---------------");
            _writer.WriteLine("--------------  END  ---------------");
        }

        void EndWriter()
        {
            // Only the legacy format gets the closing separator line.
            if (isLegacy)
            {
                _writer.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
            }
            _writer.Close();
            _writer.Dispose();
            // Setting the writer to null makes Dispose skip EndWriter on later calls.
            _writer = null;
        }

        public void Dispose()
        {
            if (_writer != null)
            {
                EndWriter();
            }
        }
    }
}
