/*
 * Converts the snapshots module config to version 3 by editing it as an XmlDocument. The x, y, z
 * and w child elements of each snapshot's xTransform position and rotation become attributes, and
 * so does each snapshot's id. For 3D snapshots, the video texture params and UV strings are
 * written to a binary file under the module's VideoTexture folder, and a videoTextureFilePath
 * element pointing to that file is appended. The old video fields are then removed from every
 * snapshot, the document is saved over the original file, and the cached typed config is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Calnelix.SDK.Projects;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.io;
using Calnelix.SDK.Projects.Tools.Extensions;
using System.Globalization;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
	/// <summary>
	/// Upgrade for CalnelixPlayer new version. Links snapshots to VideoTexture folder
	/// </summary>
	public class UpgradeSnapshotsCalnelixPlayer :BaseUpgrade
	{

		public override bool CheckUpgrade()
		{
			return false;
		}
		public override void Upgrade()
		{
			// The typed config is used only to resolve module directories and relative paths; all
			// edits go through xmlDoc.
			ModuleSnapshotsConfigFile moduleSnapshots = this._project.GetConfigFor<ModuleSnapshotsConfigFile>() as ModuleSnapshotsConfigFile;
			string moduleSnapshotsPath = ModulesPathExtentions.GetConfigFileFor<ModuleSnapshotsConfigFile>(_project);
			XmlDocument xmlDoc = new XmlDocument();
			using (XmlTextReader rd = new XmlTextReader(moduleSnapshotsPath))
			{
				rd.Read();
				xmlDoc.Load(rd);
				rd.Close();
			}

			foreach (XmlElement position in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/position"))
			{
				XMLDocumentExtensions.MovePropertyToAtribute(position, "x");
				XMLDocumentExtensions.MovePropertyToAtribute(position, "y");
				XMLDocumentExtensions.MovePropertyToAtribute(position, "z");

				// Setting IsEmpty turns the element into an empty tag and drops any child content
				// it still has, leaving only the new attributes.
				position.IsEmpty = true;
			}
			foreach (XmlElement rotation in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/rotation"))
			{
				XMLDocumentExtensions.MovePropertyToAtribute(rotation, "x");
				XMLDocumentExtensions.MovePropertyToAtribute(rotation, "y");
				XMLDocumentExtensions.MovePropertyToAtribute(rotation, "z");
				XMLDocumentExtensions.MovePropertyToAtribute(rotation, "w");

				rotation.IsEmpty = true;
			}

			foreach (XmlElement xtransform in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/xTransform/toto"))
			{
				xtransform.ParentNode.RemoveChild(xtransform);
			}

			foreach (XmlElement snapshot in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML"))
			{
				XMLDocumentExtensions.MovePropertyToAtribute(snapshot, "id");
#region Videos upgrade

			}
			// The id must already be an attribute at this point (moved in the loop above), because
			// GetAttribute("id") supplies the VideoTexture file name.
			XmlNodeList snaps = xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML");
			if (!Directory.Exists(moduleSnapshots.GetModuleDirectory("VideoTexture")))
			{
				Directory.CreateDirectory(moduleSnapshots.GetModuleDirectory("VideoTexture"));
			}
			foreach (XmlElement snapshot in snaps)
			{
				// A snapshot with no snapshotType element makes this throw.
				if (snapshot.SelectSingleNode("snapshotType").InnerXml == "SNAPSHOT_3D")
				{
					String id = snapshot.GetAttribute("id");
					String uv1 = snapshot.SelectSingleNode("videoTextureUVString").InnerXml;
					String uv2 = snapshot.SelectSingleNode("videoTextureUV2String").InnerXml;

					// The UV strings hold floats separated by single spaces, e.g. "0 0.5 1 1"
					// gives four values. A double space produces an empty entry, and parsing that
					// entry throws.
					String[] uv1split = uv1.Split(new char[] { ' ' });
					String[] uv2split = uv2.Split(new char[] { ' ' });

					// Each child of videoTextureParams must contain exactly one integer.
					List<Int32> paramsList = snapshot.SelectSingleNode("videoTextureParams").ChildNodes.Cast<XmlNode>()
                        .Select(node => node.InnerText)
                        .Select(value => Int32.Parse(value))
                        .ToList();

					//Creating new VideoTexture file
					using (BinaryWriter b = new BinaryWriter(File.Create(moduleSnapshots.GetModuleDirectory(Path.Combine("VideoTexture", id)))))
					{
						// File layout: an Int32 count, that many Int32 params, then the uv1 floats
						// and the uv2 floats, which carry no count of their own. For example, 2
						// params and 4 + 4 UV values take 4 + 8 + 32 = 44 bytes.
						b.Write(paramsList.Count);
						foreach (int intValue in paramsList)
						{
							b.Write(intValue);
						}
						foreach (String floatValue in uv1split)
						{
							b.Write(float.Parse(floatValue, CultureInfo.InvariantCulture));
						}
						foreach (String floatValue in uv2split)
						{
							b.Write(float.Parse(floatValue, CultureInfo.InvariantCulture));
						}
						b.Close();
					}
					//Reference to this new file
					XmlNode videotexFile = xmlDoc.CreateNode(XmlNodeType.Element, "videoTextureFilePath", xmlDoc.NamespaceURI);
					// The stored path is project-local and relative to the module, matching the
					// file just written under the module's VideoTexture directory.
					videotexFile.SetOrAddAttribute("type", Configurations.Data.CalnelixPath.Type.PROJECT_LOCAL_PATH.ToString());
					videotexFile.SetOrAddAttribute("path", PathExtensions.CombinePaths(moduleSnapshots.GetRelativeModulePath(), "VideoTexture", id ));
					snapshot.AppendChild(videotexFile);
					
				}
			}

			//Removing old videoTexture fields
			foreach (XmlElement snapshot in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/videoTextureUVString"))
			{
				// These removals apply to every snapshot, including those that are not 3D and got
				// no video file.
				snapshot.ParentNode.RemoveChild(snapshot);
			}
			foreach (XmlElement snapshot in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/videoTextureUV2String"))
			{
				snapshot.ParentNode.RemoveChild(snapshot);
			}
			foreach (XmlElement snapshot in xmlDoc.SelectNodes("/ModuleSnapshotsConfigFile/snapshots/SnapshotXML/videoTextureParams"))
			{
				snapshot.ParentNode.RemoveChild(snapshot);
			}
#endregion
			// Version 3 marks the document as being in the new attribute-based layout.
			xmlDoc.SelectSingleNode("/ModuleSnapshotsConfigFile").SetOrAddAttribute("Version", "3");
			xmlDoc.Save(moduleSnapshotsPath);
			// The typed config loaded at the start reflects the old file, so it is unloaded after
			// the save.
			_project.UnLoadConfig<ModuleSnapshotsConfigFile>();
		}
	}
}
