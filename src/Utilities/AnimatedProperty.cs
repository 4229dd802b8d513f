using System;
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Utilities {
	using Debug = UnityEngine.Debug;
	[Serializable]
	public class AnimatedProperty {
		public enum UpdateMode {
			Coroutine,
			Manual
		};

		private enum AnimBehaviour {
			Normal,
			Loop,
			PingPong
		};

		[SerializeField]
		private AnimationCurve _animationCurve = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

		[SerializeField]
		private AnimBehaviour _animBehaviour = AnimBehaviour.Normal;

		[SerializeField]
		private float _animationTime = 0.5f;

		[SerializeField]
		private bool _respectTimeScale = true;

		public float AnimationTime { get { return _animationTime; } }

		private float _progress = 0.0f;
		private Coroutine _animCoroutine = null;
		private bool _playingForward = false;
		private bool _pingPongingForward = false;
		private bool _isPlaying = false;
		private UpdateMode _updateMode = UpdateMode.Coroutine; //default to normal.

		private MonoBehaviour _behaviour = null;

		//OnUpdate Function. Called every time a value is updated in the set animation curve.
		//First Argument = Value off of the animation curve.
		private Action<float> _progressUpdatedCallback = null;
		
		//Delegate to be called when the animation completes.
		private Action _animFinishedCallback = null;

		//Delegate to be called when the animation has looped. Pingpong and Loop mode only.
		private Action _animLoopedCallback = null;

		public bool IsPlaying {
			get { return _isPlaying; }
		}

		public bool IsPlayingForward {
			get { return _playingForward; }
			set { _playingForward = value; }
		}

		public void SetUpdateMode( UpdateMode mode ) {
			_updateMode = mode;
		}

		public void SetAction( MonoBehaviour behaviour, Action<float> callback, Action finishedCallback = null, Action loopedCallback = null ) {
			_progress = 0.0f;

			_behaviour = behaviour;
			_progressUpdatedCallback = callback;
			_animFinishedCallback = finishedCallback;
			_animLoopedCallback = loopedCallback;
		}

		public void SetAnimationTime( float time ) {
			_animationTime = time;
		}

		public void Reset() {
			//Kick off another run just like we're starting a new one from the beginning.
			_progress = 0.0f;
		}

		public void ResetTo( float progress ) {
			_progress = progress;
		}

		public float SampleCurve( float sampleTime ) {
			switch( _animBehaviour ) {
				case AnimBehaviour.Normal: {
						//Clamp to ensure [0:1]
						sampleTime = Mathf.Clamp01( sampleTime );
						break;
					}

				case AnimBehaviour.Loop: {
						//Repeat sample time in the case an explicit value is set to sample this curve.
						sampleTime = Mathf.Repeat( sampleTime, 1.0f );
						break;
					}

				case AnimBehaviour.PingPong: {
						//PingPong to (probably) simulate the behavior of a curve in both 0-1 and 1-0
						sampleTime = Mathf.PingPong( sampleTime, 1.0f );
						break;
					}
			}

			return _animationCurve.Evaluate( sampleTime );
		}

		public void PlayForwards() {
			if( _behaviour == null ) {
				return;
			}


			if( _animationTime <= 0.0f ) {
				Debug.LogErrorFormat( "MelbetixPropertyAnimation has an AnimationTIme <= 0!" );
				return;
			}

			_playingForward = true;
			_pingPongingForward = true;
			_isPlaying = true;

			switch( _updateMode ) {
				case UpdateMode.Coroutine: {
						if( _animCoroutine != null ) {
							_behaviour.StopCoroutine( _animCoroutine );
						}
						_animCoroutine = _behaviour.StartCoroutine( DoAnimRoutine() );
						break;
					}
			}
		}

		public void PlayBackwards() {
			if( _behaviour == null ) {
				return;
			}

			if( _animationTime <= 0.0f ) {
				Debug.LogErrorFormat( "MelbetixPropertyAnimation has an AnimationTIme <= 0!" );
				return;
			}

			if( _animBehaviour != AnimBehaviour.Normal ) {
				//Pingpong and loop behavior has no direction.
				return;
			}

			_playingForward = false;
			_pingPongingForward = false;//if you wish to playbackwards pingpong play forwards last, youll need todo this manually
			_isPlaying = true;

			switch( _updateMode ) {
				case UpdateMode.Coroutine: {
						if( _animCoroutine != null ) {
							_behaviour.StopCoroutine( _animCoroutine );
						}
						_animCoroutine = _behaviour.StartCoroutine( DoAnimRoutine() );
						break;
					}
			}
		}

		public void Stop() {
			if( _behaviour == null ) {
				return;
			}

			_isPlaying = false;

			switch( _updateMode ) {
				case UpdateMode.Coroutine: {
						if( _animCoroutine == null ) {
							return;
						}

						_behaviour.StopCoroutine( _animCoroutine );
						_animCoroutine = null;
						break;
					}
			}
		}

		public void ManualUpdate() {
			//In case the attemps to update the coroutine after the anim has been determined to be done, but we haven't shut down the update mode;
			if( HasAnimFinished() == false ) {
				InternalUpdate();
			}
		}

		IEnumerator DoAnimRoutine() {
			while( HasAnimFinished() == false ) {
				InternalUpdate();

				yield return null;
			}
		}

		void InternalUpdate() {
			float curValue = GetProgress();
			float sampledCurve = 0.0f;

			//Call the curve, let them know the sampled value!
			sampledCurve = _animationCurve.Evaluate( curValue );
			if( _progressUpdatedCallback != null ) {
				_progressUpdatedCallback( sampledCurve );
			}

			if( HasAnimFinished() == true ) {
				//No longer playing
				_isPlaying = false;

				//Call the finished callback to alert the delegate (if present) that the Animation has finished.
				if( _animFinishedCallback != null ) {
					_animFinishedCallback();
				}
			}
		}

		bool HasAnimFinished() {
			if( _animBehaviour == AnimBehaviour.Loop || _animBehaviour == AnimBehaviour.PingPong ) {
				//Loop behaviors can never finish.
				return false;
			}

			if( _playingForward == true ) {
				return _progress >= 1.0f;
			} else {
				return _progress <= 0.0f;
			}
		}

		float GetProgress() {
			//Get Times that we'll be using in the following loop
			float curValue = 0.0f;
			float prevValue = _progress;

			if( _playingForward == true ) {
				//Increment value by the time since the previous frame.
				_progress = (_respectTimeScale ? Time.deltaTime : Time.unscaledDeltaTime) / _animationTime + _progress;
            }
			else {
				//Decrement value by the time since the previous frame.
				_progress = _progress - ((_respectTimeScale ? Time.deltaTime : Time.unscaledDeltaTime) / _animationTime);
            }

			switch( _animBehaviour ) {
				case AnimBehaviour.Normal: {
						//Clamp to ensure [0:1]
						curValue = Mathf.Clamp01( _progress );
                        _progress = curValue;
                        break;
					}

				case AnimBehaviour.Loop: {
						//Repeat time to ensure [0:1]
						curValue = Mathf.Repeat( _progress, 1.0f );

						//Remap previous value to 0,1 as well to get an accurate comparison to see if we've looped.
						float cachedPrevVal = Mathf.Repeat( prevValue, 1.0f );

						if( _playingForward == true && cachedPrevVal > curValue
							|| _playingForward == false && cachedPrevVal < curValue ) {
							//We've flipped over our mod operator and have started over at 0.0f (or 1.0f in the case we're going backwards)

							//Call our callback to let affected parties know that we've looped!
							if( _animLoopedCallback != null ) {
								_animLoopedCallback();
							}
						}
						break;
					}

				case AnimBehaviour.PingPong: {
						//PingPong to get 1-0 or 0-0 sample behavior
						float prevPingPong = Mathf.PingPong( prevValue, 1.0f );
						curValue = Mathf.PingPong( _progress, 1.0f ); //Store the sample value for the current frame

						if( _pingPongingForward == true && prevPingPong > curValue
							|| _pingPongingForward == false && prevPingPong < curValue ) {
							//We know that when a loop occurs in a PingPong, it will be the value will be less/ greater than the previous.
							//Since it's going to a specific place

							_pingPongingForward = !_pingPongingForward; //Flip the direction

							//Call our callback to let affected parties know that we've turned around!
							if( _animLoopedCallback != null ) {
								_animLoopedCallback();
							}
						}
						break;
					}
			}

			return curValue;
		}
	}
}
