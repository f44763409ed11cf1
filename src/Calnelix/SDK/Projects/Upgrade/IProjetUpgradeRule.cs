/*
 * Project upgrade rule: takes a project through SetProject, reports HasUpgrade, performs Upgrade
 * and exposes an integer Priority.
 */
namespace Calnelix.SDK.Projects.Upgrade
{
    public interface IProjetUpgradeRule
    {
        int Priority { get; }

        void SetProject(Project project);

        bool HasUpgrade { get; }

        void Upgrade();
    }
}
