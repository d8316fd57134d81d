// Stand-in for Unity's player loop: the lifecycle of MonoBehaviours (Awake, OnEnable, Start,
// FixedUpdate, Update, coroutines, Invoke, LateUpdate, OnDisable), messages to private methods,
// scene loading by name, and the one entry the host calls to run a frame: PlayerLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal float resumeAt;
		internal object waitingOn;
		internal int lastFrame = -1;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
	}

	public static class PlayerLoop
	{
		class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		const BindingFlags InstanceMethods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invocations = new List<Invocation>();
		static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
		static readonly List<KeyValuePair<string, AsyncOperation>> pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
		internal static readonly List<Action> frameUpdaters = new List<Action>();
		static int loading;
		static float fixedAccumulator;

		/// <summary>
		/// This step is a constant here, unlike Unity's Time.fixedDeltaTime, which scripts can
		/// change; 0.02 s is also Unity's default.
		/// </summary>
		public const float FixedStep = 0.02f;

		public static int FrameCount { get; private set; }

		/// <summary>Makes a scene loadable by name through Application.LoadLevelAdditiveAsync.</summary>
		public static void RegisterScene(string name, Action builder)
		{
			sceneBuilders[name] = builder;
		}

		/// <summary>
		/// Runs a scene builder the way Unity loads a scene: every object exists before any Awake,
		/// then each active object gets Awake and OnEnable in creation order.
		/// </summary>
		public static void BuildScene(Action builder)
		{
			int first = objects.Count;
			loading++;
			try
			{
				builder();
			}
			finally
			{
				loading--;
			}
			List<GameObject> created = objects.GetRange(first, objects.Count - first);
			foreach (GameObject go in created)
				if (go.active)
					Activate(go);
		}

		internal static AsyncOperation QueueLoad(string name)
		{
			AsyncOperation op = new AsyncOperation();
			if (!sceneBuilders.ContainsKey(name))
			{
				Debug.LogError("Level '" + name + "' couldn't be loaded");
				op.isDone = true;
				return op;
			}
			pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		/// <summary>Runs one frame of dt seconds of real time.</summary>
		public static void Step(float dt)
		{
			while (pendingLoads.Count > 0)
			{
				KeyValuePair<string, AsyncOperation> load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				Debug.Log("Loaded scene " + load.Key);
				BuildScene(sceneBuilders[load.Key]);
				load.Value.isDone = true;
			}

			Time.realtimeSinceStartup += dt;
			float scaled = dt * Time.timeScale;

			RunStarts();

			fixedAccumulator += scaled;
			// Every accumulated step runs, with no cap like Unity's Time.maximumDeltaTime, so one
			// Step with a dt of 1 s at time scale 1 makes 50 FixedUpdate calls.
			while (fixedAccumulator >= FixedStep - 1e-6f)
			{
				fixedAccumulator -= FixedStep;
				Time.deltaTime = FixedStep;
				Time.fixedTime += FixedStep;
				Call("FixedUpdate");
				RunStarts();
			}

			Time.time += scaled;
			Time.deltaTime = scaled;
			Call("Update");
			RunCoroutines();
			RunInvocations();
			foreach (Action updater in frameUpdaters.ToArray())
				updater();
			Call("LateUpdate");
			FrameCount++;
		}

		/// <summary>Sends a message to every MonoBehaviour on an active object (OnApplicationPause etc.).</summary>
		public static void Broadcast(string message, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.gameObject.active)
					Invoke(mb, message, value, true);
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			return objects;
		}

		/// <summary>Every object there is, active or not, prefabs too: for the host to find them by name.</summary>
		public static IEnumerable<GameObject> Objects
		{
			get { return objects.ToArray(); }
		}

		public static bool IsPrefab(GameObject go)
		{
			return go.isAsset;
		}

		/// <summary>
		/// Makes a hierarchy a prefab: an asset that runs nothing and is found by no lookup. Its
		/// copies from Instantiate are ordinary objects.
		/// </summary>
		public static GameObject MakePrefab(GameObject root)
		{
			root.isAsset = true;
			foreach (Transform child in root.transform.children)
				MakePrefab(child.gameObject);
			return root;
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			objects.Remove(go);
			foreach (Component c in go.components)
				if (c is MonoBehaviour)
				{
					behaviours.Remove((MonoBehaviour)c);
					StopCoroutines((MonoBehaviour)c);
					CancelInvokes((MonoBehaviour)c, null);
				}
		}

		internal static void Added(GameObject go, MonoBehaviour mb)
		{
			behaviours.Add(mb);
			if (loading > 0 || !go.active || go.isAsset)
				return;
			mb.awoken = true;
			SendIfPresent(mb, "Awake");
			if (go.active && mb.enabledSelf && !mb.onEnableCalled)
				Enable(mb);
		}

		internal static void RegisterCopy(MonoBehaviour mb)
		{
			behaviours.Add(mb);
		}

		internal static void Activate(GameObject go)
		{
			if (loading > 0 || go.isAsset)
				return;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed || !go.active)
					continue;
				if (!mb.awoken)
				{
					mb.awoken = true;
					SendIfPresent(mb, "Awake");
				}
				if (go.active && mb.enabledSelf && !mb.onEnableCalled)
					Enable(mb);
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
					continue;
				if (mb.onEnableCalled)
					Disable(mb);
				StopCoroutines(mb);
			}
		}

		internal static void Enable(MonoBehaviour mb)
		{
			mb.onEnableCalled = true;
			SendIfPresent(mb, "OnEnable");
		}

		internal static void Disable(MonoBehaviour mb)
		{
			mb.onEnableCalled = false;
			SendIfPresent(mb, "OnDisable");
		}

		static bool Runs(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.gameObject != null && mb.gameObject.active && !mb.gameObject.isAsset && mb.enabledSelf && mb.awoken;
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour mb in behaviours.ToArray())
				{
					if (mb.started || !Runs(mb))
						continue;
					mb.started = true;
					any = true;
					SendIfPresent(mb, "Start");
				}
			}
		}

		static void Call(string phase)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && Runs(mb))
					SendIfPresent(mb, phase);
		}

		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			(Type, string, int) key = (type, name, parameterCount);
			MethodInfo found;
			if (methodCache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(InstanceMethods | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == parameterCount)
					{
						found = m;
						break;
					}
			methodCache[key] = found;
			return found;
		}

		internal static void SendIfPresent(MonoBehaviour mb, string method)
		{
			Invoke(mb, method, null, false);
		}

		internal static bool Send(GameObject go, string method, object value)
		{
			if (go == null || !go.active)
				return false;
			bool received = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
					received |= Invoke(mb, method, value, true);
			}
			return received;
		}

		// Calls a method by name the way Unity sends messages: private methods too, with or
		// without the one argument. An exception is printed and the frame goes on.
		static bool Invoke(MonoBehaviour mb, string name, object value, bool allowArgument)
		{
			Type type = mb.GetType();
			MethodInfo method = null;
			object[] args = null;
			if (allowArgument && value != null)
			{
				method = FindMethod(type, name, 1);
				if (method != null)
					args = new object[] { Convert(value, method.GetParameters()[0].ParameterType) };
			}
			if (method == null)
				method = FindMethod(type, name, 0);
			if (method == null && allowArgument)
			{
				method = FindMethod(type, name, 1);
				if (method != null)
				{
					ParameterInfo p = method.GetParameters()[0];
					args = new object[] { p.HasDefaultValue ? p.DefaultValue : (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null) };
				}
			}
			if (method == null)
				return false;
			try
			{
				object result = method.Invoke(mb, args);
				// A Start or message that is a coroutine runs as one, as in Unity.
				if (result is IEnumerator)
					StartCoroutine(mb, (IEnumerator)result);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
				return value;
			string text = value as string;
			if (text != null && type.IsEnum)
				return Enum.Parse(type, text, true);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.stack.Push(routine);
			c.lastFrame = FrameCount;
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in coroutines)
				if (c.owner == (object)owner)
					c.done = true;
			coroutines.RemoveAll(c => c.done);
		}

		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					return;
				}
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
						c.done = true;
					continue;
				}
				object current = top.Current;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					c.resumeAt = Time.time + wait.seconds;
					return;
				}
				if (current is Coroutine || current is AsyncOperation)
				{
					c.waitingOn = current;
					return;
				}
				if (current is IEnumerator)
				{
					c.stack.Push((IEnumerator)current);
					continue;
				}
				// null, a WWW (done when made) or anything else: the next frame.
				return;
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.lastFrame == FrameCount)
					continue;
				if (c.owner.destroyed || !c.owner.gameObject.active)
				{
					c.done = true;
					continue;
				}
				if (Time.time < c.resumeAt)
					continue;
				Coroutine other = c.waitingOn as Coroutine;
				if (other != null && !other.done)
					continue;
				AsyncOperation op = c.waitingOn as AsyncOperation;
				if (op != null && !op.isDone)
					continue;
				c.waitingOn = null;
				c.lastFrame = FrameCount;
				Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay)
		{
			invocations.Add(new Invocation { owner = owner, method = method, at = Time.time + delay });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		}

		static void RunInvocations()
		{
			foreach (Invocation i in invocations.ToArray())
			{
				if (Time.time < i.at || !invocations.Contains(i))
					continue;
				invocations.Remove(i);
				if (!i.owner.destroyed)
					SendIfPresent(i.owner, i.method);
			}
		}
	}
}
