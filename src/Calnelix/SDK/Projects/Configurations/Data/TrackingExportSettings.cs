namespace Calnelix.SDK.Projects.Configurations.Data
{
    /// <summary>
    /// These are the triangle and vertex counts of the tracking model and the target size for
    /// decimation.
    /// </summary>
    [System.Serializable]
    public class TrackingExportSettings
    {

        public TrackingExportSettings()
        {
        }

        /// <summary>
        /// Number of triangles of the tracking model
        /// </summary>
        
        [System.Xml.Serialization.XmlAttribute]
        public int TrackingModelNumberOfTriangles { get; set; }

        /// <summary>
        /// used as internal field to read model infos
        /// </summary>
        
        [System.Xml.Serialization.XmlAttribute]
        public int TrackingModelNumberOfVertices { get; set; }

        /// <summary>
        /// Target number of triangles for decimation
        /// </summary>
        
        [System.Xml.Serialization.XmlAttribute]
        public int DecimationTargetNumberOfTriangles { get; set; } = 100000;

    }
}
