namespace Calnelix.SDK.Projects.Upgrade.UpgradeRules
{
    /// <summary>
    /// HasUpgrade calls CheckUpgrade once and caches the answer. Priority defaults to 0. SetProject
    /// must run before HasUpgrade or Upgrade, since subclasses use _project.
    /// </summary>
    public abstract class BaseUpgrade : IProjetUpgradeRule
    {
        protected Project _project;

        bool _hasUpgrade;
        bool _check;

        public abstract bool CheckUpgrade();

        public bool HasUpgrade
        {
            get
            {
                if (!_check)
                {
                    _hasUpgrade = CheckUpgrade();
                    _check = true;
                }
                return _hasUpgrade;
            }
        }

        public virtual int Priority
        {
            get
            {
                return 0;
            }
        }

        public abstract void Upgrade();

        public void SetProject(Project project)
        {
            _project = project;
        }
    }
}
