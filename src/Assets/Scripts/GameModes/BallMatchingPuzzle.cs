/*
 * Runs a timed colour-matching minigame. The object starts hidden, and once it is enabled it plays
 * a countdown, unpauses the timer and spawns configured pieces one at a time, registering each
 * expected piece ID with the puzzle. Finishing the puzzle before the timer ends starts a bonus
 * stream of extra spawns. When the timer runs out, Update picks win or fail from the puzzle state,
 * plays the matching sound and destroys this puzzle's pieces.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix;

using Melbetix.Unity;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;

using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Player;

public class BallMatchingPuzzle : PuzzleController
{
    public const float AnnounceTextScale = 3f;

    [System.Serializable]
    public class SpawnInfo
    {
        public int Count;
        public GameObject Prefab;
        public string Prefix;
        /// <summary>
        /// A runtime counter that serves as the cap against Count and as the number suffix of the
        /// next piece ID. It is not kept in the serialized data.
        /// </summary>
        [System.NonSerialized]
        public int Spawned;
        public bool IsPuzzlePiece = true;
    }

    public Transform SpawnAnchor;
    public Transform AnnounceAnchor;

    public GameObject ObjectToActivateOnEnd;
    public GameObject ObjectToActivateOnWin;

    public VisualTimer Timer;
    public string Music;

    /// <summary>
    /// Makes the end-of-timer handling in Update run only once.
    /// </summary>
    bool _alreadyActivatedObject = false;

    public List<SpawnInfo> Spawns = new List<SpawnInfo>();
    public List<SpawnInfo> BonusSpawns = new List<SpawnInfo>();
    public float RandomOffset = 2f;
    public float RandomVelocity = 10f;
    public float ChaosSpawnDelay = 0.5f;

    public List<float> SpawnDelays = new List<float>();
    /// <summary>
    /// The total of regular spawns so far, used to index SpawnDelays, so later spawns reuse the
    /// last delay.
    /// </summary>
    private int _totalSpawned = 0;

    public string WinSound = "CollectObjective";
    public string FailSound = "Shameful Failure";

    /// <summary>
    /// Registers IDs Prefix_1 to Prefix_Count for each puzzle entry, which are the IDs DoSpawn
    /// hands out as Spawned rises. For example, Prefix "Red" with Count 3 gives Red_1, Red_2 and
    /// Red_3.
    /// </summary>
    void SetupRequiredPieces()
    {
        for (int i = 0; i < Spawns.Count; i++)
        {
            var spawn = Spawns[i];
            for (int j = 1; j <= spawn.Count; j++)
            {
                if (spawn.IsPuzzlePiece == true)
                {
                    Puzzle.RequirePiece(spawn.Prefix + "_" + j);
                }
            }
        }
    }

    void SpawnSingle()
    {
        DoSpawn(HelperFunctions.RandomSample(Spawns));
    }

    void DoSpawn(SpawnInfo spawnInfo)
    {
        // Incremented before use so an entry's first piece gets suffix 1, matching
        // SetupRequiredPieces.
        spawnInfo.Spawned++;
        var go = Instantiate(spawnInfo.Prefab, SpawnAnchor.position + (Random.insideUnitSphere * RandomOffset), Random.rotation);
        var piece = HelperFunctions.EnsureComponent<PuzzlePiece>(go);
        if (go.GetComponent<Rigidbody>() != null)
        {
            var dir = Quaternion.AngleAxis(Random.value * 360f, Vector3.up)
                      * Quaternion.AngleAxis(Random.value * 45f, Vector3.right)
                      * Vector3.forward;

            // Averaging with back biases throws backward and varies the speed. Yaw 180 with no
            // tilt gives back at the full RandomVelocity, while yaw 0 with no tilt cancels to
            // zero.
            dir = (dir + Vector3.back) * 0.5f;

            go.GetComponent<Rigidbody>().velocity = dir * RandomVelocity;
        }

        // Only puzzle entries get an ID and a puzzle link, although other entries still receive a
        // PuzzlePiece component.
        if (spawnInfo.IsPuzzlePiece == true)
        {
            piece.PuzzleID = Puzzle.ID;
            piece.ID = spawnInfo.Prefix + "_" + spawnInfo.Spawned;

            piece.CollectScore = 100;
            piece.CollectSound = "BallMatch_Score";
            piece.CollectOnDestroy = false;
        }
    }

    IEnumerator SpawnCraziness()
    {
        if (AnnounceAnchor != null)
        {
            Score.Show("Bonus Time!", AnnounceAnchor.position, Color.green, AnnounceTextScale, prefabName: "UI/UIScoreFlyoff");
        }

        if (BonusSpawns.Count == 0) { yield break; }

        // Cycles through the bonus entries until the timer completes. It waits ChaosSpawnDelay
        // after every entry even when that entry has reached its Count, so an exhausted list just
        // idles until time is up.
        while (Timer.IsComplete == false)
        {
            for (int i = 0; i < BonusSpawns.Count; i++)
            {
                if (Timer.IsComplete) { yield break; }
                var currentSpawn = BonusSpawns[i];
                if (currentSpawn.Spawned < currentSpawn.Count)
                {
                    DoSpawn(currentSpawn);
                }

                yield return new WaitForSeconds(ChaosSpawnDelay);
            }
        }
    }

    IEnumerator DoSpawns()
    {
        bool anySpawned = true;
        // A countdown of about three seconds, shown only when an announce anchor is set; the timer
        // is unpaused only after it.
        if (AnnounceAnchor != null)
        {
            Score.Show("Match colors!", AnnounceAnchor.position, Color.white, AnnounceTextScale, prefabName: "UI/UIScoreFlyoff");
            yield return new WaitForSeconds(1f);

            Score.Show("Ready!", AnnounceAnchor.position, Color.white, AnnounceTextScale, prefabName: "UI/UIScoreFlyoff");
            yield return new WaitForSeconds(1f);

            Score.Show("Set!", AnnounceAnchor.position, Color.yellow, AnnounceTextScale, prefabName: "UI/UIScoreFlyoff");
            yield return new WaitForSeconds(1f);

            Score.Show("Go!", AnnounceAnchor.position, Color.green, AnnounceTextScale, prefabName: "UI/UIScoreFlyoff");
        }

     
        Timer.Paused = false;
        // Required IDs are registered only now, after the countdown and the timer start.
        SetupRequiredPieces();

        // Works round-robin: each pass spawns at most one piece per entry, and the loop ends after
        // a pass that spawns nothing, which happens once every entry with a prefab has reached its
        // Count.
        while (anySpawned == true)
        {
            anySpawned = false;
            for (int i = 0; i < Spawns.Count; i++)
            {
                if (Timer.IsComplete) { yield break; }
                var currentSpawn = Spawns[i];

                if (currentSpawn.Prefab != null && currentSpawn.Spawned < currentSpawn.Count)
                {
                    // Holds the next spawn while an object is registered under the "active_ball"
                    // tag, checking every half second.
                    while (UniqueTag.GetObject("active_ball") != null)
                    {
                        yield return new WaitForSeconds(0.5f);
                    }

                    DoSpawn(currentSpawn);
                    anySpawned = true;

                    // Post-increments, then clamps. With delays [2, 1, 0.5], the spawns wait 2, 1,
                    // 0.5, 0.5 seconds, and so on.
                    var currentDelayIndex = Mathf.Clamp(_totalSpawned++, 0, SpawnDelays.Count - 1);
                    yield return new WaitForSeconds(SpawnDelays[currentDelayIndex]);
                }
            }
        }
    }

    protected override void OnPuzzleCompleted()
    {
        // Bonus spawning starts only if the puzzle is finished while time is left.
        if (Timer.IsComplete == false)
        {
            StartCoroutine(SpawnCraziness());
            GlobalEvents.Node.SendStringEvent("minigame_bonus");
        }
    }

    private void Awake()
    {
        if (ObjectToActivateOnEnd != null)
        {
            ObjectToActivateOnEnd.SetActive(false);
        }
        // The minigame starts inactive. Start, and with it the countdown, runs only when something
        // later activates this object.
        gameObject.SetActive(false);
    }

    protected override void Start()
    {
        base.Start();
        StartCoroutine(DoSpawns());

        MelbetixAudio.PostEvent(Music);
        GlobalEvents.Node.SendStringEvent("minigame_start");
        EffectUtil.PlayEffect(this, "MiniGame_Start_Button");
    }

    private void Update()
    {
        if (Timer.IsComplete == true && _alreadyActivatedObject == false)
        {
            _alreadyActivatedObject = true;

            if (ObjectToActivateOnEnd != null)
            {
                ObjectToActivateOnEnd.SetActive(true);
            }

            if (Puzzle.IsCompleted == true)
            {
                if (ObjectToActivateOnWin != null)
                {
                    ObjectToActivateOnWin.SetActive(true);
                }

                MelbetixAudio.PostEventAttached(WinSound, PlayerController.Instance.transform);
            }
            else
            {
                MelbetixAudio.PostEventAttached(FailSound, PlayerController.Instance.transform);
            }

            // Whether the game was won or lost, removes every PuzzlePiece in the scene whose
            // PuzzleID matches this puzzle, with a disappear effect.
            var foundPieces = FindObjectsOfType<PuzzlePiece>();
            for (int i = 0; i < foundPieces.Length; i++)
            {
                var piece = foundPieces[i];
                if (piece.PuzzleID == Puzzle.ID)
                {
                    EffectUtil.PlayEffect(piece, "Enemy Disappear");
                    Destroy(piece.gameObject);
                }
            }
        }
    }
}
