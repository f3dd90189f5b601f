// Stand-in for Unity's UnityEngine.Resources: loads the files under Application.dataPath/Resources/, named
// as in Unity (path without extension, any case). A text or binary file gives a TextAsset, a ScriptableObject
// type is filled from a JSON file's fields, a PNG gives a Texture2D of its size (pixels blank), a sound file an
// AudioClip, a .prefab file an empty GameObject to copy; null where there is no file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly object gate = new object();
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] images = { ".png" }, sounds = { ".wav", ".ogg", ".mp3" }, movies = { ".ogv", ".mp4" }, prefabs = { ".prefab" };

		static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string dir = FindDir(Root, Path.GetDirectoryName(path));
			if (dir == null) return null;
			string stem = Path.GetFileName(path);
			foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
				if (string.Equals(Path.GetFileNameWithoutExtension(file), stem, StringComparison.OrdinalIgnoreCase))
				{
					Object asset = Read(file, systemTypeInstance);
					if (asset != null) return asset;
				}
			return null;
		}

		public static Object[] LoadAll(string path)
		{
			string dir = FindDir(Root, path);
			if (dir == null) return new Object[0];
			return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Read(f, typeof(Object))).Where(a => a != null).ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			lock (gate) cache.Clear();
			return new AsyncOperation();
		}

		// Each folder name matched without regard to case, as Unity does.
		static string FindDir(string dir, string relative)
		{
			if (string.IsNullOrEmpty(relative)) return Directory.Exists(dir) ? dir : null;
			foreach (string part in relative.Split('/', '\\'))
			{
				if (part.Length == 0) continue;
				if (!Directory.Exists(dir)) return null;
				dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
				if (dir == null) return null;
			}
			return dir;
		}

		// The asset a file makes for the type asked, or null if the file is not that kind of asset.
		static Object Read(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			if (ext == ".meta") return null;
			string key = file + "|" + type.FullName;
			lock (gate)
			{
				if (cache.TryGetValue(key, out Object hit) && hit != null) return hit;
				Object asset = Make(file, ext, type);
				if (asset != null) { asset.name = Path.GetFileNameWithoutExtension(file); cache[key] = asset; }
				return asset;
			}
		}

		static Object Make(string file, string ext, Type type)
		{
			bool any = type == typeof(Object);
			if (images.Contains(ext)) return any || type.IsAssignableFrom(typeof(Texture2D)) ? Png(file) : null;
			if (sounds.Contains(ext)) return any || type == typeof(AudioClip) ? new AudioClip() : null;
			if (movies.Contains(ext)) return any || type == typeof(MovieTexture) ? new MovieTexture() : null;
			if (prefabs.Contains(ext)) return any || type == typeof(GameObject) ? new GameObject(Path.GetFileNameWithoutExtension(file), true) : null;
			if (typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(ScriptableObject))
				return ext == ".json" || ext == ".asset" ? Json(File.ReadAllText(file), type) : null;
			return any || type == typeof(TextAsset) ? new TextAsset { data = File.ReadAllBytes(file) } : null;
		}

		// A PNG's width and height are big-endian numbers at bytes 16 and 20 of its header.
		static Texture2D Png(string file)
		{
			byte[] head = new byte[24];
			using (FileStream s = File.OpenRead(file)) if (s.Read(head, 0, 24) < 24) return null;
			Func<int, int> be = i => head[i] << 24 | head[i + 1] << 16 | head[i + 2] << 8 | head[i + 3];
			return new Texture2D { width = be(16), height = be(20) };
		}

		// The JSON object's members fill the public fields of the same name.
		static Object Json(string json, Type type)
		{
			Object asset = (Object)Activator.CreateInstance(type, true);
			using (JsonDocument doc = JsonDocument.Parse(json))
				foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				{
					var field = type.GetField(p.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
					if (field != null) field.SetValue(asset, p.Value.Deserialize(field.FieldType));
				}
			return asset;
		}
	}
}
