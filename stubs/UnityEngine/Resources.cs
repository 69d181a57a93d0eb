// Stand-in for Unity's Resources and TextAsset: files under "Resources" beside the build, found case-insensitively
// as Unity does. Text files are TextAssets; .prefab files are GameObject templates (see Prefab.cs). Art with no file,
// that is any path under Models/, Materials/, PlanetMaterials/, Textures/, VFX/, Audio/ or Music/, is a blank
// placeholder of the asked type (asked for a component, an empty GameObject carrying it); anything else with no file
// is null, as in Unity.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public byte[] bytes { get; internal set; }
		public string text => new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true).ReadToEnd();
		public override string ToString() => text;
	}

	public static class Resources
	{
		static Dictionary<string, string> s_Files;
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
		static readonly string[] s_TextExtensions = { ".xml", ".txt", ".bytes", ".json", ".csv" };
		static readonly string[] s_ArtFolders = { "Models/", "Materials/", "PlanetMaterials/", "Textures/", "VFX/", "Audio/", "Music/" };

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type type)
		{
			if (s_Files == null)
			{
				s_Files = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				string root = Path.Combine(Application.dataPath, "Resources");
				if (Directory.Exists(root))
					foreach (var f in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
					{
						string ext = Path.GetExtension(f).ToLowerInvariant();
						if (ext == ".prefab" || Array.IndexOf(s_TextExtensions, ext) >= 0)
							s_Files[f.Substring(root.Length + 1, f.Length - root.Length - 1 - ext.Length).Replace('\\', '/')] = f;
					}
			}
			path = path.Trim('/');
			string key = path + "|" + type.FullName;
			if (s_Loaded.TryGetValue(key, out var o)) return o;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (s_Files.TryGetValue(path, out var file))
			{
				if (file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase))
				{
					if (!s_Prefabs.TryGetValue(file, out var g)) s_Prefabs[file] = g = Prefab.Read(file, name);
					return type.IsInstanceOfType(g) ? g : typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
				}
				return s_Loaded[key] = type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset { name = name, bytes = File.ReadAllBytes(file) } : null;
			}
			if (!Array.Exists(s_ArtFolders, f => path.StartsWith(f, StringComparison.OrdinalIgnoreCase))) return null;
			Engine.s_Loading++;
			try
			{
				if (type == typeof(Object) || type == typeof(GameObject)) o = new GameObject(name);
				else if (typeof(Component).IsAssignableFrom(type)) o = new GameObject(name).AddComponent(type);
				else { o = (Object)Activator.CreateInstance(type, true); o.name = name; }
			}
			finally { Engine.s_Loading--; }
			return s_Loaded[key] = o;
		}
	}
}
