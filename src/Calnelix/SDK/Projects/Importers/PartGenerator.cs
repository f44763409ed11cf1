/*
 * Creates PartXML entries bound to a control class and makes sure that class exists in the
 * job-card configuration. When no class with the requested Id is found, it adds a four-value
 * "Standard Controls" class. The part is returned, not stored; the caller attaches it to an
 * action, and the class is persisted when the configuration is saved.
 */
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Configurations.Data;
using Calnelix.SDK.Projects.Configurations.Data.Controls;
using System.Collections.Generic;
using System.Linq;

namespace Calnelix.SDK.Projects.Importers
{
    public class PartGenerator
    {
        ModuleJobCardsConfigFile _jobsCardCfg;

        public PartGenerator(ModuleJobCardsConfigFile JobsCardCfg)
        {
            _jobsCardCfg = JobsCardCfg;
        }
        /// <summary>
        /// The class is looked up by Id with SingleOrDefault, which throws if two classes share it.
        /// Calling twice with Id 5 creates the class once, and both parts reference it.
        /// </summary>
        public PartXML CreatePartXML(string name, string id, int controlClassId,string displayName ="")
        {
            if (_jobsCardCfg.ControlsDefinition.ControlsClass == null)
            {
                _jobsCardCfg.ControlsDefinition.ControlsClass = new List<ControlClass>();
            }
            ControlClass controlClass = _jobsCardCfg.ControlsDefinition.ControlsClass.SingleOrDefault(r => { return r.Id == controlClassId; });

            PartXML part = new PartXML();

            part.Name = name;
            part.ID = id;
            part.ControlClassId = controlClassId;
            part.DisplayName = displayName;            
                        
            
            if(controlClass==null)
            {
                controlClass = new ControlClass();

                controlClass.Id = controlClassId;

                controlClass.Values = new List<ControlClassValue>();

                // Value Ids 0 to 3. VALID (3) is the valid value, MISTAKE (2) the invalid one and
                // UNCHECKED (0) the default.
                controlClass.Values.Add(new ControlClassValue { Id = 0, Name = "UNCHECKED", HexaColor = "#ffffffff" });
                controlClass.Values.Add(new ControlClassValue { Id = 1, Name = "MISSING", HexaColor = "#36acefff" });
                controlClass.Values.Add(new ControlClassValue { Id = 2, Name = "MISTAKE", HexaColor = "#ef6236ff" });
                controlClass.Values.Add(new ControlClassValue { Id = 3, Name = "VALID", HexaColor = "#b4ef36ff" });

                controlClass.ValidValueId = 3;
                controlClass.InvalidValueId = 2;
                controlClass.DefaultValueId = 0;

                controlClass.AutoControlClass = "";

                controlClass.Name = "Standard Controls";

                _jobsCardCfg.ControlsDefinition.ControlsClass.Add(controlClass);


            }

            return part;
        }
    }
}
