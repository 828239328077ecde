// Stand-in for Unity's asset bundle cache (Caching, Cache, CachedAssetBundle, Hash128): a list of cache folders; the
// first added is the one written to. Nothing is downloaded into them here (see DownloadHandlerAssetBundle).
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct Hash128
    {
        readonly string _text;

        Hash128(string text) { _text = text; }

        // the 32 hexadecimal digits of the hash (shorter text is taken as it is)
        public static Hash128 Parse(string hashString)
        {
            return new Hash128(hashString == null ? string.Empty : hashString.Trim().ToLowerInvariant());
        }

        public override string ToString() { return _text ?? "00000000000000000000000000000000"; }
    }

    public struct CachedAssetBundle
    {
        readonly string _name;
        readonly Hash128 _hash;

        public CachedAssetBundle(string name, Hash128 hash)
        {
            _name = name;
            _hash = hash;
        }
    }

    public struct Cache
    {
        internal string _path;

        public bool valid { get { return !string.IsNullOrEmpty(_path) && Directory.Exists(_path); } }
    }

    public static class Caching
    {
        static readonly List<Cache> s_caches = new List<Cache>();

        public static Cache currentCacheForWriting { get; set; }

        public static int cacheCount { get { return s_caches.Count; } }

        public static Cache AddCache(string cachePath)
        {
            Directory.CreateDirectory(cachePath);
            Cache cache = s_caches.Find(c => c._path == cachePath);
            if (cache._path == null)
            {
                cache = new Cache { _path = cachePath };
                s_caches.Add(cache);
            }
            return cache;
        }

        public static Cache GetCacheAt(int cacheIndex)
        {
            return s_caches[cacheIndex];
        }

        public static bool RemoveCache(Cache cache)
        {
            return s_caches.RemoveAll(c => c._path == cache._path) > 0;
        }
    }
}
