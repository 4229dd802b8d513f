/*
 * Runs a juggling encounter in which balls held around the NPC are thrown one at a time at the
 * player while the NPC has a target. Damage from one of its own child objects counts as a returned
 * volley. ChangeStateTo respawns balls and resets counters in Passive and refills health in
 * Active. Once every ball is launched, it either starts the reward coroutine or enrages the NPC.
 * DoUpdate allows only one volley in flight. Its cooldown runs from the moment the previous volley
 * returns, and OnDamage primes the timer so the next ball goes at once. DealRewards throws the
 * rewards at the player, then kills the NPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Npc.Behaviors;
using Melbetix.SuperLucky.Gameplay.ProjectileSystem;
using Melbetix.SuperLucky.Gameplay.Character;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    [RequireComponent(typeof(CharacterHealth))]
    public class NpcJugglerDefaultController : NPCControllerElement
    {
        /// <summary>
        /// None exists only as the initial value, which lets the first ChangeStateTo(Passive) in
        /// Start run instead of being skipped as a repeat.
        /// </summary>
        private enum State { None, Passive, Active, Enraged, Reward }

        [SerializeField]
        private float _aggroRadius = 30.0f;
        [SerializeField]
        private GameObject _ballPrefab;
        [SerializeField]
        private GameObject _rewardPrefab;
        [SerializeField]
        private int _numBalls = 3;
        [SerializeField]
        private int _numRewards = 10;
        [SerializeField]
        private float _launchCooldown = 1.5f;
        [SerializeField]
        private float _vollyWindUpTime;

        /// <summary>
        /// Volleys launched and returned since the last Passive reset; their ratio sets the reward
        /// count.
        /// </summary>
        private int _volliesLaunched;
        /// <summary>
        /// The ball currently in flight, cleared by OnDamage; while set, no further ball is
        /// launched.
        /// </summary>
        private JugglerBall _activeVolly;
        /// <summary>
        /// One slot per ball; a slot is emptied when its ball is launched and refilled only on
        /// entering Passive.
        /// </summary>
        private JugglerBall[] _activeBalls;
        private float _timeSinceLastLaunch;
        private int _volliesReturned;
        private State _currentState;
        private CharacterHealth _health;
        private float _startTime;


        private void Start()
        {
            _health = GetComponent<CharacterHealth>();
            _activeBalls = new JugglerBall[_numBalls];
            _startTime = Time.deltaTime;
            ChangeStateTo(State.Passive);
            Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
            Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        }

        private void OnTargetChange(NPCTargetChangedEvent e)
        {
            if (NPC.Target != null)
            {
                ChangeStateTo(State.Active);
            }
            else
            {
                ChangeStateTo(State.Passive);
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            // Only the Active state launches balls; Enraged and Reward leave the rest of this
            // method idle.
            if (NPC.Target == null || _currentState != State.Active)
            {
                return;
            }

            if (_activeVolly != null)
            {
                // Holding the timer at zero while a volley is in flight makes the cooldown count
                // from the volley's return, not from its launch.
                _timeSinceLastLaunch = 0.0f;
                return;
            }

            int launchedBall = -1;
            // Picks the lowest-index slot that still holds a ball; -1 means all balls are out.
            for (int i = 0; i < _activeBalls.Length; ++i)
            {
                if (_activeBalls[i] == null)
                {
                    continue;
                }
                launchedBall = i;
                break;
            }

            // Once as many volleys as balls have been launched, the outcome depends on returns:
            // none gives Enraged, any gives Reward.
            if (_currentState != State.Enraged && _volliesLaunched == _numBalls)
            {
                ChangeStateTo(_volliesReturned == 0 ? State.Enraged : State.Reward);
            }

            _timeSinceLastLaunch += Time.deltaTime;
            // Entering Active sets the timer to cooldown minus 0.25, so with the default 1.5 s the
            // first ball leaves 0.25 s after activation.
            if (launchedBall >= 0 && _timeSinceLastLaunch >= _launchCooldown)
            {
                LaunchVolly(_activeBalls[launchedBall]);
                // Emptying the slot keeps that ball from being launched again before the next
                // Passive refill.
                _activeBalls[launchedBall] = null;
            }
        }

        private void OnDamage(DamageInteractionEvent e)
        {
            // Balls are spawned as children of this transform, and only damage whose source has
            // this transform as parent is accepted and counted as a returned volley.
            if (e.SourceObject.transform.parent == transform)
            {
                e.Accept();
                _volliesReturned++;
                // A full cooldown on the timer lets DoUpdate launch the next ball on its following
                // call.
                _timeSinceLastLaunch = _launchCooldown;
                _activeVolly = null;
            }
        }

        private IEnumerator DealRewards(GameObject reward, int numRewards, Vector3 origin)
        {

            if (reward == null || numRewards == 0)
            {
                yield return null;
            }

            yield return new WaitForSeconds(.15F);

            // Flight time shrinks by 0.1 s per reward, down to a floor of 0.5 s: reward 0 takes
            // 1.5 s, reward 5 takes 1.0 s, and reward 10 onward takes 0.5 s.
            float initialTimeToTarget = 1.5F;
            List<GameObject> rewards = new List<GameObject>();

            for (int i=0; i < numRewards; ++i)
            {
                Quaternion direction = Quaternion.AngleAxis(Random.value * 360F, Vector3.up);
                GameObject spawned = Instantiate(reward, origin, direction);
                float timeToTarget = Mathf.Max(initialTimeToTarget - (i * 0.1F), 0.5F);
                Vector3 launchPosition = PlayerController.Instance.GetTargetingPositionWithVariance(0, i);
                // Each reward ignores collisions with the juggler and with every reward thrown
                // before it.
                HelperFunctions.ToggleIgnoreCollision(spawned.transform, transform, true);
                for (int j=0; j < rewards.Count; ++j)
                {
                    HelperFunctions.ToggleIgnoreCollision(spawned.transform, rewards[j].transform, true);
                }

                HelperFunctions.LaunchAndHitExactTime(spawned.transform, launchPosition, timeToTarget);
                rewards.Add(spawned);
                // The gap between throws is 0.2/(i+1) seconds: 0.2 s, then 0.1 s, then about 0.067
                // s.
                yield return new WaitForSeconds(.2F / (i + 1));

            }
            yield return new WaitForSeconds(.5F);
            // The NPC dies only after all rewards are out and a further half second has passed.
            NPC.Die(DeathType.Damage, DamageType.Default);
        }

        private JugglerBall SpawnBall(int index)
        {
            GameObject ball = Instantiate(_ballPrefab, transform, false);
            // Balls sit at a fixed local offset above and in front of the juggler, with their
            // colliders switched off.
            ball.transform.localPosition = new Vector3(0, 1, 1.5F);
            JugglerBall jugglerBall = ball.GetComponent<JugglerBall>();
            HelperFunctions.ToggleAllColliders(jugglerBall.transform, false);

            ProjectileMoverCircular circularMover = HelperFunctions.FindComponent<ProjectileMoverCircular>(ball);
            if (circularMover != null)
            {
                // Spreads the balls evenly around the circle; with three balls, they sit at 0, 120
                // and 240 degrees.
                circularMover.PositionOnCircle = index * 360f / _activeBalls.Length;
                circularMover.Initialize(Time.time - _startTime);
            }

            return jugglerBall;
        }

        private void ChangeStateTo(State state)
        {
            if (_currentState == state)
            {
                return;
            }

            // Reward and Enraged leave this as None, so any remaining balls are switched to the
            // None state.
            JugglerBall.State newBallState = JugglerBall.State.None;
            switch (state)
            {
                case State.Reward:
                    // A single return yields one reward. Otherwise the count scales by the share
                    // returned, using integer division: 10 rewards with 2 of 3 returned gives 20/3
                    // = 6.
                    StartCoroutine(DealRewards(_rewardPrefab, _volliesReturned == 1 ? 1 : ((_numRewards * _volliesReturned) / _volliesLaunched), transform.position + Vector3.up * 2));
                    break;
                case State.Passive:
                    newBallState = JugglerBall.State.Normal;
                    // Passive resets the counters and respawns a ball in every empty slot, so
                    // losing the target restarts the encounter with a full set.
                    _volliesReturned = _volliesLaunched = 0;
                    _activeVolly = null;
                    for (int i = 0; i < _activeBalls.Length; ++i)
                    {
                        if (_activeBalls[i] != null)
                        {
                            continue;
                        }
                        _activeBalls[i] = SpawnBall(i);
                    }
                    break;
                case State.Active:
                    // Adding MaxHealth refills health each time Active is entered.
                    _health.AddHealth(_health.MaxHealth);
                    newBallState = JugglerBall.State.Active;
                    _timeSinceLastLaunch = _launchCooldown - 0.25F;
                    break;
                case State.Enraged:
                    {
                        GameObject target = NPC.Target;
                        // The same target is restored after chasing is enabled, and health is then
                        // set to 1.
                        NPC.Target = null;
                        NPC.ChaseEnabled = true;
                        NPC.Target = target;
                        _health.CurrentHealth = 1;
                        break;
                    }
            }
            for (int i = 0; i < _activeBalls.Length; ++i)
            {
                if (_activeBalls[i] == null)
                {
                    continue;
                }
                _activeBalls[i].ChangeStateTo(newBallState);
            }
            // The new state is recorded only after the switch and the ball updates have run.
            _currentState = state;
        }

        private void LaunchVolly(JugglerBall volly)
        {
            // Only one volley may be in flight; a second call logs an error and launches nothing.
            if (_activeVolly != null)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogError("Failed to start volly launch, already launched a volly");
                return;
            }
            Vector3 target = PlayerController.Instance.GetBestTargetingPosition();
            // The last ball of the set is aimed 5 units above the usual targeting point.
            if (_currentState == State.Active && _volliesLaunched == _numBalls - 1)
            {
                target += Vector3.up * 5;
            }
            volly.LaunchAt(target);
            _volliesLaunched++;
            _activeVolly = volly;
        }
    }
}
