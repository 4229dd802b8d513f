/*
 * Handles burrow-state events raised on this element by accepting the event and playing bump
 * feedback at the event's point. It stays silent when the player is burrow-diving and dive
 * override is off. The feedback plays the default flash, star burst and sound, then every custom
 * effect name, shakes the camera, sets the player's back-flip flag, and can send the player one
 * point of Burrowed damage.
 */
using System.Collections.Generic;

using Melbetix.SuperLucky.Camera;
using static Melbetix.SuperLucky.Config.LevelSettings;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;

using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    public class BurrowBumpEffects : Element
    {
        [SerializeField]
        [FormerlySerializedAs("_shouldDamagePlayer")]
        public bool ShouldDamagePlayer;

        public bool JumpInsteadOfBump;
        public bool OverrideBurrowBumpHeight;

        public bool DoPositiveAnimationFeedback = true;

        public bool DoDefaultBurrowBumpVisualEffects = true;
        public bool DoDefaultBurrowBumpSoundEffect = true;

        [Tooltip("A list of effect names for Vfx resources or Wwise events")]
        public List<string> CustomVisualAndAudioEffectsToPlay = new List<string>();

        /// <summary>
        /// These are static and not readonly, so they are shared by every instance, and assigning
        /// one changes the default for all bump components.
        /// </summary>
        public static string DefaultBurrowBumpFlashVfx = "LightFlashSmall";
        public static string DefaultBurrowBumpStarBurstVfx = "StarBurst";
        public static string DefaultBurrowBumpSfx = "Lucky_Burrow_Bump_Base";

        public float BurrowBumpHeightOverride = 3.5f;
        public float CameraShakeIntensityScaleFactor = 1.0f;

        [SerializeField]
        private bool _overrideBumpOnDive = true;

        private void Start()
        {
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
        }

        private void OnBurrowStateEvent(BurrowStateEvent e)
        {
            // With _overrideBumpOnDive false, a dive leaves the event unaccepted and plays
            // nothing.
            if (PlayerController.Instance.IsBurrowDiving && !_overrideBumpOnDive)
            {
                return;
            }

            // The event is accepted even when JumpInsteadOfBump later makes the feedback do
            // nothing.
            e.Accept();
            DoCustomBurrowBumpFeedback(e.Point);
        }


        public void DoCustomBurrowBumpFeedback(Vector3 bumpLocation)
        {
            // Returning here also skips the camera shake, the back-flip flag and the damage below.
            if (JumpInsteadOfBump)
            {
                return;
            }
            if (DoDefaultBurrowBumpVisualEffects)
            {
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpFlashVfx, bumpLocation);
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpStarBurstVfx, bumpLocation);
            }
            if (DoDefaultBurrowBumpSoundEffect)
            {
                EffectUtil.PlayEffectAt(this, DefaultBurrowBumpSfx, bumpLocation);
            }

            // Custom names play after the defaults, in list order, at the same point; an empty
            // list adds nothing.
            for (int i = 0; i < CustomVisualAndAudioEffectsToPlay.Count; ++i)
            {
                EffectUtil.PlayEffectAt(this, CustomVisualAndAudioEffectsToPlay[i], bumpLocation);
            }

            CameraMotor.Instance.SetCameraShake();

            // This is assigned on every bump, so a false value clears a flag that an earlier bump
            // left true.
            PlayerController.Instance.DoBurrowBumpBackFlip = DoPositiveAnimationFeedback;

            if (ShouldDamagePlayer)
            { 
                PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Burrowed, 1, DeathType.Damage, default(Vector3), 0, false));
            }
        }

    }
}
