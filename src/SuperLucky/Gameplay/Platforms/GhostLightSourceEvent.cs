/*
 * Holds the settings of one light-source interaction, fixed at construction: passive and blast
 * radii, visibility decay timing, and whether it is a blast.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace SuperLucky.Gameplay.Platforms
{
	public class GhostLightSourceEvent : InteractionEvent
	{
		public GhostLightSourceEvent(Component source, float passiveRadius, float blastRadius, bool isGlobal, float visibilityDecayDelay, float visibilityDecayRate, bool isBlast)
		: base(source)
		{
			this.PassiveRadius = passiveRadius;
			this.IsGlobal = isGlobal;
			// For a global event the given blast radius is ignored and the large constant is used
			// instead.
			this.BlastRadius = this.IsGlobal ? GhostLightSourceEvent.GlobalBlastRadius : blastRadius;
			this.VisibilityDecayDelay = visibilityDecayDelay;
			this.VisibilityDecayRate = visibilityDecayRate;
			this.IsBlast = isBlast;
			
			// Only blasts stamp the current time, so for other events LastBlastTime stays 0.
			if (this.IsBlast)
			{
				this.LastBlastTime = Time.time;
			}
		}

		public float PassiveRadius { get; private set; }
		public float BlastRadius { get; private set; }
		public bool IsGlobal { get; private set; }
		public bool IsBlast { get; private set; }
		public float VisibilityDecayDelay { get; private set; }
		public float VisibilityDecayRate { get; private set; }
		public float LastBlastTime { get; private set; }

		private const float GlobalBlastRadius = 10000.0f;
	}
}
