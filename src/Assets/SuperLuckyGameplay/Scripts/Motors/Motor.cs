/*
 * Abstract base for movement controllers: subclasses supply input reading, per-step motion and
 * enable/disable hooks. TakeDamage forwards the event to DamageFeedback only when one is assigned.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Motors
{
	public abstract class Motor : Element
	{
		protected Quaternion CurrentRotation;
		protected delegate void DamageTaken(HealthStateChangeEvent e);
		protected DamageTaken DamageFeedback;

		[field: SerializeField]
		protected float Speed { get; set; }

		public abstract void EvaluateInput();

		public virtual void TakeDamage(HealthStateChangeEvent e)
		{
			if (DamageFeedback != null)
			{
				DamageFeedback(e);
			}
		}

		public abstract bool ApplyMotor();
		public abstract void OnMotorEnabled();
		public abstract void OnMotorDisabled();
	}
}
