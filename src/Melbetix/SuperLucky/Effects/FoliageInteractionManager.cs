/*
 * Collects the foliage pushes that FoliageInteraction components submit during Update. In
 * LateUpdate it uploads the ten nearest of each kind to global shader arrays, then clears both
 * lists for the next frame. Distance is measured to PlayerController.Instance when each push is
 * added, so pushes nearest the player win when more than ten exist. The first instance to start
 * becomes the shared Instance.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Effects
{
    public class FoliageInteractionManager : MonoBehaviour
	{
		public static FoliageInteractionManager Instance;

		#region PRIVATE
		/// <summary>
		/// Each array has a fixed 10 slots, matching the cap in LateUpdate. The count sent as
		/// _TotalFPC or _TotalFPW tells how many slots are current this frame; later slots keep
		/// values from earlier frames.
		/// </summary>
		private Vector4[] _FPCpositions = new Vector4[10];
		private float[] _FPCintensities = new float[10];
		private Vector4[] _FPCvelocities = new Vector4[10];

		private Vector4[] _FPWpositions = new Vector4[10];
		private Vector4[] _FPWproperties = new Vector4[10];

		private List<FoliagePushConstant> _fpcList;
		private List<FoliagePushWave> _fpwList;

		private PlayerController _player;
		#endregion

		void Start()
		{
			if (Instance == null)
				Instance = this;
			else
				Destroy(this);

			_fpcList = new List<FoliagePushConstant>();
			_fpwList = new List<FoliagePushWave>();

			FindPlayer();
		}

		private void FindPlayer()
		{
			_player = PlayerController.Instance;
		}

		public void AddPushConstant(Vector3 position, float size, float intensity, Vector3 velocity)
		{
			FoliagePushConstant fpc = new FoliagePushConstant();
			fpc.Position = position;
			fpc.Size = size;
			fpc.Intensity = intensity;
			// Distance is taken from the player's position at submission time and is used only to
			// rank pushes.
			fpc.Distance = Vector3.Distance(position, _player.transform.position);
			fpc.Velocity = velocity;

			_fpcList.Add(fpc);
		}

		public void AddPushWave(Vector3 position, float size, float intensity, float speed, float frequency, float startTime)
		{
			FoliagePushWave fpw = new FoliagePushWave();
			fpw.Position = position;
			fpw.Size = size;
			fpw.Intensity = intensity;
			fpw.Speed = speed;
			fpw.Frequency = frequency;
			fpw.StartTime = startTime;
			fpw.Distance = Vector3.Distance(position, _player.transform.position);

			_fpwList.Add(fpw);
		}

		int CompareConstant(FoliagePushConstant a, FoliagePushConstant b) => a.Distance.CompareTo(b.Distance);
		int CompareWave(FoliagePushWave a, FoliagePushWave b) => a.Distance.CompareTo(b.Distance);

		/// <summary>
		/// LateUpdate runs after every Update in the frame, so all pushes submitted that frame are
		/// present. Because both lists are cleared at the end, a source has to resubmit each frame
		/// to stay active.
		/// </summary>
		void LateUpdate()
		{
			if (_player == null)
			{
				FindPlayer();
			}

			// Sorting is ascending by distance, so index 0 is nearest the player. For example,
			// with 12 pushes the two farthest are dropped.
			_fpcList.Sort(CompareConstant);
			_fpwList.Sort(CompareWave);

			int FPClistCount = 0;

			for (int i = 0; i < _fpcList.Count; i++)
			{
				if (i < 10)
				{
					// Size is packed into w, so one vector carries both the position and the
					// radius.
					_FPCpositions[i] = new Vector4(_fpcList[i].Position.x, _fpcList[i].Position.y, _fpcList[i].Position.z, _fpcList[i].Size);
					_FPCintensities[i] = _fpcList[i].Intensity;
					_FPCvelocities[i] = new Vector4(_fpcList[i].Velocity.x, _fpcList[i].Velocity.y, _fpcList[i].Velocity.z, 0);

					FPClistCount++;

					continue;
				}
				break;
			}

			Shader.SetGlobalVectorArray("_FPCpositions", _FPCpositions);
			Shader.SetGlobalFloatArray("_FPCintensities", _FPCintensities);
			Shader.SetGlobalVectorArray("_FPCvelocities", _FPCvelocities);
			Shader.SetGlobalInt("_TotalFPC", FPClistCount);

			int FPWlistCount = 0;

			for (int i = 0; i < _fpwList.Count; i++)
			{
				if (i < 10)
				{
					_FPWpositions[i] = new Vector4(_fpwList[i].Position.x, _fpwList[i].Position.y, _fpwList[i].Position.z, _fpwList[i].Size);
					// Intensity, speed, frequency and start time go into x, y, z and w in that
					// order. Any change here has to be mirrored wherever _FPWproperties is read.
					_FPWproperties[i] = new Vector4(_fpwList[i].Intensity, _fpwList[i].Speed, _fpwList[i].Frequency, _fpwList[i].StartTime);

					FPWlistCount++;

					continue;
				}
				break;
			}

			Shader.SetGlobalVectorArray("_FPWpositions", _FPWpositions);
			Shader.SetGlobalVectorArray("_FPWproperties", _FPWproperties);
			Shader.SetGlobalInt("_TotalFPW", FPWlistCount);


			_fpcList.Clear();
			_fpwList.Clear();
		}
	}
}
