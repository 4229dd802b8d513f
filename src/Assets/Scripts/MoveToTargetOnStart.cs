/*
 * Places this object at MoveTarget's position, either at Start or when the named shared trigger
 * fires. It snaps there instantly, or tweens there over Duration seconds when ShouldTween is set.
 */
using UnityEngine;

using Melbetix.Core.Extensions;
using Melbetix.Unity.Events;
using Melbetix.Unity.Extensions;

public class MoveToTargetOnStart : MonoBehaviour
{
	public Transform MoveTarget;
	public bool ShouldTween;
	[SerializeField]
	private string _trigger;
	[SerializeField]
	private bool onlyMoveOnTrigger;
	public float Duration = 0.35f;

	public void Start()
	{
		if (!this.onlyMoveOnTrigger)
		{
			this.Move();
		}
		else
		{
			// Move is registered as the trigger's callback instead of running now, so the object
			// stays put until then.
			SharedTrigger.Listen(this, new System.Action(this.Move), this._trigger, -1f);
		}
	}

	private void Move()
	{
		if (this.MoveTarget != null)
		{
			if (!this.ShouldTween)
			{
				this.transform.position = this.MoveTarget.transform.position;
			}
			else
			{
				Go.to(this.transform, this.Duration, new GoTweenConfig().position(this.MoveTarget.position, false));
			}
		}
	}
}
