/*
 * Rebuilds the pose groups in poses.xml so that each group is tied to a part ID rather than to a
 * shared pose-set ID. The job cards config is read with LINQ to XML, and every part under each
 * view's actions is walked. Each part's posesXMLId is matched against the PosesXML entries in the
 * raw poses document, and their positions and rotations are copied into a PoseGroup whose
 * Reference is a PartReference for that part. The deserialized PosesConfig keeps its other
 * members, but its group list is rebuilt from scratch and then written back over poses.xml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calnelix.SDK.Projects.Configurations.Data.Poses;
using System.Xml.Linq;
using System.IO;
using Calnelix.SDK.Projects.Configurations.Data;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Configurations.Data.References;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using System.Collections;
using System.Globalization;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
	class FixPosesUpgrade : BaseUpgrade
	{
		public override bool CheckUpgrade()
		{
			return false;
		}

		public override void Upgrade()
		{
			XDocument jcDoc = XDocument.Load(_project.GetConfigFileFor<ModuleJobCardsConfigFile>());
			XElement jcElem = jcDoc.Root;
			ModuleJobCardsConfigFile moduleJobCardsConfigFile = _project.GetConfigFor<ModuleJobCardsConfigFile>() as ModuleJobCardsConfigFile;
			// poses.xml is found through the job cards module's own path resolution, so both
			// documents belong to the same module.
			String posesFile = moduleJobCardsConfigFile.getModulePath("poses.xml");
			XDocument posesDoc = XDocument.Load(posesFile);
			XElement posesElem = posesDoc.Root;

			// The same file is read twice: as raw XML (posesDoc) to get the old layout, and as a
			// PosesConfig object that is later saved.
			PosesConfig posesConfig = null;
			if (File.Exists(posesFile))
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(PosesConfig));
					using (StreamReader sr = new StreamReader(posesFile))
					{
						posesConfig = serializer.Deserialize(sr) as PosesConfig;
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Error while deserialize Poses : " + ex.Message);
				}
			}
			// Existing groups are discarded, so only groups rebuilt from the raw XML below are
			// saved.
			posesConfig.PosesGroup = new List<PoseGroup>();
			IEnumerable<XElement> allPoses = posesElem.Element("PosesGroup").Elements("PosesXML");
			foreach (XElement jobCardViewElem in jcElem.Element("jobCard").Element("views").Elements("JobCardViewXML"))
			{
				foreach (XElement actionBaseElem in jobCardViewElem.Element("actions").Elements("ActionBaseXML"))
				{
					foreach (XElement partElem in actionBaseElem.Element("parts").Elements("PartXML"))
					{
						// A part missing its ID or posesXMLId attribute makes Value throw, and the
						// upgrade stops before anything is written.
						String partId = partElem.Attribute("ID").Value;
						String posesId = partElem.Attribute("posesXMLId").Value;

						foreach (XElement poseElem in allPoses)
						{
							String posesXMLId = poseElem.Attribute("Id").Value;
							IEnumerable<XElement> poses = poseElem.Element("Poses").Elements("PoseXML");
							if (posesXMLId == posesId)
							{
								// Poses for a part ID that appears more than once are added to its
								// existing group. For example, part P1 used in two actions that
								// both point at a set of 2 poses ends up with 4 poses.
								PoseGroup posesGrp = posesConfig.PosesGroup.FirstOrDefault(pg => pg.Reference.ID == partId);
								PoseGroup posesGr = null;
								if (posesGrp != null)
									posesGr = posesGrp;
								else
								{
									posesGr = new PoseGroup();
									ItemReference ir = new PartReference { ID = partId };
									posesGr.Reference = ir;
									posesGr.Poses = new List<PoseXML>();
								}
								foreach (XElement pose in poses)
								{
									XElement position = pose.Element("Position");
									XElement rotation = pose.Element("Rotation");
									// The invariant culture makes "1.5" parse the same on every
									// locale. A missing Position, Rotation or coordinate attribute
									// throws.
									float xpos = float.Parse(position.Attribute("x").Value, CultureInfo.InvariantCulture.NumberFormat);
									float ypos = float.Parse(position.Attribute("y").Value, CultureInfo.InvariantCulture.NumberFormat);
									float zpos = float.Parse(position.Attribute("z").Value, CultureInfo.InvariantCulture.NumberFormat);
									float xrot = float.Parse(rotation.Attribute("x").Value, CultureInfo.InvariantCulture.NumberFormat);
									float yrot = float.Parse(rotation.Attribute("y").Value, CultureInfo.InvariantCulture.NumberFormat);
									float zrot = float.Parse(rotation.Attribute("z").Value, CultureInfo.InvariantCulture.NumberFormat);
									float wrot = float.Parse(rotation.Attribute("w").Value, CultureInfo.InvariantCulture.NumberFormat);

									Calnelix.SDK.Projects.Configurations.Data.Vector3XML pos = new Vector3XML(xpos, ypos, zpos);
									Calnelix.SDK.Projects.Configurations.Data.QuaternionXML rot = new QuaternionXML(xrot, yrot, zrot, wrot);
									posesGr.Poses.Add(new PoseXML(pos, rot));
								}
								// Only new groups are added here, because existing ones were
								// extended in place.
								if (posesGrp == null)
									posesConfig.PosesGroup.Add(posesGr);
							}
						}

					}
				}
			}
			try
			{
				// If the parent directory does not exist, nothing is saved and no error is raised.
				if (Directory.Exists(Directory.GetParent(posesFile).FullName))
				{
					// The extra types let the serializer write the PartReference stored in the
					// ItemReference-typed Reference.
					XmlSerializer serializer = new XmlSerializer(typeof(PosesConfig), GetSerializationExtraTypes());
					using (StreamWriter stWriter = new StreamWriter(posesFile))
					{
						serializer.Serialize(stWriter, posesConfig);
						return;
					}
				}
			}
			catch (Exception ex)
			{
				// Only the message of the inner exception is kept; its type and stack trace are
				// not.
				throw new Exception("Error while serialize Poses : " + ex.Message);
			}
		}

		private Type[] GetSerializationExtraTypes()
		{
			return new Type[] {
				typeof(ItemReference),
				typeof(JobCardReference),
				typeof(PartReference)
			};
		}
	}
}
