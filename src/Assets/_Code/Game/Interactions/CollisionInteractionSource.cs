/*
 * Turns Unity's physics callbacks on its GameObject into interaction events sent to the other
 * object: enter callbacks build a CollisionInteractionEvent, and exit callbacks build a
 * CollisionExitInteractionEvent. Mode is a flag set tested with a bitwise AND, so collisions and
 * triggers can be switched off separately. The event's source comes from GetEventSource, which
 * subclasses can override.
 */
using Newtonsoft.Json;
using Melbetix.Config;
using UnityEngine;
using Melbetix.Events;

namespace Melbetix.SuperLucky.Interactions
{
	public class CollisionInteractionSource : Element
	{
		public CollisionInteractionSource()
		{
		}

		///元素脚本不知道真正的发出组件,也不需要知道,覆盖这个方法返回自己的基本组件即可,方便扩展
		protected virtual Component GetEventSource()
		{
			return this;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if ((Mode & CollisionInteractionSourceMode.UseCollision) != (CollisionInteractionSourceMode)0)
			{
				CollisionInteractionEvent e = new CollisionInteractionEvent(GetEventSource(), collision);
				// Delivered on the other body's transform; this side appears only as the event's
				// source.
				collision.transform.SendEvent(e);
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			if ((Mode & CollisionInteractionSourceMode.UseTrigger) != (CollisionInteractionSourceMode)0)
			{
				CollisionInteractionEvent e = new CollisionInteractionEvent(GetEventSource(), other);
				other.SendEvent(e);
			}
		}

        private void OnCollisionExit(Collision collision)
        {
            if ((Mode & CollisionInteractionSourceMode.UseCollision) != (CollisionInteractionSourceMode)0)
            {
                CollisionExitInteractionEvent e = new CollisionExitInteractionEvent(GetEventSource(), collision);
                collision.transform.SendEvent(e);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if ((Mode & CollisionInteractionSourceMode.UseTrigger) != (CollisionInteractionSourceMode)0)
            {
                CollisionExitInteractionEvent e = new CollisionExitInteractionEvent(GetEventSource(), other);
                other.SendEvent(e);
            }
        }

		/// <summary>
		/// Defaults to UseBoth; a value with neither flag set makes every callback here do nothing.
		/// </summary>
		public CollisionInteractionSourceMode Mode = CollisionInteractionSourceMode.UseBoth;
	}
}
