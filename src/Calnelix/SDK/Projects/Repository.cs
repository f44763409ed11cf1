/*
 * Keeps a project's configuration objects and reads and writes them as XML through a container.
 * The container is a zip archive or a folder, chosen by RepositoryType. Loaded configs are cached
 * per type in _repository. GetConfigFor creates the cache entry under _lock, then loads under that
 * entry's own lock, so one thread loads a given type while other types load in parallel. Save
 * first writes every loaded config into the container, then asks the container to persist itself.
 * Stream, file-copy and delete helpers also work through the same container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Calnelix.SDK.Projects.Attributes;
using Calnelix.SDK.Projects.Configurations;
using Calnelix.SDK.Projects.Containers;
using Calnelix.SDK.Projects.Exceptions;
using Calnelix.SDK.Projects.Tools.Extensions;
using Calnelix.SDK.Projects.Tools.io;
using log4net;

namespace Calnelix.SDK.Projects
{
	public class Repository
	{
		public const string DefaultConfigFileName = "config.xml";

		/// <summary>
		/// Log messages from this class appear under Project's logger name.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(Project));

		public Version Version;

		/// <summary>
		/// setContainer replaces this default; only the parameterless constructor keeps it.
		/// </summary>
		private IProjectContainer _container = new FileProjectContainer();

		private readonly XmlWriterSettings writerSettings = new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true };

		/// <summary>
		/// Guards the _repository dictionary only; each ConfigItem carries its own lock for loading
		/// its item.
		/// </summary>
		protected readonly object _lock = new object();

		/// <summary>
		/// An entry can exist with a null item while its config is still being loaded.
		/// </summary>
		protected readonly Dictionary<Type, ConfigItem> _repository = new Dictionary<Type, ConfigItem>();

		/// <summary>
		/// Formats as two-digit day, month and year, then 24-hour hours and minutes.
		/// </summary>
		private readonly string dateFormat = "{0:dd.MM.yy - HH:mm}";

		public Repository()
		{
		}

		/// <summary>
		/// InternalLoad's result is ignored here, so a path that can't be loaded is only logged and
		/// the object is still constructed.
		/// </summary>
		public Repository(string path)
		{
			InternalLoad(path);
		}

		/// <summary>
		/// No format detection here; any ProjectType other than ARCHIVE or FOLDER makes
		/// setContainer throw IOException.
		/// </summary>
		public Repository(RepositoryType projectType, string path)
		{
			ProjectType = projectType;
			setContainer(path);
		}

		public RepositoryType ProjectType { get; set; }

		/// <summary>
		/// Comes from the container, while SavingPath holds the path that was passed in.
		/// </summary>
		public string DirectoryProjectPath
		{
			get { return _container.WorkingPath; }
		}

		public string SavingPath { get; private set; }

		public string RootFolderName
		{
			get { return Path.GetFileName(DirectoryProjectPath); }
		}

		/// <summary>
		/// Throws if T lacks RepositoryElementAttribute, whose ModulePath becomes the config's
		/// path. When nothing is loaded and createIfInvalid is false, the fresh entry is removed
		/// again so a later call retries. A parse error from XmlDeserialize propagates as
		/// CalnelixException.
		/// </summary>
		public virtual T GetConfigFor<T>(bool createIfInvalid = true) where T : class, IConfigFile
		{
			ConfigItem configItem;
			var type = typeof(T);
			var attribute = AttributesExtension.GetAttribute<RepositoryElementAttribute>(type);
			if (attribute == null) {
				throw new Exception("Missing CalnelixProjectElementAttribute on " + type.Name);
			}

			lock (_lock) {
				if (!_repository.TryGetValue(type, out configItem)) {
					configItem = new ConfigItem(attribute.ModulePath);
					_repository.Add(type, configItem);
				}
			}

			// A second caller for the same type waits here, then finds item already set and skips
			// loading.
			lock (configItem.locking) {
				if (configItem.item == null) {
					var config = LoadOrCreateConfig<T>(configItem.Path, createIfInvalid);
					if (config == null) {
						// The removal runs under _lock, like every other access to the dictionary.
						lock (_lock) {
							_repository.Remove(type);
						}
						return null;
					}
					configItem.item = config;
				}
			}

			return configItem.item as T;
		}

		/// <summary>
		/// True for a cached type even if its item is still null; otherwise checks the container
		/// for the file at the type's relative config path.
		/// </summary>
		public bool HaveConfigFor(Type type)
		{
			lock (_lock) {
				if (_repository.ContainsKey(type)) {
					return true;
				}
				var relativePath = ModulesPathExtentions.GetRelativeConfigPath(type);
				return _container.FileExists(relativePath);
			}
		}

		public bool HaveConfigFor<T>() where T : class
		{
			return HaveConfigFor(typeof(T));
		}

		/// <summary>
		/// Returns null until GetConfigFor has created an entry for T; callers can lock the result
		/// to serialise with loading of that type.
		/// </summary>
		public object GetLockFor<T>() where T : class
		{
			ConfigItem configItem;
			var type = typeof(T);
			lock (_lock) {
				if (_repository.TryGetValue(type, out configItem)) {
					return configItem.locking;
				}
			}
			return null;
		}

		/// <summary>
		/// The archive extension check runs before the directory check; any failure is logged and
		/// reported as false rather than thrown.
		/// </summary>
		protected virtual bool InternalLoad(string basePath)
		{
			try {
				if (PathExtensions.HasExtension(basePath, CalnelixExtensions.OldCalnelixProject) || PathExtensions.HasExtension(basePath, CalnelixExtensions.CalnelixProject)) {
					ProjectType = RepositoryType.ARCHIVE;
				} else if (PathExtensions.IsDIrectory(basePath)) {
					ProjectType = RepositoryType.FOLDER;
				} else {
					throw new IOException("Unknown project format");
				}
				setContainer(basePath);
			} catch (Exception ex) {
				_log.Error("Can't load " + basePath, ex);
				return false;
			}
			return true;
		}

		/// <summary>
		/// ProjectType must be set before this call, since it picks the container class.
		/// </summary>
		private void setContainer(string path)
		{
			switch (ProjectType) {
				case RepositoryType.ARCHIVE:
					_container = new ZipProjectCotainer();
					break;
				case RepositoryType.FOLDER:
					_container = new FileProjectContainer();
					break;
				default:
					throw new IOException("Unknown project format");
			}
			_container.SetSourcePath(path);
			SavingPath = path;
		}

		/// <summary>
		/// _lock stays held for the whole loop, so GetConfigFor on other threads waits until every
		/// write ends; entries with a null item are skipped.
		/// </summary>
		public void SaveConfigs()
		{
			lock (_lock) {
				foreach (var configItem in _repository.Values) {
					SaveConfigItem(configItem);
				}
			}
		}

		/// <summary>
		/// Returns true whenever the type has an entry, even if its item is null and nothing was
		/// written.
		/// </summary>
		public bool SaveConfig(Type type)
		{
			lock (_lock) {
				ConfigItem configItem = null;
				if (_repository.TryGetValue(type, out configItem)) {
					SaveConfigItem(configItem);
					return true;
				}
			}
			return false;
		}

		public bool SaveConfig<T>()
		{
			return SaveConfig(typeof(T));
		}

		/// <summary>
		/// Copies the file into the type's module folder inside the container and returns the
		/// module path joined with name. Any error is logged and gives null.
		/// </summary>
		public string SaveFile(string sourcePath, string name, Type type)
		{
			try {
				var relativePath = Path.Combine(ModulesPathExtentions.GetRelativeModulePath(type), name);
				using (var source = File.OpenRead(sourcePath)) {
					using (var target = _container.GetWriteStream(relativePath)) {
						SteamExtentions.CopyStreamTo(source, target);
					}
				}
				return relativePath;
			} catch (Exception ex) {
				_log.Error("SaveFile failed", ex);
			}
			return null;
		}

		private void SaveConfigItem(ConfigItem configItem)
		{
			if (configItem.item != null) {
				XmlSerialize(configItem.item, configItem.Path);
			}
		}

		/// <summary>
		/// The configs go into the container before the container saves, so the saved project holds
		/// their current state.
		/// </summary>
		public virtual void Save(string path = null)
		{
			SaveConfigs();
			_container.Save(path);
		}

		/// <summary>
		/// Serialises by the runtime type, so fields of derived config classes are written too;
		/// output is UTF-8 and indented.
		/// </summary>
		private void XmlSerialize(object o, string relativePath)
		{
			var serializer = new XmlSerializer(o.GetType());
			using (var stream = _container.GetWriteStream(relativePath)) {
				using (var writer = XmlWriter.Create(stream, writerSettings)) {
					serializer.Serialize(writer, o);
				}
			}
		}

		public T XmlDeserialize<T>(string path) where T : class, IConfigFile
		{
			return XmlDeserialize(typeof(T), path) as T;
		}

		public IConfigFile XmlDeserialize(Type type, string path)
		{
			IConfigFile config = null;
			try {
				var serializer = new XmlSerializer(type);
				using (var stream = _container.GetReadStream(path)) {
					config = serializer.Deserialize(stream) as IConfigFile;
				}
			} catch (Exception ex) {
				// Any load or parse error surfaces as a CalnelixException that carries the
				// innermost message.
				throw new CalnelixException((ex.InnerException ?? ex).Message);
			}
			return config;
		}

		/// <summary>
		/// Gives null when the file is absent, so callers can fall back to a default.
		/// </summary>
		private T loadClass<T>(string path) where T : class, IConfigFile
		{
			if (_container.FileExists(path)) {
				return XmlDeserialize<T>(path);
			}
			return null;
		}

		private IConfigFile LoadClass(Type type, string path)
		{
			if (_container.FileExists(path)) {
				return XmlDeserialize(type, path);
			}
			return null;
		}

		private void SaveClass(object data, string path)
		{
			XmlSerialize(data, path);
		}

		/// <summary>
		/// Drops the cached object without saving it; the next GetConfigFor reads from the
		/// container again.
		/// </summary>
		public void UnLoadConfig<T>() where T : class, IConfigFile
		{
			var type = typeof(T);
			lock (_lock) {
				if (_repository.ContainsKey(type)) {
					_repository.Remove(type);
				}
			}
		}

		/// <summary>
		/// Resets the container's source path to its own working path before reading. Only a
		/// missing file gives a new default instance; a malformed file throws instead.
		/// </summary>
		protected T LoadOrCreateConfig<T>(string path, bool createIfInvalid = true) where T : class, IConfigFile
		{
			_container.SetSourcePath(DirectoryProjectPath);
			var config = LoadConfig<T>(path);
			if (config == null && createIfInvalid) {
				return Activator.CreateInstance<T>();
			}
			return config;
		}

		protected IConfigFile LoadConfig(Type type, string path)
		{
			return LoadClass(type, path);
		}

		protected T LoadConfig<T>(string path) where T : class, IConfigFile
		{
			return LoadClass(typeof(T), path) as T;
		}

		/// <summary>
		/// Deletes the working directory; for an archive it also deletes the archive file at
		/// SavingPath. The cache is emptied in both cases.
		/// </summary>
		public void Delete()
		{
			lock (_lock) {
				IOUtil.ForceDeleteDirectory(DirectoryProjectPath);
				switch (ProjectType) {
					case RepositoryType.ARCHIVE:
						File.Delete(SavingPath);
						break;
					case RepositoryType.FOLDER:
						break;
				}
				_repository.Clear();
			}
		}

		/// <summary>
		/// The caller owns and must dispose the returned stream.
		/// </summary>
		public Stream WriteStream(string relativePath)
		{
			return _container?.GetWriteStream(relativePath);
		}

		public Stream ReadStream(string relativePath)
		{
			return _container?.GetReadStream(relativePath);
		}

		public string DateAddedString
		{
			get { return string.Format(dateFormat, DateAdded); }
		}

		/// <summary>
		/// Uses the archive file for ARCHIVE and the working directory for FOLDER; any other
		/// ProjectType throws.
		/// </summary>
		public DateTime DateAdded
		{
			get
			{
				switch (ProjectType) {
					case RepositoryType.ARCHIVE:
						return File.GetCreationTime(SavingPath);
					case RepositoryType.FOLDER:
						return File.GetCreationTime(DirectoryProjectPath);
					default:
						throw new Exception("We do not support getting date added for the projectType: " + ProjectType);
				}
			}
		}

		public string DateModifiedString
		{
			get { return string.Format(dateFormat, DateModified); }
		}

		public DateTime DateModified
		{
			get
			{
				switch (ProjectType) {
					case RepositoryType.ARCHIVE:
						return File.GetLastWriteTime(SavingPath);
					case RepositoryType.FOLDER:
						return File.GetLastWriteTime(DirectoryProjectPath);
					default:
						throw new Exception("We do not support getting date modified for the projectType: " + ProjectType);
				}
			}
		}

		/// <summary>
		/// Path is fixed at creation; item stays null until a load succeeds.
		/// </summary>
		protected class ConfigItem
		{
			public IConfigFile item;

			public readonly object locking = new object();

			public ConfigItem(string path)
			{
				Path = path;
			}

			public string Path { get; private set; }
		}

		public enum RepositoryType
		{
			ARCHIVE = 0,
			FOLDER = 1
		}
	}
}
