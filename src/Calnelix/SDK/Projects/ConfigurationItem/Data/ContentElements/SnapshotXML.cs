/*
 * A content element that records a snapshot: a tracking GUID attribute, two screenshot paths (with
 * and without 3D) and a transform.
 */
using Calnelix.SDK.Projects.Configurations.Data;
using System;
using System.Xml.Serialization;

namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public class SnapshotXML : ContentElement
    {
        [XmlAttribute]
        public Guid TrackingID { get; set; }
        public string ScreenshotPathWith3D { get; set; }
        public string ScreenshotPathWithout3D { get; set; }
        public TransformXML Transform { get; set; }
    }
}
