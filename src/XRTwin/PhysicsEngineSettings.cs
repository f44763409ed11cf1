/*
 * Applies named presets of solver settings to the physics scene it was given, and exposes
 * contact-arrow size and contact monitoring. SetPresetValues picks a collision engine through
 * SetEngine, which sets the matching contact mode via CheckEngine and raises PhysicsEngineChanged,
 * then writes precision values. The DEFAULT and HAPTIC presets use the scene defaults instead.
 * Settings can be written to and read back from an XML file with one Scene element of attributes,
 * and the scene persistence folder can be deleted.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using RalmeTor.Core.Collision;
using RalmeTor.Core.Collision.Monitoring;

namespace XRTwin
{
	public class PhysicsEngineSettings
	{
        RalmeTor.Core.XdeScene m_xdeScene;
        RalmeTor.Core.Collision.XdeCollisionRuleSet m_xdeRules;
        XdeContactsDisplay m_xdeArrowDisplay;
        XdeCollisionGroupsMonitor m_monitor;

        /// <summary>
        /// An empty path, which is the starting value, makes import and export return without doing
        /// anything.
        /// </summary>
        string m_physicsFile = string.Empty;
        PhysicsEnginePreset m_current = PhysicsEnginePreset.ASSEMBLY;

        public enum PhysicsEnginePreset
        {
            DEFAULT,
            ASSEMBLY,
            INSERTION,
            ACCESSIBILITY,
            HUGE_SCENE,
            HAPTIC
        }

        public bool ShowContacts
        {
            get
            {
                // Without a monitor, contacts always read as hidden.
                return m_monitor != null ? m_monitor.enableMonitoring : false;
            }
            set
            {
                if (m_monitor != null)
                {
                    m_monitor.enableMonitoring = value;
                    // The flag and the asynchronous switch are both updated, so they stay in step.
                    m_monitor.EnableMonitoringAsync(value);
                }
            }
        }


        public float ContactArrowSize
        {
            get
            {
                // Without a display, the size reads as 0.
                return m_xdeArrowDisplay != null ? m_xdeArrowDisplay.scaleActive : 0;
            }
            set
            {
                if (m_xdeArrowDisplay != null)
                {
                    // One size is applied to the active, inactive and violated arrows alike.
                    m_xdeArrowDisplay.scaleActive = value;
                    m_xdeArrowDisplay.scaleInactive = value;
                    m_xdeArrowDisplay.scaleViolated = value;
                }
            }
        }

        public event System.Action PhysicsEngineChanged;

        public PhysicsEngineSettings(
            RalmeTor.Core.XdeScene p_xdeScene,
            XdeContactsDisplay p_arrowDisplay,
            XdeCollisionGroupsMonitor p_xdeCollisionGroupsMonitor,
            RalmeTor.Core.Collision.XdeCollisionRuleSet p_xdeCollisionRuleSet

            )
		{
            m_xdeScene = p_xdeScene;
			m_xdeArrowDisplay = p_arrowDisplay;
            m_monitor = p_xdeCollisionGroupsMonitor;
            m_xdeRules = p_xdeCollisionRuleSet;

            // This only records the preset name; the scene keeps its own values until
            // SetPresetValues is called.
            m_current = PhysicsEnginePreset.ASSEMBLY;
        }

        public string PersistenceFolder
        {
            get
            {
                // The path is built relative to the data folder; for example, data path
                // "C:/Proj/Assets" with subfolder "SceneA" gives
                // "C:/Proj/Assets/../.xde-persistence/SceneA".
                var l_scenePath = new StringBuilder();
                l_scenePath.Append(Application.dataPath);
                l_scenePath.Append("/../.xde-persistence/");
                l_scenePath.Append(m_xdeScene.PersistenceSceneSubFolder);
                return l_scenePath.ToString();
            }
        }

        public PhysicsEnginePreset GetPresetValues()
		{
			return m_current;
        }

		public void SetPresetValues(PhysicsEnginePreset p_preset)
		{
			// The preset is recorded before it is applied.
			m_current = p_preset;

            switch (p_preset)
            {
                // == Used by default (can be modified in the settings) ==
                case PhysicsEnginePreset.DEFAULT:
                // Any value outside the enum falls into this branch, giving engine 0 plus the
                // scene defaults.
                default:
                    {
                        // Every preset calls SetEngine first, so PhysicsEngineChanged listeners
                        // run before the values below are written.
                        SetEngine(0);
                        m_xdeScene.SetDefaultParameters();
                        break;
                    }
                // == To be used for general assembly ==
                case PhysicsEnginePreset.ASSEMBLY:
                    {
                        SetEngine(0);

                        //== Precison values ==
                        m_xdeScene.timeStep = 0.01;
                        m_xdeScene.LMDmax = 0.01;
                        m_xdeScene.angleTolerance = 0.05;
                        m_xdeScene.contactPenaltyStiffness = 50000;
                        m_xdeScene.ucRelaxationFactor = 1;
                        m_xdeScene.gaussSeidelTolerance = 0.0001;
                        m_xdeScene.gaussSeidelMinIter = 25;
                        m_xdeScene.gaussSeidelMaxIter = 200;
                        break;
                    }
                //== To be used for inserting solids into a container solid ==
                case PhysicsEnginePreset.INSERTION:
                    {
                        SetEngine(0);

                        //== Precison values ==
                        m_xdeScene.timeStep = 0.01;
                        // Compared with ASSEMBLY, INSERTION has a tolerance 100 times tighter
                        // (0.0001 vs 0.01), a tighter angle tolerance, relaxation 0, and 100 to
                        // 500 Gauss-Seidel iterations instead of 25 to 200.
                        m_xdeScene.LMDmax = 0.0001;
                        m_xdeScene.angleTolerance = 0.015;
                        m_xdeScene.contactPenaltyStiffness = 50000;
                        m_xdeScene.ucRelaxationFactor = 0;
                        m_xdeScene.gaussSeidelTolerance = 0.0001;
                        m_xdeScene.gaussSeidelMinIter = 100;
                        m_xdeScene.gaussSeidelMaxIter = 500;
                        break;
                    }
                // == To be used for putting a heavy solid on a floor solid ==
                case PhysicsEnginePreset.ACCESSIBILITY:
                    {
                        SetEngine(1);

                        //== Precison values ==
                        m_xdeScene.timeStep = 0.01;
                        m_xdeScene.LMDmax = 0.03;
                        m_xdeScene.angleTolerance = 0.05;
                        // Only this preset sets voxelSize; the other presets leave whatever value
                        // was there before.
                        m_xdeScene.voxelSize = 0.01;
                        m_xdeScene.contactPenaltyStiffness = 50000;
                        m_xdeScene.ucRelaxationFactor = 0;
                        m_xdeScene.gaussSeidelTolerance = 0.0001;
                        m_xdeScene.gaussSeidelMinIter = 25;
                        m_xdeScene.gaussSeidelMaxIter = 300;
                        break;
                    }
                // == To be used for big scenes, trees, etc. ==
                case PhysicsEnginePreset.HUGE_SCENE:
                    {
                        SetEngine(0);
                        //== Precison values ==
                        m_xdeScene.timeStep = 0.01;
                        // This matches ASSEMBLY except for a tolerance ten times looser (0.1).
                        m_xdeScene.LMDmax = 0.1;
                        m_xdeScene.angleTolerance = 0.05;
                        m_xdeScene.contactPenaltyStiffness = 50000;
                        m_xdeScene.ucRelaxationFactor = 1;
                        m_xdeScene.gaussSeidelTolerance = 0.0001;
                        m_xdeScene.gaussSeidelMinIter = 25;
                        m_xdeScene.gaussSeidelMaxIter = 200;
                        break;
                    }
                // == To be used for haptic interactions ==
                case PhysicsEnginePreset.HAPTIC:
                    {
                        SetEngine(1);
                        m_xdeScene.SetDefaultParameters();
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets the current collision engine.
        /// </summary>
        public void SetEngine(int p_engineType)
        {
            // The integer is cast to the solver enum without a range check; ImportSettingsFile
            // passes the file value straight through.
            m_xdeScene.engine = (xde_types.core.collision_solver)(p_engineType);
            CheckEngine();
            PhysicsEngineChanged?.Invoke();
        }

		public void CheckEngine()
		{
            // Non-smooth restitution with the LMD solver and penalty with every other one (as
            // XdeScene.SetDefaultParameters pairs them); run again after each engine change.
            m_xdeScene.contactMode = (m_xdeScene.engine == xde_types.core.collision_solver.LMD) ? xde_types.core.contact_restitution_mode.NON_SMOOTH : xde_types.core.contact_restitution_mode.PENALTY;
        }

		public void RemoveCompositePersistenceFolder()
		{
            string l_xdePathFolder = PersistenceFolder;

			if (!Directory.Exists(l_xdePathFolder)) { return; }

			// Deletes the folder and everything below it; a folder that does not exist is skipped.
			Directory.Delete(l_xdePathFolder, true);
        }

        #region XML Read/Write

        public void ImportSettingsFile()  {
			// Import requires a non-empty path to an existing file; otherwise it returns and the
			// scene keeps its values.
			if (m_physicsFile.Length == 0 || !File.Exists(m_physicsFile)) { return; }

            //Read from an XML file that has the settings for this model

            XmlDocument document = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            document.XmlResolver = null;
            document.Load(m_physicsFile);

            // Expects a root Settings element holding a Scene child; without Scene, only a warning
            // is logged and nothing is changed.
            XmlNode node = document.DocumentElement.SelectSingleNode("/Settings");
            var l_parameters = node["Scene"];

            if(l_parameters != null)
            {
                int l_engine = (int)m_xdeScene.engine;
                // int.TryParse writes 0 to its out value when parsing fails, so an unparsable
                // engine value selects engine 0, not the current engine.
                int.TryParse(l_parameters.Attributes["engine"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out l_engine);
                // The engine is applied before the other values are read, so PhysicsEngineChanged
                // fires before they are loaded.
                SetEngine(l_engine);
                
                // A value that fails to parse writes 0 into the scene field. Attributes with no ??
                // fallback must be present; contactPenaltyStiffness, gsMinIter and gsMaxIter
                // default to 50000, 100 and 300 when absent.
                double.TryParse(l_parameters.Attributes["timestep"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.timeStep);
                double.TryParse(l_parameters.Attributes["voxelSize"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.voxelSize);
                double.TryParse(l_parameters.Attributes["LMDmax"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.LMDmax);
                double.TryParse(l_parameters.Attributes["angleTolerance"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.angleTolerance);
                double.TryParse(l_parameters.Attributes["contactPenaltyStiffness"]?.Value ?? "50000", NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.contactPenaltyStiffness);
                double.TryParse(l_parameters.Attributes["relaxationFactor"].Value, NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.ucRelaxationFactor);
                int.TryParse(l_parameters.Attributes["gsMinIter"]?.Value ?? "100", NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.gaussSeidelMinIter);
                int.TryParse(l_parameters.Attributes["gsMaxIter"]?.Value ?? "300", NumberStyles.Number, CultureInfo.InvariantCulture.NumberFormat, out m_xdeScene.gaussSeidelMaxIter);

                // A missing persistenceFolder attribute sets the custom subfolder to null.
                m_xdeScene.persistenceSceneCustomSubFolder = l_parameters?.Attributes["persistenceFolder"]?.Value;
                return;
            }
            Debug.LogWarning("Node 'Scene' not found in the settings. Using default values");
            
        }

        public void ExportSettingsFile()
        {
			// Only an empty path is rejected; an existing file is overwritten.
			if (m_physicsFile.Length == 0) { return; }

            //Write from an XML file that has the settings for this model

            using (StreamWriter outputFile = new StreamWriter(m_physicsFile))
            {
                StringBuilder l_strBuilder = new StringBuilder();

                outputFile.WriteLine("<Settings>");

                // Writes a single line such as <Scene engine = "0" timestep = "0.01" .../>.
                // Numbers use the invariant culture, so the decimal point is always '.', which
                // matches the invariant parsing in ImportSettingsFile. The engine is written as
                // its integer value.
                l_strBuilder.Append("  <Scene")
                    .Append(" ").Append("engine").Append(" = \"" + ((int)m_xdeScene.engine).ToString() + "\"")
                    .Append(" ").Append("timestep").Append(" = \"" + m_xdeScene.timeStep.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("voxelSize").Append(" =\"" + m_xdeScene.voxelSize.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("LMDmax").Append(" =\"" + m_xdeScene.LMDmax.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("angleTolerance").Append(" =\"" + m_xdeScene.angleTolerance.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("contactPenaltyStiffness").Append(" =\"" + m_xdeScene.contactPenaltyStiffness.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("relaxationFactor").Append(" =\"" + m_xdeScene.ucRelaxationFactor.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("gsMinIter").Append(" =\"" + m_xdeScene.gaussSeidelMinIter.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("gsMaxIter").Append(" =\"" + m_xdeScene.gaussSeidelMaxIter.ToString(CultureInfo.InvariantCulture.NumberFormat) + "\"")
                    .Append(" ").Append("persistenceFolder").Append(" =\"" + m_xdeScene.persistenceSceneCustomSubFolder + "\"")
                    .Append("/>");

                outputFile.WriteLine(l_strBuilder.ToString());

                outputFile.WriteLine("</Settings>");
            }
        }

        #endregion
    }
}
