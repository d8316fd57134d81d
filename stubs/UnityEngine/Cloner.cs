// Stand-in for Unity's Instantiate: deep-copies a hierarchy and every component's fields, and points
// references to objects inside the original at their copies (a platform's connection transforms
// point at the copy's own children). Delegates are not copied, as Unity does not serialize them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Copies by reflection over the component classes rather than through Unity's serializer, so
	/// what a copy receives follows CopyFields and Map.
	/// </summary>
	static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static GameObject Clone(GameObject original)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> copies = new List<GameObject>();
			GameObject root = CopyObjects(original, null, map, copies);
			root.name = original.name + "(Clone)";
			root.transform.localPosition = original.transform.position;
			root.transform.localRotation = original.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			foreach (GameObject copy in copies)
				if (copy.active)
					PlayerLoop.Activate(copy);
			return root;
		}

		static GameObject CopyObjects(GameObject original, Transform parent, Dictionary<Object, Object> map, List<GameObject> copies)
		{
			GameObject copy = new GameObject(original.name);
			copy.tag = original.tag;
			copy.layer = original.layer;
			copy.activeSelf = original.activeSelf;
			copy.transform.SetParentRaw(parent);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			map[original] = copy;
			map[original.transform] = copy.transform;
			copies.Add(copy);
			foreach (Component c in original.components)
			{
				if (c is Transform || c.destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObjectRef = copy;
				copy.components.Add(cc);
				if (c is Behaviour)
					((Behaviour)cc).enabledSelf = ((Behaviour)c).enabledSelf;
				map[c] = cc;
			}
			// Components register after the fields are set, so nothing runs on a half-made copy.
			foreach (Transform child in original.transform.children)
				CopyObjects(child.gameObject, copy.transform, map, copies);
			foreach (Component cc in copy.components)
				if (cc is MonoBehaviour)
					PlayerLoop.RegisterCopy((MonoBehaviour)cc);
			return copy;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					// Private fields are copied here too, while Unity copies only those marked
					// SerializeField.
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					f.SetValue(to, Map(f.GetValue(from), map));
				}
			}
		}

		static object Map(object value, Dictionary<Object, Object> map)
		{
			if (value == null)
				return null;
			Object obj = value as Object;
			if (obj != null)
			{
				Object copy;
				return map.TryGetValue(obj, out copy) ? copy : obj;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array result = (Array)array.Clone();
				if (!array.GetType().GetElementType().IsValueType)
					for (int i = 0; i < result.Length; i++)
						result.SetValue(Map(array.GetValue(i), map), i);
				return result;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					list.Add(Map(item, map));
				return list;
			}
			// Other reference values, such as plain class instances, are shared with the original
			// here, while Unity gives a serializable one its own copy.
			return value;
		}
	}
}
