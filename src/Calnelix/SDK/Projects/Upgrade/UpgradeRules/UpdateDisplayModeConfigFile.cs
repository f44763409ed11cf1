/*
 * Rewrites the module display mode configuration file into its version 2 layout in a single
 * Upgrade pass over one in-memory XmlDocument. It turns the single defaultDisplayMode value into
 * multipleDisplays, mainDisplay and secondaryDisplay, and turns multiple displays off for a
 * DESKTOP/DESKTOP pair. It removes obsolete flags and gathers the frame, stationary-manager and
 * projector settings into a ProjectorConfiguration element with a StationnaryManager child. The
 * file is saved once at the end, before UnLoadConfig is called, and CheckUpgrade always returns
 * false.
 */
using System.Xml;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Tools.Extensions;
using log4net;

namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    /// <summary>
    /// Classe mettant à jour la configuration de module pour du sender ou du receiver (ou les deux) version 1.1.0 to 1.2.0.
    /// </summary>
    internal class UpdateDisplayModeConfigFile : BaseUpgrade
    {
        protected static ILog _log = LogManager.GetLogger(typeof(UpdateDisplayModeConfigFile));


        public override bool CheckUpgrade()
        {
            return false;
        }

        public override void Upgrade()
        {
            string displayModeConfigPath = _project.GetConfigFileFor<ModuleDisplayModeConfigFile>();
            System.Xml.XmlDocument displayModeConfigDoc = new XmlDocument();

            using (XmlTextReader xmlReader = new XmlTextReader(displayModeConfigPath))
            {
                // Leaving the resolver null keeps the parser from fetching DTDs or external
                // entities referenced by the file.
                xmlReader.XmlResolver = null;
                xmlReader.Read();
                displayModeConfigDoc.Load(xmlReader);
                xmlReader.Close();
            }

            // -> "defaultDisplayMode" -> "multipleDisplays"/"mainDisplay"/"secondaryDisplay"
            XmlNode defaultDisplayMode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/defaultDisplayMode");
            // The translation runs only for files still in the old layout, where
            // defaultDisplayMode is a direct child of the root.
            if(defaultDisplayMode != null)
            {
                string multipleDisplays = "";
                string mainDisplayMode = "";
                string secondaryDisplayMode = "";
                // Single-screen modes give multipleDisplays "false", and the combined modes give
                // "true" with DESKTOP as the main display. For example, "DESKTOP_AND_PROJECTOR"
                // yields true, DESKTOP and PROJECTOR, while "PROJECTOR_ONLY" yields false,
                // PROJECTOR and DESKTOP. Any unlisted value is handled like "DESKTOP".
                switch (defaultDisplayMode.InnerText)
                {
                        case "DESKTOP":
                            multipleDisplays = "false";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "DESKTOP"; // no use, but needed by existing code base
                            break;
                        case "DESKTOP_AND_PROJECTOR":
                            multipleDisplays = "true";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "PROJECTOR"; 
                            break;
                        case "DESKTOP_AND_GLASSES_OPTICAL_SEE_THROUGH":
                            multipleDisplays = "true";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "GLASSES_OPTICAL_SEE_THROUGH"; 
                            break;
                        case "DESKTOP_AND_GLASSES_VIDEO_SEE_THROUGH":
                            multipleDisplays = "true";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "GLASSES_VIDEO_SEE_THROUGH";
                            break;
                        case "DESKTOP_AND_GLASSES_OPTICAL_VIDEO_SEE_THROUGH":
                            multipleDisplays = "true";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "GLASSES_OPTICAL_VIDEO_SEE_THROUGH"; 
                            break;
                        case "PROJECTOR_ONLY":
                            multipleDisplays = "false";
                            mainDisplayMode = "PROJECTOR";
                            secondaryDisplayMode = "DESKTOP"; // no use, but needed by existing code base
                            break;
                        default:
                            multipleDisplays = "false";
                            mainDisplayMode = "DESKTOP";
                            secondaryDisplayMode = "DESKTOP"; // no use, but needed by existing code base
                            break;
                }
                

                // create values if needed
                XmlNode multipleNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/multipleDisplays");
                XmlNode mainNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/mainDisplay");
                XmlNode secondaryNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/secondaryDisplay");

                // A node that already exists keeps its current text. Only missing nodes are
                // created, appended at the end of the root and filled with the value worked out
                // above.
                if(multipleNode == null)
                {
                    multipleNode = displayModeConfigDoc.CreateNode(XmlNodeType.Element, "multipleDisplays", displayModeConfigDoc.NamespaceURI);
                    displayModeConfigDoc.DocumentElement.AppendChild(multipleNode);
                    multipleNode.InnerText = multipleDisplays;
                }

                if(mainNode == null)
                {
                    mainNode = displayModeConfigDoc.CreateNode(XmlNodeType.Element, "mainDisplay", displayModeConfigDoc.NamespaceURI);
                    displayModeConfigDoc.DocumentElement.AppendChild(mainNode);
                    mainNode.InnerText = mainDisplayMode;
                }

                if(secondaryNode == null)
                {
                    secondaryNode = displayModeConfigDoc.CreateNode(XmlNodeType.Element, "secondaryDisplay", displayModeConfigDoc.NamespaceURI);
                    displayModeConfigDoc.DocumentElement.AppendChild(secondaryNode);
                    secondaryNode.InnerText = secondaryDisplayMode;
                }

                // The old element is dropped only after its value has been copied into the three
                // new nodes.
                displayModeConfigDoc.DocumentElement.RemoveChild(defaultDisplayMode);
            }

            // case of multipleDisplays = true but with DESKTOP/DESKTOP configuration, change multipleDisplay to false instead
            string mainDisplay = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/mainDisplay").InnerText;
            string secondaryDisplay = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/secondaryDisplay").InnerText;
            string multipleDisplay = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/multipleDisplays").InnerText;
            // This can only happen when the file already had these nodes, because the switch never
            // pairs "true" with DESKTOP/DESKTOP. For example, main DESKTOP, secondary DESKTOP and
            // multiple "true" ends with multiple "false".
            if (mainDisplay == secondaryDisplay && mainDisplay == "DESKTOP" && multipleDisplay == "true")
            {
                displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/multipleDisplays").InnerText = "false";
            }

            // -> del "uiOnLeft", is used in assets module
            XmlNode uiOnLeft = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/uiOnLeft");
            // Each obsolete element is removed only when it is present, so a file that lacks some
            // of them is left unchanged for those.
            if (uiOnLeft != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(uiOnLeft);
            }
            // -> del "fullScreen" -> "Display" module is present for this role
            XmlNode fullscreenNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/fullScreen");
            if (fullscreenNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(fullscreenNode);
            }
            // -> del "enableTablet" -> tablet no longer handle in SDK 2.0.0
            XmlNode enableTabletNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableTablet");
            if (enableTabletNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(enableTabletNode);
            }
            // -> del "enableProjector" -> "ProjectorConfiguration" module is present for running this role
            XmlNode enableProjectorNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableProjector");
            if (enableProjectorNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(enableProjectorNode);
            }
            // -> del "enableGlass" -> glass are never used alone, and macro function will no more be used. Because a function cannot be diplayed on 2 screens
            XmlNode enableGlassNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableGlass");
            if (enableGlassNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(enableGlassNode);
            }
            // -> del "enableContoursAtStart" -> contours not used
            XmlNode contoursNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableContoursAtStart");
            if (contoursNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(contoursNode);
            }
            // -> del "activateBoundingBoxesConformity" -> bounding conformity not used
            XmlNode boundingBoxesNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/activateBoundingBoxesConformity");
            if (boundingBoxesNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(boundingBoxesNode);
            }

            XmlNode projectorNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/ProjectorConfiguration");
            // An existing ProjectorConfiguration element is reused. Otherwise an empty one is
            // appended to the root, ready to receive the attributes set below.
            if (projectorNode == null)
            {
                projectorNode = displayModeConfigDoc.CreateNode(XmlNodeType.Element, "ProjectorConfiguration", displayModeConfigDoc.NamespaceURI);

                displayModeConfigDoc.DocumentElement.AppendChild(projectorNode);
            }

            // -> del "enableFrameAtStart" -> ProjectorRenderSimpleAddon must be present to enable Frame
            XmlNode frameNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableFrameAtStart");
            //-> del "enableStationnaryManagerAtStart" -> ProjectorRenderSimpleAddon must be present to enable StationnaryManager
            XmlNode stationnaryNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/enableStationnaryManagerAtStart");
            // Both old values are read before their nodes are removed, and an absent node counts
            // as "false". For example, enableFrameAtStart with text "true" ends up as
            // EnableFrame="true".
            string enableFrameValue = (frameNode == null) ? "false" : frameNode.InnerText;
            string enableStationnaryManagerValue = (stationnaryNode == null) ? "false" : stationnaryNode.InnerText;
            if (frameNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(frameNode);
            }
            if (stationnaryNode != null)
            {
                displayModeConfigDoc.DocumentElement.RemoveChild(stationnaryNode);
            }
            // Only EnableFrame and EnableStationnaryManager carry values from the old file. The
            // other five attributes always receive the fixed values written here.
            projectorNode.SetOrAddAttribute("EnableFrame", enableFrameValue);
            projectorNode.SetOrAddAttribute("EnableStationnaryManager", enableStationnaryManagerValue);
            projectorNode.SetOrAddAttribute("EnableOcclusionTest", "false");//default is always false
            projectorNode.SetOrAddAttribute("EnableDistanceTest", "false"); //default is always false
            projectorNode.SetOrAddAttribute("ProjectorMinDist", "400");//default is always 400
            projectorNode.SetOrAddAttribute("ProjectorMaxDist", "2500");//default is always 2500
            projectorNode.SetOrAddAttribute("OcclusionEpsilon", "50");//default is always 50

            XmlNode stationnaryXmlNode = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/stationnaryManagerXml");
            // These defaults stay in place unless the old stationnaryManagerXml element supplies
            // its own attributes.
            string thresholdValue = "100";
            string delayValue = "0.3";
            if (stationnaryXmlNode != null)
            {
                // Each attribute is read independently. For example, threshold="150" with no delay
                // attribute gives 150 and 0.3.
                XmlAttributeCollection attributes = stationnaryXmlNode.Attributes;
                XmlNode thresholdNode = attributes.GetNamedItem("threshold");
                if (thresholdNode != null)
                {
                    thresholdValue = thresholdNode.InnerText;
                }
                XmlNode delayNode = attributes.GetNamedItem("delay");
                if (delayNode != null)
                {
                    delayValue = delayNode.InnerText;
                }
                // The old element is removed after both values have been read from it.
                displayModeConfigDoc.DocumentElement.RemoveChild(stationnaryXmlNode);
            }
            
            //-> add "ProjectorConfigurationXML" for Activity with a ProjectorRenderSimpleAddon
            XmlNode projSimpleAddons = displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile/ProjectorConfigurationXML/StationnaryManager");
            // When nothing matches this path, a new StationnaryManager element is created and
            // appended under the ProjectorConfiguration node found or created above.
            if (projSimpleAddons == null)
            {
                projSimpleAddons = displayModeConfigDoc.CreateNode(XmlNodeType.Element, "StationnaryManager", displayModeConfigDoc.NamespaceURI);
                projectorNode.AppendChild(projSimpleAddons);
            }

            // threshold and delay come from the old stationnaryManagerXml element or the defaults,
            // while distance is always set to 2000.
            projSimpleAddons.SetOrAddAttribute("threshold", thresholdValue);
            projSimpleAddons.SetOrAddAttribute("delay", delayValue);
            projSimpleAddons.SetOrAddAttribute("distance", "2000"); //previous default value

            // Stamps the root with Version "2" before saving the document back to the path it was
            // read from.
            displayModeConfigDoc.SelectSingleNode("/ModuleDisplayModeConfigFile").SetOrAddAttribute("Version", "2");
            displayModeConfigDoc.Save(displayModeConfigPath);
            _log.Info("Upgrade DisplayMode applied on project " + _project.RootFolderName);
            _project.UnLoadConfig<ModuleDisplayModeConfigFile>();
        }
    }
}
