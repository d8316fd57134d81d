using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Makes blank placeholder objects for the scenes: named objects, texts, and a helper that fills a
/// component's unassigned public fields with blank placeholders under its object.
/// </summary>
public static class Blank
{
	public static GameObject Object(string name, Transform parent = null, float x = 0f, float y = 0f, float z = 0f)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	public static T With<T>(string name, Transform parent = null) where T : Component
	{
		return Object(name, parent).AddComponent<T>();
	}

	public static SpriteText Text(string name, Transform parent, string text = "")
	{
		SpriteText spriteText = With<SpriteText>(name, parent);
		spriteText.Text = text;
		return spriteText;
	}

	public static UIActionBtn Button(string name, Transform parent)
	{
		return With<UIActionBtn>(name, parent);
	}

	/// <summary>
	/// Fills every unassigned public field the game's class declares: objects, transforms and
	/// components become children named after the field, clips, materials and textures blank
	/// assets. Arrays get the length given for their field name, else one; a field given 0 is left
	/// empty.
	/// </summary>
	public static T Fill<T>(T component, params object[] lengths) where T : Component
	{
		Dictionary<string, int> sizes = new Dictionary<string, int>();
		for (int i = 0; i + 1 < lengths.Length; i += 2)
			sizes[(string)lengths[i]] = (int)lengths[i + 1];
		Transform parent = component.transform;
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.DeclaringType.Assembly == typeof(Component).Assembly)
				continue;
			Type type = field.FieldType;
			if (type.IsArray)
			{
				Array current = (Array)field.GetValue(component);
				int size;
				if (!sizes.TryGetValue(field.Name, out size))
				{
					if (current != null && current.Length > 0)
						continue;
					size = 1;
				}
				Array array = Array.CreateInstance(type.GetElementType(), size);
				for (int i = 0; i < size; i++)
					array.SetValue(Make(type.GetElementType(), field.Name + i, parent), i);
				field.SetValue(component, array);
			}
			else if (field.GetValue(component) == null && !(sizes.ContainsKey(field.Name) && sizes[field.Name] == 0))
			{
				object made = Make(type, field.Name, parent);
				if (made != null)
					field.SetValue(component, made);
			}
		}
		return component;
	}

	static object Make(Type type, string name, Transform parent)
	{
		if (type == typeof(GameObject))
			return Object(name, parent);
		if (type == typeof(Transform))
			return Object(name, parent).transform;
		if (type == typeof(AudioClip))
			return new AudioClip { name = name };
		if (type == typeof(Material))
			return new Material(Shader.Find("Diffuse")) { name = name };
		if (type == typeof(Texture) || type == typeof(Texture2D))
			return new Texture2D(1, 1) { name = name };
		if (type == typeof(Color))
			return Color.white;
		if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
		{
			Component c = Object(name, parent).AddComponent(type);
			if (type.Assembly != typeof(Component).Assembly)
				Fill(c);
			return c;
		}
		return null;
	}
}
