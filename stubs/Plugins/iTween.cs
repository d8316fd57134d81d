// Stand-in for iTween: ValueTo and MoveTo run over frames ("time" or "speed", "ignoretimescale"
// for real time), send "onupdate" and "oncomplete" as messages to the target (or to
// "oncompletetarget"); PointOnPath walks a path's segments; iTweenPath registers named paths.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps every tween in one static list stepped by PlayerLoop instead of in components on the
/// target, and reads only the keys listed above, so keys such as delay or looptype do nothing here.
/// </summary>
public class iTween
{
	public enum EaseType
	{
		linear,
		easeInCubic,
		easeOutCubic
	}

	class Running
	{
		public GameObject target;
		public Hashtable args;
		public float from;
		public float to;
		public Vector3 fromPosition;
		public Vector3 toPosition;
		public bool isMove;
		public bool isLocal;
		public float duration;
		public float elapsed;
		public bool realTime;
	}

	static readonly List<Running> running = new List<Running>();
	static bool hooked;
	static float lastRealTime;

	public static Hashtable Hash(params object[] args)
	{
		Hashtable table = new Hashtable();
		// An odd number of arguments silently drops the last key here, while iTween logs an error
		// and returns null.
		for (int i = 0; i + 1 < args.Length; i += 2)
			table[args[i]] = args[i + 1];
		return table;
	}

	public static void ValueTo(GameObject target, Hashtable args)
	{
		Running r = new Running { target = target, args = args };
		r.from = System.Convert.ToSingle(args["from"]);
		r.to = System.Convert.ToSingle(args["to"]);
		r.duration = Duration(args, Mathf.Abs(r.to - r.from));
		Start(r);
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Running r = new Running { target = target, args = args, isMove = true };
		r.isLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
		r.fromPosition = r.isLocal ? target.transform.localPosition : target.transform.position;
		r.toPosition = (Vector3)args["position"];
		r.duration = Duration(args, Vector3.Distance(r.fromPosition, r.toPosition));
		Start(r);
	}

	static float Duration(Hashtable args, float distance)
	{
		if (args.ContainsKey("speed"))
			return distance / System.Convert.ToSingle(args["speed"]);
		return args.ContainsKey("time") ? System.Convert.ToSingle(args["time"]) : 1f;
	}

	static void Start(Running r)
	{
		r.realTime = r.args.ContainsKey("ignoretimescale") && (bool)r.args["ignoretimescale"];
		running.Add(r);
		if (!hooked)
		{
			hooked = true;
			lastRealTime = Time.realtimeSinceStartup;
			PlayerLoop.frameUpdaters.Add(Update);
		}
	}

	static void Update()
	{
		float real = Time.realtimeSinceStartup - lastRealTime;
		lastRealTime = Time.realtimeSinceStartup;
		foreach (Running r in running.ToArray())
		{
			if (!running.Contains(r))
				continue;
			if (!r.target)
			{
				running.Remove(r);
				continue;
			}
			r.elapsed += r.realTime ? real : Time.deltaTime;
			float t = r.duration > 0f ? Mathf.Clamp01(r.elapsed / r.duration) : 1f;
			float eased = Ease(r.args["easetype"], t);
			if (r.isMove)
			{
				Vector3 p = r.fromPosition + (r.toPosition - r.fromPosition) * eased;
				if (r.isLocal)
					r.target.transform.localPosition = p;
				else
					r.target.transform.position = p;
			}
			else if (r.args.ContainsKey("onupdate"))
			{
				r.target.SendMessage((string)r.args["onupdate"], r.from + (r.to - r.from) * eased, SendMessageOptions.DontRequireReceiver);
			}
			if (t >= 1f)
			{
				running.Remove(r);
				if (r.args.ContainsKey("oncomplete"))
				{
					GameObject completeTarget = r.args.ContainsKey("oncompletetarget") ? (GameObject)r.args["oncompletetarget"] : r.target;
					completeTarget.SendMessage((string)r.args["oncomplete"], null, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	static float Ease(object type, float t)
	{
		if (type is EaseType && (EaseType)type == EaseType.easeOutCubic)
		{
			t -= 1f;
			return t * t * t + 1f;
		}
		if (type is EaseType && (EaseType)type == EaseType.easeInCubic)
			return t * t * t;
		// A missing easetype is linear here, while iTween defaults to easeOutExpo.
		return t;
	}

	public static void Stop()
	{
		running.Clear();
	}

	/// <summary>The point at a fraction of the path's length, along its straight segments.</summary>
	public static Vector3 PointOnPath(Vector3[] path, float percent)
	{
		if (path.Length == 1)
			return path[0];
		// The path here is straight lines between nodes, while iTween's PointOnPath follows a
		// smooth curve through them.
		float total = 0f;
		for (int i = 1; i < path.Length; i++)
			total += Vector3.Distance(path[i - 1], path[i]);
		float wanted = Mathf.Clamp01(percent) * total;
		for (int i = 1; i < path.Length; i++)
		{
			float segment = Vector3.Distance(path[i - 1], path[i]);
			if (wanted <= segment && segment > 0f)
				return Vector3.Lerp(path[i - 1], path[i], wanted / segment);
			wanted -= segment;
		}
		return path[path.Length - 1];
	}
}

public class iTweenPath : MonoBehaviour
{
	static readonly Dictionary<string, iTweenPath> paths = new Dictionary<string, iTweenPath>();

	public string pathName = string.Empty;
	public List<Vector3> nodes = new List<Vector3>();

	public void Awake()
	{
		paths[pathName.ToLowerInvariant()] = this;
	}

	public static Vector3[] GetPath(string requestedName)
	{
		iTweenPath path;
		if (paths.TryGetValue(requestedName.ToLowerInvariant(), out path))
			return path.nodes.ToArray();
		Debug.Log("No path with that name exists! Are you sure you wrote it correctly?");
		return null;
	}
}
