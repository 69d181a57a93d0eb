// Stand-in for Unity's drawing classes (renderers, materials, shaders, textures, lights, quality settings):
// nothing is drawn; they keep the values set.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;
		public bool enabled { get; set; } = true;
		public Material material { get => m_Material ?? (m_Material = new Material()); set => m_Material = value; }
	}

	public class MeshRenderer : Renderer { }

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		internal Material() { }
		public int renderQueue { get; set; } = 2000;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => Get<Texture>("_MainTex"); set => m_Values["_MainTex"] = value; }
		/// <summary>
		/// True only for names set on this material; Unity answers from the shader's properties,
		/// set or not.
		/// </summary>
		public bool HasProperty(string name) => m_Values.ContainsKey(name);
		public void SetColor(string name, Color value) => m_Values[name] = value;
		public Color GetColor(string name) => m_Values.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public void SetFloat(string name, float value) => m_Values[name] = value;
		public float GetFloat(string name) => Get<float>(name);
		public void SetVector(string name, Vector4 value) => m_Values[name] = value;
		T Get<T>(string name) => m_Values.TryGetValue(name, out var v) && v is T t ? t : default(T);
	}

	public class Shader : Object
	{
		internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
		public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
		public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
	}

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		// blank art: every pixel white
		public Color GetPixelBilinear(float u, float v) => Color.white;
	}

	public enum LightShadows { None, Hard, Soft }

	public class Light : Behaviour
	{
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1;
	}

	public enum ShadowResolution { Low, Medium, High, VeryHigh }

	public static class QualitySettings
	{
		public static ShadowResolution shadowResolution { get; set; }
		public static int vSyncCount { get; set; }
		public static int antiAliasing { get; set; }
	}
}
