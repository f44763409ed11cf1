/*
 * Finds each concrete IProjetUpgradeRule type not in the ignore list and creates it through its
 * parameterless constructor. It hands each rule the project, keeps only rules whose HasUpgrade is
 * true, and orders them by ascending Priority. This discovery runs once, in the constructor.
 * UpgradeProject then runs the kept rules in that order and clears HasUpgrade, so a second call
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calnelix.SDK.Projects.Tools.Extensions;

namespace Calnelix.SDK.Projects.Upgrade
{
	public class ProjectUpgrader : IDisposable
	{
		public readonly Project Project;

		List<Type> _ignoreRules;

		List<IProjetUpgradeRule> _upgraders;

		List<IProjetUpgradeRule> _trackingUpgraders;

		public ProjectUpgrader(Project project, List<Type> ignoreRules = null)
		{
			Project = project;

			_ignoreRules = ignoreRules;

			if (_ignoreRules == null) {
				_ignoreRules = new List<Type>();
			}

			check();
		}

		public bool HasUpgrade { get; private set; }

		public bool HasTrackingUpgrade { get; private set; }

		private void check()
		{
			if (_upgraders == null) {

			  var u=  TypesHelper.ImplementsConcrete<IProjetUpgradeRule>().Where(t => !_ignoreRules.Contains(t)).Select(x => Activator.CreateInstance(x) as IProjetUpgradeRule)
				  .ToList();
				  
				  u.ForEach(x => x.SetProject(Project));
				  
				  u = u.Where(x => x.HasUpgrade).ToList();

				// OrderBy is stable, so rules with equal Priority keep their discovery order.
				_upgraders = u.OrderBy(r => r.Priority).ToList();

				HasUpgrade = _upgraders.Any();
				HasTrackingUpgrade = false;
			}
		}

		public void UpgradeProject()
		{
			if (HasUpgrade) {
				_upgraders.ForEach(u => u.Upgrade());
				HasUpgrade = false;
			}
		}

		public void UpgradeTracking()
		{
			if (HasTrackingUpgrade) {
				_trackingUpgraders.ForEach(u => u.Upgrade());

				HasTrackingUpgrade = false;
			}
		}

		public void IgnoreTracking()
		{
			HasTrackingUpgrade = false;
		}

		public void Dispose()
		{

			if (!_upgraders.IsNullOrEmpty()) {
				_upgraders.Clear();
			}

			if (!_trackingUpgraders.IsNullOrEmpty()) {
				_trackingUpgraders.Clear();
			}
		}
	}
}
