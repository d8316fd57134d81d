// Stand-in for the EZ GUI toolkit: SpriteText, Sprite, UIActionBtn and its input delegates,
// scroll lists and the panel manager. Nothing is drawn; texts, lists and panels keep their state.
using System.Collections.Generic;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string text = string.Empty;

	public string Text
	{
		get { return text; }
		set { text = value; }
	}
}

public class Sprite : MonoBehaviour
{
	public float width = 1f;
	public float height = 1f;
	public Vector2 pixelSize;
	public Camera renderCamera;
	[System.NonSerialized] public float worldUnitsPerScreenPixel;

	// Works out the world size of one screen pixel from the camera that shows the sprite.
	public void Start()
	{
		Camera cam = renderCamera != null ? renderCamera : Camera.main;
		float unitsHigh = cam != null ? cam.orthographicSize * 2f : 10f;
		worldUnitsPerScreenPixel = unitsHigh / Screen.height;
		// Pixel dimensions set before Start keep their size; otherwise they follow the world size.
		if (pixelSize.x > 0f || pixelSize.y > 0f)
			PixelSize = pixelSize;
		else
			pixelSize = new Vector2(width / worldUnitsPerScreenPixel, height / worldUnitsPerScreenPixel);
	}

	public Vector2 PixelSize
	{
		get { return pixelSize; }
		set
		{
			pixelSize = value;
			if (worldUnitsPerScreenPixel > 0f)
			{
				width = value.x * worldUnitsPerScreenPixel;
				height = value.y * worldUnitsPerScreenPixel;
			}
		}
	}

	public void SetCamera(Camera c)
	{
		renderCamera = c;
	}

	public void SetMaterial(Material material)
	{
		Renderer r = GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
		r.material = material;
	}

	public void SetTexture(Texture2D texture)
	{
		Renderer r = GetComponent<Renderer>() ?? gameObject.AddComponent<MeshRenderer>();
		r.material.mainTexture = texture;
	}

	public void SetPixelDimensions(Vector2 size)
	{
		PixelSize = size;
	}
}

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		DRAG
	}

	public INPUT_EVENT evt;
	public Ray ray;
	public IUIObject targetObj;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
}

public interface IEZDragDrop
{
	object Data { get; set; }
}

public interface IUIListObject
{
	int Index { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }
}

public class UIActionBtn : MonoBehaviour, IUIObject, IEZDragDrop
{
	public object data;
	[System.NonSerialized] EZInputDelegate inputDelegates;

	public object Data
	{
		get { return data; }
		set { data = value; }
	}

	public void AddInputDelegate(EZInputDelegate del)
	{
		inputDelegates += del;
	}

	/// <summary>A touch on the control: every input delegate hears it.</summary>
	public void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.targetObj == null)
			ptr.targetObj = this;
		if (inputDelegates != null)
			inputDelegates(ref ptr);
	}
}

public class UIListItemContainer : MonoBehaviour, IUIListObject
{
	[System.NonSerialized] int index;

	public int Index
	{
		get { return index; }
		set { index = value; }
	}
}

public delegate void ItemSnappedDelegate(IUIListObject item);

public class UIScrollList : MonoBehaviour
{
	// The items placed in the scene; the list starts with them.
	public GameObject[] sceneItems = new GameObject[0];
	[System.NonSerialized] List<IUIListObject> items;
	[System.NonSerialized] ItemSnappedDelegate snappedDelegates;
	[System.NonSerialized] float scrollPosition;

	List<IUIListObject> Items
	{
		get
		{
			if (items == null)
			{
				items = new List<IUIListObject>();
				foreach (GameObject go in sceneItems)
					AddItem(go);
			}
			return items;
		}
	}

	public int Count { get { return Items.Count; } }

	public float ScrollPosition
	{
		get { return scrollPosition; }
		set { scrollPosition = Mathf.Clamp01(value); }
	}

	void Renumber()
	{
		for (int i = 0; i < items.Count; i++)
			items[i].Index = i;
	}

	public IUIListObject AddItem(GameObject itemGO)
	{
		IUIListObject item = itemGO.GetComponent(typeof(IUIListObject)) as IUIListObject;
		if (item == null)
			item = itemGO.AddComponent<UIListItemContainer>();
		AddItem(item);
		return item;
	}

	public void AddItem(IUIListObject item)
	{
		InsertItem(item, Count);
	}

	public void InsertItem(IUIListObject item, int position)
	{
		Items.Insert(Mathf.Clamp(position, 0, Items.Count), item);
		item.transform.parent = transform;
		if (gameObject.active)
			item.gameObject.SetActiveRecursively(true);
		Renumber();
	}

	// An item taken out without being destroyed is hidden and leaves the list's hierarchy.
	static void Release(IUIListObject item, bool destroy)
	{
		if (destroy)
		{
			Object.Destroy(item.gameObject);
			return;
		}
		item.gameObject.SetActiveRecursively(false);
		item.transform.parent = null;
	}

	public IUIListObject GetItem(int index)
	{
		return index >= 0 && index < Count ? Items[index] : null;
	}

	public void RemoveItem(int index, bool destroy)
	{
		IUIListObject item = Items[index];
		items.RemoveAt(index);
		Renumber();
		Release(item, destroy);
	}

	public void ClearList(bool destroy)
	{
		foreach (IUIListObject item in Items.ToArray())
			Release(item, destroy);
		items.Clear();
	}

	public void ScrollListTo(float pos)
	{
		ScrollPosition = pos;
	}

	public void ScrollToItem(int index, float scrollTime)
	{
		IUIListObject item = GetItem(index);
		if (item != null)
			ScrollToItem(item, scrollTime);
	}

	// Snaps at once; the snapped delegates hear which item is in view.
	public void ScrollToItem(IUIListObject item, float scrollTime)
	{
		ScrollPosition = Count > 1 ? (float)item.Index / (Count - 1) : 0f;
		if (snappedDelegates != null)
			snappedDelegates(item);
	}

	public void AddItemSnappedDelegate(ItemSnappedDelegate del)
	{
		snappedDelegates += del;
	}
}

/// <summary>
/// The panels are its children. At load every panel is active so each runs its first OnEnable and
/// Start; in its first Update, after every Start, only the first panel stays in.
/// </summary>
public class UIPanelManager : MonoBehaviour
{
	public static UIPanelManager instance;

	public string initialPanel = "MainMenuPanel";
	[System.NonSerialized] GameObject current;
	[System.NonSerialized] bool arranged;

	void Awake()
	{
		instance = this;
	}

	void Update()
	{
		if (arranged)
			return;
		arranged = true;
		foreach (Transform panel in transform)
			if (panel.name != initialPanel)
				panel.gameObject.SetActiveRecursively(false);
		current = transform.Find(initialPanel).gameObject;
	}

	public void BringIn(string panelName)
	{
		Transform panel = transform.Find(panelName);
		if (panel == null)
		{
			Debug.LogError("No panel named " + panelName);
			return;
		}
		DismissImmediate();
		current = panel.gameObject;
		Debug.Log("[Panel] " + panelName);
		current.SetActiveRecursively(true);
	}

	public void DismissImmediate()
	{
		if (current != null)
			current.SetActiveRecursively(false);
		current = null;
	}
}
