// Stand-in for Unity's prefab assets: reads the project's plain .prefab XML into a GameObject template.
// <GameObject name=".." active="false" layer="9" tag=".."> nests child GameObjects (on their parent's layer unless
// given); any other element is a component of that type whose attributes set its fields or properties: numbers,
// strings, bools, enums, "x,y,z" vectors (a Quaternion also takes "x,y,z" Euler angles), "r,g,b[,a]" colours,
// references to objects of the prefab by path from its root ("" or "." for the root; else the Resources asset of that
// path), lists separated by ';'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
	static class Prefab
	{
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		const BindingFlags c_Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject Read(string file, string name)
		{
			var doc = new XmlDocument();
			doc.Load(file);
			var sets = new List<KeyValuePair<Component, XmlAttribute>>();
			Engine.s_Loading++;
			try
			{
				var root = Build(doc.DocumentElement, null, sets);
				if (!doc.DocumentElement.HasAttribute("name")) root.name = name;
				foreach (var s in sets) Set(s.Key, s.Value.Name, s.Value.Value, root);
				return root;
			}
			finally { Engine.s_Loading--; }
		}

		static GameObject Build(XmlElement e, Transform parent, List<KeyValuePair<Component, XmlAttribute>> sets)
		{
			var g = new GameObject(e.GetAttribute("name"));
			g.transform.SetParent(parent, false);
			g.m_ActiveSelf = e.GetAttribute("active") != "false";
			g.layer = e.HasAttribute("layer") ? int.Parse(e.GetAttribute("layer")) : parent ? parent.gameObject.layer : 0;
			if (e.HasAttribute("tag")) g.tag = e.GetAttribute("tag");
			foreach (var c in e.ChildNodes.OfType<XmlElement>())
			{
				if (c.Name == "GameObject") { Build(c, g.transform, sets); continue; }
				var type = FindType(c.Name);
				var comp = g.GetComponent(type) ?? g.AddComponent(type);
				foreach (XmlAttribute a in c.Attributes) sets.Add(new KeyValuePair<Component, XmlAttribute>(comp, a));
			}
			return g;
		}

		static Type FindType(string name)
		{
			if (!s_Types.TryGetValue(name, out var t))
			{
				var all = AppDomain.CurrentDomain.GetAssemblies();
				s_Types[name] = t = all.Select(a => a.GetType(name)).Concat(all.Select(a => a.GetType("UnityEngine." + name))).FirstOrDefault(x => x != null)
					?? throw new Exception("Prefab: no component type " + name);
			}
			return t;
		}

		static void Set(object target, string member, string value, GameObject root)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var f = t.GetField(member, c_Members);
				if (f != null) { f.SetValue(target, Parse(value, f.FieldType, root)); return; }
				var p = t.GetProperty(member, c_Members);
				if (p != null && p.CanWrite) { p.SetValue(target, Parse(value, p.PropertyType, root)); return; }
			}
			throw new Exception("Prefab: no member " + member + " on " + target.GetType());
		}

		static object Parse(string v, Type t, GameObject root)
		{
			if (t == typeof(string)) return v;
			if (t.IsEnum) return Enum.Parse(t, v.Replace('|', ','), true);
			if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = v == "" ? new string[0] : v.Split(';');
				var l = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
				foreach (var i in items) l.Add(Parse(i.Trim(), et, root));
				if (!t.IsArray) return l;
				var a = Array.CreateInstance(et, l.Count);
				l.CopyTo(a, 0);
				return a;
			}
			if (typeof(Object).IsAssignableFrom(t))
			{
				var go = v == "" || v == "." ? root : root.transform.Find(v)?.gameObject;
				if (go == null) return Resources.Load(v, t);
				return t.IsInstanceOfType(go) ? go : go.GetComponent(t);
			}
			var n = t.Namespace == "UnityEngine" ? v.Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray() : null;
			if (t == typeof(Vector2)) return new Vector2(n[0], n[1]);
			if (t == typeof(Vector3)) return new Vector3(n[0], n[1], n[2]);
			if (t == typeof(Vector4)) return new Vector4(n[0], n[1], n[2], n[3]);
			if (t == typeof(Quaternion)) return n.Length == 3 ? Quaternion.Euler(n[0], n[1], n[2]) : new Quaternion(n[0], n[1], n[2], n[3]);
			if (t == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
			return Convert.ChangeType(v, t, CultureInfo.InvariantCulture);
		}
	}
}
