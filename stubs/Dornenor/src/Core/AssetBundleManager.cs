// Stand-in for the asset lookup of the game's core library (Dornenor.dll). The game reads its
// content from packed asset bundles; here every file under the content root is an asset, named by
// its path below the root with '/' separators (a mod's files keep their "mods/<name>/" prefix).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lansatia.Base;

namespace Dornenor.Core
{
    public sealed class AssetBundleManager
    {
        private readonly string _root;
        private readonly HashSet<string> _resources = new HashSet<string>(StringComparer.Ordinal);

        public AssetBundleManager(string root)
        {
            _root = PathFacade.GetFullPath(root);
            if (!PathFacade.DirectoryExists(_root))
                return;
            foreach (var file in PathFacade.DirectoryEnumerateFiles(_root, "*", SearchOption.AllDirectories))
                _resources.Add(file.Substring(_root.Length).TrimStart('/', '\\').Replace('\\', '/'));
        }

        public string Root => _root;

        /// <summary>Every asset whose name ends with the extension (".cache" finds "a/b.qb.cache").</summary>
        public IEnumerable<string> FindByExtension(string extension)
        {
            return _resources.Where(x => x.EndsWith(extension, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x, StringComparer.Ordinal).ToList();
        }

        public bool ContainsResource(string name)
        {
            return _resources.Contains(name.Replace('\\', '/'));
        }

        /// <summary>The file on disk behind an asset name.</summary>
        public string DiskFilePath(string name)
        {
            return PathFacade.Combine(_root, name.Replace('\\', '/'));
        }
    }

    public sealed class ContentLoader
    {
        private readonly AssetBundleManager _assets;

        public ContentLoader(AssetBundleManager assets)
        {
            _assets = assets;
        }

        public AssetBundleManager Assets => _assets;

        /// <summary>The content root the assets are read from.</summary>
        public string RootDirectory => _assets.Root;

        public Stream ReadStream(string name)
        {
            return AtomicFile.ReadStream(_assets.DiskFilePath(name), true);
        }
    }

    /// <summary>The engine's background worker: jobs run on the thread pool and hand back a Future.</summary>
    public sealed class Worker
    {
        public Future<T> Execute<T>(Func<T> job)
        {
            var future = new Future<T>();
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    future.SetResult(job());
                }
                catch (Exception e)
                {
                    future.SetError(e);
                }
            });
            return future;
        }

        /// <summary>Waits until the future is done; its result or error is then read from it.</summary>
        public void PumpWhileWaiting<T>(Future<T> future)
        {
            while (!future.IsCompleted)
                future.Wait(100);
        }
    }
}
