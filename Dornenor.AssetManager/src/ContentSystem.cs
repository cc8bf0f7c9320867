using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lansatia.Base;
using Dornenor.ToolUtilities;

namespace Dornenor.AssetManager {
	/// <summary>
	/// The files under the content root, kept up to date by a FileSystemWatcher. Content system
	/// paths are relative to Root and use '/'. The watcher's events are handed to the thread that
	/// made the content system (the window's), so handlers may touch controls; the path list changes
	/// on that thread too, just before the event is raised.
	/// </summary>
	public sealed class ContentSystem : IDisposable {
		private readonly SynchronizationContext _context;
		private readonly HashSet<string> _paths = new HashSet<string>(StringComparer.Ordinal);
		private FileSystemWatcher _watcher;

		public delegate void ContentSystemEventHandler(ContentSystemEventArgs args);
		public delegate void ContentSystemRenamedEventHandler(ContentSystemRenamedEventArgs args);
		public delegate void ReloadEventHandler(ReloadEventArgs args);

		public event ContentSystemEventHandler FileCreated;
		public event ContentSystemEventHandler FileDeleted;
		public event ContentSystemEventHandler FileChanged;
		public event ContentSystemRenamedEventHandler FileRenamed;
		public event ReloadEventHandler Reloaded;

		/// <summary>The full path of the content root, '/'-separated and without a trailing separator; empty until loaded.</summary>
		public string Root { get; private set; }

		/// <summary>True while a content root that exists is loaded and watched.</summary>
		public bool Valid { get; private set; }

		/// <summary>Every file under the root, relative to it.</summary>
		public IEnumerable<string> Paths {
			get { return _paths; }
		}

		public ContentSystem() {
			Root = "";
			_context = SynchronizationContext.Current;
		}

		/// <summary>
		/// Loads the root (a relative one is taken from the working directory) and watches it. An
		/// empty or missing root leaves the content system empty and not valid. Reloaded is raised
		/// either way.
		/// </summary>
		public void Load(string root) {
			StopWatching();
			_paths.Clear();
			Root = String.IsNullOrEmpty(root) ? "" : FileSystem.NormalizePath(PathFacade.GetFullPath(root)).TrimEnd('/');
			Valid = Root.Length > 0 && PathFacade.DirectoryExists(Root);
			if (Valid) {
				_watcher = new FileSystemWatcher(Root) {
					IncludeSubdirectories = true,
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size
				};
				_watcher.Created += (sender, e) => Post(() => OnCreated(e.FullPath));
				_watcher.Deleted += (sender, e) => Post(() => OnDeleted(e.FullPath));
				_watcher.Changed += (sender, e) => Post(() => OnChanged(e.FullPath));
				_watcher.Renamed += (sender, e) => Post(() => OnRenamed(e.OldFullPath, e.FullPath));
				_watcher.EnableRaisingEvents = true;
				foreach (var file in PathFacade.DirectoryGetFiles(Root, "*", SearchOption.AllDirectories))
					_paths.Add(ToContentSystemPath(file));
			}
			if (Reloaded != null)
				Reloaded(new ReloadEventArgs());
		}

		public void Reload() {
			Load(Root);
		}

		/// <summary>The full path of a content system path, e.g. "items/a.json" gives "&lt;root&gt;/items/a.json".</summary>
		public string CreatePathFromRoot(string contentSystemPath) {
			return FileSystem.Combine(Root, contentSystemPath);
		}

		public void Dispose() {
			StopWatching();
		}

		private void StopWatching() {
			if (_watcher == null)
				return;
			_watcher.EnableRaisingEvents = false;
			_watcher.Dispose();
			_watcher = null;
		}

		private string ToContentSystemPath(string fullPath) {
			return FileSystem.NormalizePath(fullPath).Substring(Root.Length).TrimStart('/');
		}

		/// <summary>
		/// Runs a watcher event on the owning thread. An event still queued when the root changed
		/// belongs to the old root and is dropped.
		/// </summary>
		private void Post(Action action) {
			var watcher = _watcher;
			SendOrPostCallback run = state => {
				if (watcher == _watcher)
					action();
			};
			if (_context == null)
				run(null);
			else
				_context.Post(run, null);
		}

		private void OnCreated(string fullPath) {
			var path = ToContentSystemPath(fullPath);
			if (PathFacade.FileExists(fullPath))
				_paths.Add(path);
			if (FileCreated != null)
				FileCreated(new ContentSystemEventArgs(fullPath, path));
		}

		private void OnDeleted(string fullPath) {
			var path = ToContentSystemPath(fullPath);
			// A deleted folder takes the files under it along.
			if (!_paths.Remove(path))
				_paths.RemoveWhere(file => file.StartsWith(path + "/", StringComparison.Ordinal));
			if (FileDeleted != null)
				FileDeleted(new ContentSystemEventArgs(fullPath, path));
		}

		private void OnChanged(string fullPath) {
			if (FileChanged != null)
				FileChanged(new ContentSystemEventArgs(fullPath, ToContentSystemPath(fullPath)));
		}

		private void OnRenamed(string oldFullPath, string fullPath) {
			var oldPath = ToContentSystemPath(oldFullPath);
			var path = ToContentSystemPath(fullPath);
			if (_paths.Remove(oldPath)) {
				_paths.Add(path);
			} else {
				// A renamed folder moves the files under it.
				foreach (var file in _paths.Where(file => file.StartsWith(oldPath + "/", StringComparison.Ordinal)).ToList()) {
					_paths.Remove(file);
					_paths.Add(path + file.Substring(oldPath.Length));
				}
			}
			if (FileRenamed != null)
				FileRenamed(new ContentSystemRenamedEventArgs(oldFullPath, oldPath, fullPath, path));
		}

		public class ContentSystemEventArgs : EventArgs {
			public ContentSystemEventArgs(string fullPath, string contentSystemPath) {
				FullPath = fullPath;
				ContentSystemPath = contentSystemPath;
			}

			public string FullPath { get; private set; }
			public string ContentSystemPath { get; private set; }
		}

		public class ContentSystemRenamedEventArgs : ContentSystemEventArgs {
			public ContentSystemRenamedEventArgs(string oldFullPath, string oldContentSystemPath, string fullPath, string contentSystemPath)
				: base(fullPath, contentSystemPath) {
				OldFullPath = oldFullPath;
				OldContentSystemPath = oldContentSystemPath;
			}

			public string OldFullPath { get; private set; }
			public string OldContentSystemPath { get; private set; }
		}

		public class ReloadEventArgs : EventArgs {
		}
	}
}
