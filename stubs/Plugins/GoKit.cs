// Stand-in for the GoKit tween library: Go.to/Go.from on a Transform with a TweenConfig of position,
// rotation and scale properties. Tweens run over frames (scaled time, or real time for
// TimeScaleIndependentUpdate) and call onComplete at the end.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum EaseType
{
	Linear,
	CubicIn,
	CubicOut,
	BackOut
}

public enum UpdateType
{
	Update,
	TimeScaleIndependentUpdate
}

public abstract class AbstractTween
{
	public float duration;
	public float delay;
	public UpdateType updateType;
	public bool isComplete;
}

public class Tween : AbstractTween
{
	public object target;
	internal TweenConfig config;
	internal bool isFrom;
	internal float elapsed;
	internal bool started;
	internal Action next;
	readonly List<Action<float>> appliers = new List<Action<float>>();

	public Tween(object target, float duration, TweenConfig config)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		delay = config.delay;
		updateType = config.updateType;
	}

	internal void Begin()
	{
		started = true;
		Transform t = (Transform)target;
		foreach (TweenConfig.Property p in config.properties)
		{
			TweenConfig.Property property = p;
			if (property.kind == TweenConfig.Kind.Scale)
			{
				Vector3 from = t.localScale, to = Target(property, t.localScale);
				if (isFrom) { Vector3 swap = from; from = to; to = swap; }
				appliers.Add(e => t.localScale = Vector3.Lerp(from, to, e));
			}
			else if (property.kind == TweenConfig.Kind.Position || property.kind == TweenConfig.Kind.LocalPosition)
			{
				bool local = property.kind == TweenConfig.Kind.LocalPosition;
				Vector3 from = local ? t.localPosition : t.position;
				Vector3 to = Target(property, from);
				if (isFrom) { Vector3 swap = from; from = to; to = swap; }
				appliers.Add(e =>
				{
					Vector3 now = local ? t.localPosition : t.position;
					Vector3 value = Vector3.Lerp(from, to, e);
					// The axis-only forms leave the other axes to whoever else moves the object.
					if (property.yOnly) { now.y = value.y; value = now; }
					else if (property.zOnly) { now.z = value.z; value = now; }
					if (local) t.localPosition = value; else t.position = value;
				});
			}
			else
			{
				bool local = property.kind == TweenConfig.Kind.LocalRotation;
				Quaternion from = local ? t.localRotation : t.rotation;
				// Rotations slerp between quaternions here, so a relative turn of 360 degrees ends
				// where it began and shows no motion; GoKit interpolates Euler angles and would
				// spin the object once.
				Quaternion to = Quaternion.Euler(property.isRelative ? (local ? t.localEulerAngles : t.eulerAngles) + property.value : property.value);
				if (isFrom) { Quaternion swap = from; from = to; to = swap; }
				appliers.Add(e =>
				{
					if (local) t.localRotation = Quaternion.Slerp(from, to, e); else t.rotation = Quaternion.Slerp(from, to, e);
				});
			}
		}
	}

	static Vector3 Target(TweenConfig.Property p, Vector3 current)
	{
		return p.isRelative ? current + p.value : p.value;
	}

	internal void Apply(float ratio)
	{
		float eased = Ease(config.easeType, Mathf.Clamp01(ratio));
		foreach (Action<float> apply in appliers)
			apply(eased);
	}

	static float Ease(EaseType type, float t)
	{
		switch (type)
		{
		case EaseType.CubicIn: return t * t * t;
		case EaseType.CubicOut: t -= 1f; return t * t * t + 1f;
		case EaseType.BackOut: t -= 1f; return t * t * (2.70158f * t + 1.70158f) + 1f;
		default: return t;
		}
	}
}

public class TweenConfig
{
	internal enum Kind
	{
		Position,
		LocalPosition,
		Rotation,
		LocalRotation,
		Scale
	}

	internal class Property
	{
		public Kind kind;
		public Vector3 value;
		public bool isRelative;
		public bool yOnly;
		public bool zOnly;
	}

	internal readonly List<Property> properties = new List<Property>();
	internal EaseType easeType = EaseType.Linear;
	internal float delay;
	internal UpdateType updateType = UpdateType.Update;
	internal Action<AbstractTween> onCompleteHandler;

	TweenConfig Add(Kind kind, Vector3 value, bool isRelative, bool yOnly = false, bool zOnly = false)
	{
		properties.Add(new Property { kind = kind, value = value, isRelative = isRelative, yOnly = yOnly, zOnly = zOnly });
		return this;
	}

	// The third argument tweens only y, the fourth only z.
	public TweenConfig position(Vector3 endValue, bool isRelative = false, bool yOnly = false)
	{
		return Add(Kind.Position, endValue, isRelative, yOnly);
	}

	public TweenConfig localPosition(Vector3 endValue, bool isRelative = false, bool yOnly = false, bool zOnly = false)
	{
		return Add(Kind.LocalPosition, endValue, isRelative, yOnly, zOnly);
	}

	public TweenConfig rotation(Vector3 endValue, bool isRelative = false)
	{
		return Add(Kind.Rotation, endValue, isRelative);
	}

	public TweenConfig eulerAngles(Vector3 endValue, bool isRelative = false)
	{
		return Add(Kind.Rotation, endValue, isRelative);
	}

	public TweenConfig localEulerAngles(Vector3 endValue, bool isRelative = false)
	{
		return Add(Kind.LocalRotation, endValue, isRelative);
	}

	public TweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		return Add(Kind.Scale, endValue, isRelative);
	}

	public TweenConfig setEaseType(EaseType type)
	{
		easeType = type;
		return this;
	}

	public TweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public TweenConfig setUpdateType(UpdateType type)
	{
		updateType = type;
		return this;
	}

	public TweenConfig onComplete(Action<AbstractTween> handler)
	{
		onCompleteHandler = handler;
		return this;
	}
}

public static class Go
{
	static readonly List<Tween> tweens = new List<Tween>();
	static bool hooked;

	public static Tween to(object target, float duration, TweenConfig config)
	{
		return Add(target, duration, config, false);
	}

	public static Tween from(object target, float duration, TweenConfig config)
	{
		return Add(target, duration, config, true);
	}

	static Tween Add(object target, float duration, TweenConfig config, bool isFrom)
	{
		Tween tween = new Tween(target, duration, config);
		tween.isFrom = isFrom;
		Run(tween);
		// A from-tween shows its start values at once.
		if (isFrom && tween.delay <= 0f)
		{
			tween.Begin();
			tween.Apply(0f);
		}
		return tween;
	}

	internal static void Run(Tween tween)
	{
		tweens.Add(tween);
		if (!hooked)
		{
			hooked = true;
			lastRealTime = Time.realtimeSinceStartup;
			// Tweens advance from the host's frame loop here, not from a GoKit object in the
			// scene.
			PlayerLoop.frameUpdaters.Add(Update);
		}
	}

	static float lastRealTime;

	static void Update()
	{
		float real = Time.realtimeSinceStartup - lastRealTime;
		lastRealTime = Time.realtimeSinceStartup;
		foreach (Tween tween in tweens.ToArray())
		{
			if (!tweens.Contains(tween))
				continue;
			float dt = tween.updateType == UpdateType.TimeScaleIndependentUpdate ? real : Time.deltaTime;
			if (tween.delay > 0f)
			{
				tween.delay -= dt;
				continue;
			}
			// Only Transform targets are tweened here; any other target is dropped once its delay
			// is over, while GoKit can also tween properties of other objects.
			Transform t = tween.target as Transform;
			if (t == null)
			{
				tweens.Remove(tween);
				continue;
			}
			if (!tween.started)
				tween.Begin();
			tween.elapsed += dt;
			float ratio = tween.duration > 0f ? tween.elapsed / tween.duration : 1f;
			tween.Apply(ratio);
			if (ratio >= 1f)
			{
				tween.isComplete = true;
				tweens.Remove(tween);
				if (tween.config.onCompleteHandler != null)
					tween.config.onCompleteHandler(tween);
				if (tween.next != null)
					tween.next();
			}
		}
	}

	public static void killAllTweens()
	{
		tweens.Clear();
	}

	public static void killAllTweensWithTarget(object target)
	{
		tweens.RemoveAll(t => t.target == target);
	}
}

/// <summary>Plays its tweens one after another.</summary>
public class TweenChain : AbstractTween
{
	readonly List<Tween> chain = new List<Tween>();

	public TweenChain append(Tween tween)
	{
		if (chain.Count > 0)
			chain[chain.Count - 1].next = () => Go.Run(tween);
		chain.Add(tween);
		return this;
	}

	public void play()
	{
		if (chain.Count > 0)
			Go.Run(chain[0]);
	}
}
