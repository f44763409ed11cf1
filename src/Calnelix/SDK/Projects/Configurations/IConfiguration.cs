namespace Calnelix.SDK.Projects.Configurations
{
    /// <summary>
    /// Marks a class whose file is placed by its RepositoryElementAttribute.
    /// </summary>
    public interface IConfiguration
    {
    }
}
