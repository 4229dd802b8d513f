/*
 * After level placement, picks one rotation speed for the attached platform by a weighted draw
 * over the serialized settings, then randomly flips its direction.
 */
using Melbetix.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public class RotatingPlatformWonkifier : WonkifierExtension
	{
		[System.Serializable]
		class RotationSettings
		{
			public float Speed;
			/// <summary>
			/// Weight in the draw; a setting with zero or negative tickets is never entered.
			/// </summary>
			public int Tickets;
		}

		[SerializeField]
		PlatformRotating _platform;
		[SerializeField]
		List<RotationSettings> _rotationSettings;

		public override void OnWonkPhase(Wonkifier.WonkPhase phase)
		{
			if (_platform != null)
			{
				if (phase == Wonkifier.WonkPhase.PostPlacement)
				{
					Lottery<RotationSettings> lottery = new Lottery<RotationSettings>();
					for (int i=0; i < _rotationSettings.Count; ++i)
					{
						var setting = _rotationSettings[i];
						if (setting.Tickets > 0)
							lottery.Add(setting, setting.Tickets);
					}
					var result = lottery.Draw();
					if (result != null)
					{
						float speed = result.Speed;
						// Random.value above one half reverses the spin, so either direction is
						// about equally likely.
						if (Random.value > .5f)
							speed = -speed;
						_platform.SetSpeed(speed);
					}
				}
			}
		}
	}
}
