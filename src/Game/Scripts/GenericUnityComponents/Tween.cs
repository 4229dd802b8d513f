/*
 * Runs per-frame interpolations that are bound to a component. The static factories build a
 * TweenInstance, get a GenericTween on the required object through EnsureComponent, and queue the
 * tween in its list. Each Update advances progress by elapsed time divided by duration and can
 * reshape it through ProgressConverter. It then calls the callback and fires OnComplete on the
 * frame the tween finishes. A tween ends when progress reaches 1, when it is canceled, or when its
 * required object is destroyed. The bool variant cancels itself when its callback returns false.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using UnityEngine;

public class GenericTween : MonoBehaviour
{
	public class TweenInstance
	{
		public float Progress;

		public Action OnComplete;

		public TweenInstance(TweenCallback callback, Component requiredObject, float duration, bool useSystemTime)
		{
			Callback = callback;
			RequiredObject = requiredObject;
			// A duration of 0.5 gives a TimeScale of 2, so at 60 fps progress rises by about 0.033
			// per frame and reaches 1 after about 30 frames.
			TimeScale = 1f / duration;
			UseSystemTime = useSystemTime;
		}

		public TweenCallback Callback { get; protected set; }

		public TweenProgressConverterCallback ProgressConverter { get; set; }

		public Component RequiredObject { get; private set; }

		public float TimeScale { get; private set; }

		public bool IsCanceled { get; set; }

		/// <summary>
		/// The RequiredObject check uses Unity's equality, so destroying the component ends the
		/// tween.
		/// </summary>
		public bool IsComplete => IsCanceled || Progress >= 1f || RequiredObject == null;

		public bool UseSystemTime { get; private set; }
	}

	public class TweenBoolInstance : TweenInstance
	{
		private TweenBoolCallback _boolCallback;

		public TweenBoolInstance(TweenBoolCallback callback, Component requiredObject, float duration, bool useSystemTime)
			: base(null, requiredObject, duration, useSystemTime)
		{
			_boolCallback = callback;
			// The wrapper turns a false return into cancellation. Because IsComplete counts
			// cancellation, Update still calls OnComplete on that frame.
			base.Callback = DoCallback;
		}

		private void DoCallback(float progress)
		{
			if (!_boolCallback(progress))
			{
				IsCanceled = true;
			}
		}
	}

	public delegate void TweenCallback(float ratio);

	public delegate bool TweenBoolCallback(float ratio);

	public delegate float TweenProgressConverterCallback(float ratio);

	private List<TweenInstance> _tweens = new List<TweenInstance>();

	private void Update()
	{
		int i = 0;
		while (i < _tweens.Count)
		{
			TweenInstance tweenInstance = _tweens[i];
			// Finished tweens are removed at the start of the next Update. The index is not
			// advanced after RemoveAt, because the next tween shifts into slot i.
			if (tweenInstance.IsComplete)
			{
				_tweens.RemoveAt(i);
				continue;
			}
			// The index is advanced before the try, so a throwing callback cannot stall the loop.
			// The exception is logged, and the tween is tried again on the next frame.
			i++;
			try
			{
				float deltaTime = (tweenInstance.UseSystemTime ? Game.SystemDeltaTime : Time.deltaTime);
				// Clamping at 1 means the last callback receives the exact end value, or the
				// converted value of 1.
				tweenInstance.Progress = Mathf.Min(1f, tweenInstance.Progress + deltaTime * tweenInstance.TimeScale);
				float convertedProgress = ((tweenInstance.ProgressConverter != null) ? tweenInstance.ProgressConverter(tweenInstance.Progress) : tweenInstance.Progress);
				tweenInstance.Callback(convertedProgress);
				if (tweenInstance.IsComplete && tweenInstance.OnComplete != null)
				{
					tweenInstance.OnComplete();
				}
			}
			catch (Exception exception)
			{
				DebugMelbetix.LogException(exception);
			}
		}
	}

	public static TweenInstance Create(Component requiredObject, TweenCallback callback, float duration, bool useSystemTime = false)
	{
		TweenInstance tweenInstance = new TweenInstance(callback, requiredObject, duration, useSystemTime);
		GenericTween genericTween = requiredObject.EnsureComponent<GenericTween>();
		genericTween._tweens.Add(tweenInstance);
		return tweenInstance;
	}

	public static TweenInstance CreateWithBool(Component requiredObject, TweenBoolCallback callback, float duration, bool useSystemTime = false)
	{
		TweenBoolInstance tweenBoolInstance = new TweenBoolInstance(callback, requiredObject, duration, useSystemTime);
		GenericTween genericTween = requiredObject.EnsureComponent<GenericTween>();
		genericTween._tweens.Add(tweenBoolInstance);
		return tweenBoolInstance;
	}

	public static TweenInstance MoveTo(Transform target, Vector3 position, float duration, bool sineLerp = false, bool useSystemTime = false)
	{
		// The start position is captured when the tween is created, and each frame overwrites the
		// position from it. Any other movement made during the tween is lost.
		Vector3 initialPosition = target.position;
		TweenInstance tween = Create(target, delegate(float ratio)
		{
			target.position = Vector3.Lerp(initialPosition, position, ratio);
		}, duration, useSystemTime);
		if (sineLerp)
		{
			tween.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
		}
		return tween;
	}

	public static TweenInstance RotateTo(Transform target, Quaternion rotation, float duration, bool sineLerp = false, bool useSystemTime = false)
	{
		Quaternion initialRotation = target.rotation;
		TweenInstance tween = Create(target, delegate(float ratio)
		{
			target.rotation = Quaternion.Lerp(initialRotation, rotation, ratio);
		}, duration, useSystemTime);
		if (sineLerp)
		{
			tween.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
		}
		return tween;
	}

	public static TweenInstance ScaleTo(Transform target, Vector3 initialScale, Vector3 targetScale, Action<Vector3> scaleReceiver, float duration, bool sineLerp = false, bool useSystemTime = false)
	{
		TweenInstance tween = Create(target, delegate(float ratio)
		{
			Vector3 scale = Vector3.Lerp(initialScale, targetScale, ratio);
			// A receiver lets the caller apply the scale somewhere other than target.localScale.
			if (scaleReceiver != null)
			{
				scaleReceiver(scale);
			}
			else
			{
				target.localScale = scale;
			}
		}, duration, useSystemTime);
		tween.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
		return tween;
	}

	public static TweenInstance ScaleTo(Transform target, Vector3 scale, float duration, bool sineLerp = false, bool useSystemTime = false)
	{
		// Starts from the current localScale and writes the result straight back to it.
		return ScaleTo(target, target.localScale, scale, null, duration, sineLerp, useSystemTime);
	}
}
