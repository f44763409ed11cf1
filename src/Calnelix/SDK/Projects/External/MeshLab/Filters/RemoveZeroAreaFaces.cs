/*
 * Member-less IMeshLabFilter that carries only its FilterName attribute value.
 */
using Calnelix.SDK.Projects.External.MeshLab.Core;

namespace Calnelix.SDK.Projects.External.MeshLab.Filters
{
    [FilterName("Remove Zero Area Faces")]
    public class RemoveZeroAreaFaces : IMeshLabFilter { }
}
