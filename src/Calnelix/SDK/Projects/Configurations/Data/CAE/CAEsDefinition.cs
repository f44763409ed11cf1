/*
 * Holds the CAE list, written as a CAEs wrapper containing CAE elements.
 */
using System.Collections.Generic;

namespace Calnelix.SDK.Projects.Configurations.Data.CAE
{
    public class CAEsDefinition
    {
        public List<CAE> CAEs { get; set; } = new List<CAE>();
    }
}
