/*
 * Switches an NPC between burrowed and surfaced by its distance to the chase target and hides or
 * shows its renderers to match. Update surfaces it when the target comes within UnburrowDistance
 * and keeps it up for at least ResurfacedDuration; it burrows again only once the target is out of
 * range and that time has passed. ForceUnBurrow surfaces it for a given time and marks the change
 * as forced, and subclasses can override OnBurrowStateChanged to react.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    // Chases its target underground (hidden, invulnerable to motor hits) and surfaces within UnburrowDistance of it.
    public class NpcBurrowChasingController : NPCChasingController
    {
        public float UnburrowDistance = 2f;
        public float ResurfacedDuration = 2f;
        public bool StartBurrowed;
        private bool _burrowing;
        private float _surfacedUntil;

        protected virtual void Start()
        {
            if (StartBurrowed)
                SetBurrowing(true, false);
        }

        protected virtual void Update()
        {
            // With no NPC, a dead one or no target, the state stays as it is.
            if (NPC == null || !NPC.IsAlive || NPC.ChaseTarget == null)
                return;
            // Squared distances are compared, so no square root is needed.
            var near = (NPC.ChaseTarget.transform.position - transform.position).sqrMagnitude < UnburrowDistance * UnburrowDistance;
            if (_burrowing && near)
            {
                _surfacedUntil = Time.time + ResurfacedDuration;
                SetBurrowing(false, false);
            }
            else if (!_burrowing && !near && Time.time >= _surfacedUntil)
            {
                SetBurrowing(true, false);
            }
        }

        public bool IsBurrowing()
        {
            return _burrowing;
        }

        public void BeginBurrow()
        {
            SetBurrowing(true, false);
        }

        public void ForceUnBurrow(float duration)
        {
            _surfacedUntil = Time.time + duration;
            SetBurrowing(false, true);
        }

        protected void SetRenderState(bool visible)
        {
            foreach (var r in GetComponentsInChildren<Renderer>())
                r.enabled = visible;
        }

        protected virtual void OnBurrowStateChanged(bool forced)
        {
            SetRenderState(!_burrowing);
        }

        private void SetBurrowing(bool burrowing, bool forced)
        {
            // Repeated requests for the current state are ignored, so OnBurrowStateChanged runs
            // only on real changes.
            if (_burrowing == burrowing)
                return;
            _burrowing = burrowing;
            OnBurrowStateChanged(forced);
        }
    }
}
