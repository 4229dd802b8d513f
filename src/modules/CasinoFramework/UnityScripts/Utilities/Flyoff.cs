/*
 * Spawns colored floating text labels at world positions through a static entry point that reads
 * the prefab and timing settings of the most recently awoken scene instance. Each label pops from
 * a tiny scale past a large one to its hold scale, pauses, shrinks away and is then destroyed, all
 * driven by one tween chain.
 */
using System;
using UnityEngine;

	public class Flyoff : MonoBehaviour
	{
		public enum Type
		{
			Damage,
			Score,
			Combo,
			Info
		}

		/// <summary>
		/// Set in Awake, so the last Flyoff to wake wins; Create returns null until one exists.
		/// </summary>
		private static Flyoff _instance;

		// PreFab
		[SerializeField] private GameObject FlyoffPrefab;

		// Animation
		[SerializeField] private float _tweenInDuration = 0.25f;
		[SerializeField] private float _holdDuration = 2f;
		[SerializeField] private float _fadeOutDuration = 0.5f;
		/// <summary>
		/// Start point of the intro and end target of the fade, kept near zero so labels appear and
		/// vanish from almost nothing.
		/// </summary>
		[SerializeField] private float _smallScale = 0.001f;
		[SerializeField] private float _largeScale = 2f;
		[SerializeField] private float _holdScale = 1f;

		private void Awake()
		{
			_instance = this;
		}

		/// <summary>
		/// scaleMultiplier scales every intro path point but not the fade target;
		/// holdTimeMultiplier only stretches the pause, so 1.5 turns the default 2 s hold into 3 s.
		/// </summary>
		public static GameObject Create(string text, Type type, Vector3 position, float scaleMultiplier = 1f,
		                                float holdTimeMultiplier = 1f)
		{
			if (_instance == null)
				return null;

			Color c;
			switch (type)
			{
				case Type.Combo:
					c = new Color(1.0f, 0.4f, 0.0f);
					break;
				case Type.Damage:
					c = Color.red;
					break;
				case Type.Score:
					c = Color.green;
					break;
				case Type.Info:
					c = Color.white;
					break;
				default:
					// Reached only for integers cast to Type outside the declared values.
					c = Color.white;
					break;
			}

			GameObject flyoff = Instantiate(_instance.FlyoffPrefab, position, Quaternion.identity);
			flyoff.GetComponent<TextMesh>().text = text;
			// Reading Renderer.material gives this label its own material instance, so the color
			// does not change the shared one.
			flyoff.GetComponent<Renderer>().material.color = c;

			// With defaults the path runs 0.001 to 2 to 1 in 0.25 s, giving an overshoot pop.
			GoTween introTween = new GoTween(flyoff.transform,
			                                 _instance._tweenInDuration,
			                                 new GoTweenConfig().scalePath(
			                                                               new GoSpline(new[]
			                                                                            {
				                                                                            _instance._smallScale*
				                                                                            scaleMultiplier*Vector3.one,
				                                                                            _instance._largeScale*
				                                                                            scaleMultiplier*Vector3.one,
				                                                                            _instance._holdScale*
				                                                                            scaleMultiplier*Vector3.one,
			                                                                            })));

			GoTween fadeTween = new GoTween(flyoff.transform,
			                                _instance._fadeOutDuration,
			                                new GoTweenConfig().scale(_instance._smallScale));

			GoTweenChain tweenChain = new GoTweenChain();
			tweenChain.append(introTween)
				.appendDelay(_instance._holdDuration*holdTimeMultiplier)
				.append(fadeTween);
			// With defaults the chain lasts 0.25 + 2 + 0.5 = 2.75 s; the completion handler then
			// destroys the label.
			tweenChain.autoRemoveOnComplete = true;
			tweenChain.play();
			tweenChain.setOnCompleteHandler((AbstractGoTween) => { Destroy(flyoff); });
			return flyoff;
		}
	}
