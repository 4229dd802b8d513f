/*
 * Spawns river log prefabs at this object's position and facing, then hands each one its speed,
 * lifetime and spike flag through RiverLogMover. When enabled with prewarm on, it first fills the
 * river with logs spread ahead along the forward axis, as though spawning had already been
 * running. FixedUpdate then spawns a new log every logSpawnTimer seconds after an initial delay.
 * An optional cap on the total number of logs is shared by both paths.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Bog
{
    public class RiverLogSpawner : Element
    {
        public GameObject riverLog = null;
        public float riverLogSpeed = 3.5f;
        public float riverLogLife = 70f;
        public float logSpawnTimer = 7f;
        public bool useMaxLogs = false;
        public int maxLogs = 0;
        public float delaySpawnTimer = 0;
        public bool useSpikes = false;

        public bool prewarm = true;

        public bool startLogs = false;
        public float logTimer = 0;
        public float delaySTimer = 0;
        /// <summary>
        /// Logs spawned so far by both prewarm and FixedUpdate; nothing decrements it, so maxLogs
        /// caps the total over the spawner's lifetime.
        /// </summary>
        private int currLogs = 0;
        private Vector3 _spawnPos;
        private Quaternion _spawnRot;

        void Start()
        {
            if (riverLog == null)
            {
                return;
            }

            _spawnPos = transform.position;
            _spawnRot = transform.rotation;
        }

        private void OnEnable()
        {
            if (prewarm)
            {
                StartCoroutine(Prewarm());
            }
        }

        private IEnumerator Prewarm()
        {
            // OnEnable runs before Start, so waiting a frame lets Start fill _spawnPos and
            // _spawnRot before any log is placed.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            float lifeRemaining = riverLogLife;
            // Each log i is placed as though it had spawned i intervals ago, so it sits further
            // along and has less life left. With life 70, timer 7 and speed 3.5, that gives ten
            // logs at offsets 0, 24.5, 49 and so on, with life 70, 63, and so on down to 7.
            for (int i = 0; lifeRemaining > 0; i++)
            {
                float logOffset = riverLogSpeed * i * logSpawnTimer;
                if (useMaxLogs &&
                    maxLogs > currLogs)
                {
                    //spawn current log
                    if (lifeRemaining > 0)
                    {
                        SpawnLog(lifeRemaining, logOffset);
                        currLogs++;
                    }
                }
                else if (!useMaxLogs &&
                    lifeRemaining > 0)
                {
                    SpawnLog(lifeRemaining, logOffset);
                }

                // The loop keeps running after the cap is reached; it just spawns nothing more.
                lifeRemaining -= logSpawnTimer;
            }

            yield return null;
        }

        private GameObject SpawnLog(float lifeRemaining, float offset = 0f)
        {
            GameObject currentLog = Instantiate(riverLog, _spawnPos + (transform.forward * offset), _spawnRot);
            // The spawned prefab is expected to carry a RiverLogMover.
            currentLog.GetComponent<RiverLogMover>().SetupLog(riverLogSpeed, lifeRemaining, useSpikes);

            DisableOutsideOfLongRange disabler = currentLog.GetComponent<DisableOutsideOfLongRange>();
            if (disabler != null)
            {
                disabler.enabled = false;
            }

            return currentLog;
        }

        void FixedUpdate()
        {
            if (riverLog == null)
            {
                return;
            }

            logTimer += Time.deltaTime;
            // Time.deltaTime inside FixedUpdate returns the fixed step length.
            delaySTimer += Time.deltaTime;
            if (delaySTimer > delaySpawnTimer)
            {
                // Once set, startLogs is never cleared here, so the delay applies only once.
                startLogs = true;
            }
            if (startLogs)
            {
                // logTimer also grows during the delay, so the first log can appear as soon as the
                // delay ends. Once the cap is reached, logTimer is no longer reset and no further
                // logs spawn.
                if (logTimer > logSpawnTimer)
                {
                    //use max limit and check
                    if (useMaxLogs &&
                        maxLogs > currLogs)
                    {
                        //spawn current log
                        GameObject currentLog = SpawnLog(riverLogLife);
                        // Only logs spawned here get the Spawn animation and a timer reset;
                        // prewarmed logs skip both.
                        LogSpawned(currentLog);
                        currLogs++;

                    }
                    else if (!useMaxLogs)
                    {
                        GameObject currentLog = SpawnLog(riverLogLife);
                        LogSpawned(currentLog);
                    }
                }
            }
        }

        private void LogSpawned(GameObject currentLog)
        {
            logTimer = 0f;
            Animator animator = currentLog.GetComponentInChildren<Animator>();
            if (animator != null)
            {
                animator.SetBool("Spawn", true);
            }
        }
    }
}
