/*
 * Marker shapes CIRCLE, SQUARE and ARROW, valued 0 to 2.
 */
namespace Calnelix.SDK.Projects.ConfigurationItem.Data.ContentElements
{
    public enum MarkerShape { CIRCLE, SQUARE, ARROW }
}
