/*
 * Coordinates loading a batch of files. Each path is matched to the first registered loader whose
 * glob patterns accept its file name, and unmatched paths are dropped. Loaders that need
 * configuration are configured one after another before any file loads. Loading then runs one
 * order at a time, each started by the previous loader's ImportEnded event. A single index walks
 * first the configuration list and then the order list, so it is reset to zero between the two
 * phases.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;
using System;


namespace XRTwin.Data
{
	public class MultiLoader
	{
		public IEnumerable<IResourceLoader> Loaders { get { return this.m_loaders; } }

		
		private readonly XRApplication            m_application;
		private readonly XRTwinProjectManager     m_project;
		private readonly WarningManager           m_warning;

		private readonly List<IResourceLoader>    m_loaders;
		private          IResourceLoader          m_current;

		/// <summary>
		/// Matched files in input order. m_requestConfiguration is the subset needing
		/// configuration, kept in the same order.
		/// </summary>
		private          LoadingOrder[]           m_orders;
		private          LoadingOrder[]           m_requestConfiguration;
		
		private          int                      m_index;

		
		private struct LoadingOrder
		{
			public string         filepath;
			public IResourceLoader loader;
		}

		
		/// <summary>
		/// Moving the ImportEnded subscription on each change keeps OnLoaderEnded attached to one
		/// loader at a time, so only the active loader advances the queue. Reassigning the same
		/// loader unsubscribes and then resubscribes, leaving a single handler.
		/// </summary>
		private IResourceLoader CurrentLoader
		{
			get 
			{
				return this.m_current;
			}
			set 
			{
				if (this.m_current != null)
				{
					UnsubscribeImportEndedEvent(this.m_current, OnLoaderEnded);
				}
				this.m_current = value;
				if (this.m_current != null)
				{
					SubscribeImportEndedEvent(this.m_current, OnLoaderEnded);
				}
			}
		}
		

		public MultiLoader(XRApplication p_application, XRTwinProjectManager p_project) 
		{
			this.m_application = p_application;
			this.m_project     = p_project;

			this.m_warning     = new WarningManager(this.m_application);
			this.m_loaders     = new List<IResourceLoader>();
			this.m_current     = null;
			this.m_orders      = null;
			m_requestConfiguration = null;
			this.m_index       = 0;
		}

		public void RegisterLoader(IResourceLoader p_loader)
		{
			// ConfigurationDone stays subscribed for as long as the loader is registered, unlike
			// ImportEnded, which follows CurrentLoader.
			p_loader.ConfigurationDone += OnLoaderConfigured;
			this.m_loaders.Add(p_loader);
		}

		public void Clear()
		{
			foreach (var loader in this.m_loaders)
			{
				loader.ConfigurationDone -= OnLoaderConfigured;
			}
			this.m_loaders.Clear();
		}


		public void Load(string[] p_files)
		{
			this.m_orders = p_files.Select(p_file => new LoadingOrder
			{
				filepath = p_file,
				loader = SelectLoader(Path.GetFileName(p_file))
			}).Where(p_order => p_order.loader != null).ToArray();

			// For example, two files where one has an unknown extension yield one order. With zero
			// matches nothing runs and only a log line is written.
			if (!this.m_orders.Any())
			{
				Debug.Log("This file's type isn't supported");
				return;
			}
			
			this.m_requestConfiguration = this.m_orders.Where(p_order => p_order.loader.IsConfigurationRequired).ToArray();

			Debug.Log("Load  files :\n" + string.Join("\n", this.m_orders.Select(p_order => p_order.filepath)));
			
			RunConfiguration();
		}


		private IResourceLoader SelectLoader(string p_fileName)
		{
			foreach (var loader in this.m_loaders)
			{
				foreach (var format in loader.SupportedFormats)
				{
					// Turns a glob into an anchored, case-insensitive regex. For example, *.e57
					// escapes to \*\.e57 and becomes ^.*\.e57$, which matches Scan.E57. A ?
					// becomes a single-character wildcard.
					var pattern = "^" + Regex.Escape(format).Replace("\\*", ".*").Replace("\\?", ".") + "$";
					if (new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(p_fileName))
					{
						return loader;
					}
				}
			}
			return null;
		}


		/// <summary>
		/// The loader argument is ignored; progress comes only from the index. Example with three
		/// orders, two needing configuration: finishing the first configures the second, and
		/// finishing the second resets the index and executes order 0.
		/// </summary>
		private void OnLoaderConfigured(IResourceLoader p_loader)
		{
			this.m_index++;
			if (this.m_index < this.m_requestConfiguration.Length)
			{
				this.m_requestConfiguration[this.m_index].loader.Configure(this.m_requestConfiguration[this.m_index].filepath);
				return;
			}
			this.m_index = 0;

			ExecuteOrder(this.m_orders[this.m_index]);
		}

		/// <summary>
		/// After the last order, the index is left at the order count and nothing further starts.
		/// </summary>
		private void OnLoaderEnded(IResourceLoader p_loader)
		{
			this.m_index++;
			if (this.m_index < this.m_orders.Length)
			{
				ExecuteOrder(this.m_orders[this.m_index]);
			}
		}


		private void RunConfiguration()
		{
			this.m_index = 0;

			if (this.m_requestConfiguration.Length != 0)
			{
				this.m_requestConfiguration[this.m_index].loader.Configure(this.m_requestConfiguration[this.m_index].filepath);
				return;
			}
			
			ExecuteOrder(this.m_orders[this.m_index]);
		}

		private void ExecuteOrder(LoadingOrder p_order)
		{
			// The loader is made current before Load so its ImportEnded handler is attached before
			// the load can finish.
			this.CurrentLoader = p_order.loader;
			this.CurrentLoader.Load(p_order.filepath, this.m_project.CurrentProject.AssetsPath);
		}

		private void DisplayError(ResourceError p_error)
		{
			this.m_warning.OpenWarningDialog(this.m_application.IconLibrary.FetchDialog("warning").icon, p_error.title, p_error.message, p_error.contents);
		}


		private void SubscribeImportStartedEvent(IResourceLoader p_resourceLoader, Action<IResourceLoader> p_action)
		{
			p_resourceLoader.ImportStarted += p_action;
		}

		private void SubscribeImportEndedEvent(IResourceLoader p_resourceLoader, Action<IResourceLoader> p_action)
		{
			p_resourceLoader.ImportEnded += p_action;
		}

		private void SubscribeProgressEvent(IResourceLoader p_resourceLoader, Action<float> p_action)
		{
			p_resourceLoader.ProgressUpdated += p_action;
		}

		private void UnsubscribeImportStartedEvent(IResourceLoader p_resourceLoader, Action<IResourceLoader> p_action)
		{
			p_resourceLoader.ImportStarted -= p_action;
		}

		private void UnsubscribeImportEndedEvent(IResourceLoader p_resourceLoader, Action<IResourceLoader> p_action)
		{
			p_resourceLoader.ImportEnded -= p_action;
		}

		private void UnsubscribeProgressEvent(IResourceLoader p_resourceLoader, Action<float> p_action)
		{
			p_resourceLoader.ProgressUpdated -= p_action;
		}
	}
}
