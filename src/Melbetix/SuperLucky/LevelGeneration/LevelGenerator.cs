/*
 * Base for level generators. It runs the serialized generation operations through a
 * caller-supplied action, and wraps a lone prefab into a single-entry object set parented under
 * the generator. It also builds lotteries of socket instances from per-slot ticket settings.
 * Subclasses supply the placed platforms, their count and the seed, and may override how a socket
 * template is looked up for a slot.
 */
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public abstract class LevelGenerator : MonoBehaviour
    {
        [SerializeField]
        private List<LevelGenerationOperation> _generationOps = new List<LevelGenerationOperation>();

        public abstract IEnumerable<GameObject> PlacedPlatforms { get; }

        public abstract int PlacedPlatformCount { get; }

        public abstract int Seed { get; }

        protected void DoGenerationOp(Action<LevelGenerationOperation> opCallback)
        {
            if (opCallback == null)
            {
                return;
            }

            for (var i = 0; i < _generationOps.Count; i++)
            {
                var op = _generationOps[i];

                if (op == null)
                {
                    continue;
                }

                // Only null-reference and missing-reference errors are caught and logged, so that
                // op is skipped and later ops still run; any other exception stops the loop and
                // reaches the caller.
                try
                {
                    opCallback(op);
                }
                catch (NullReferenceException nre)
                {
                    DebugMelbetix.LogException(nre);
                }
                catch (MissingReferenceException me)
                {
                    DebugMelbetix.LogException(me);
                }
            }
        }

        public ObjectSet GetOrCreateSet(GameObject go)
        {
            if (go == null)
            {
                return null;
            }

            var set = go.GetComponent<ObjectSet>();

            // With no ObjectSet on the object, a new holder object is made whose set holds just
            // this prefab with one ticket, so a single prefab can be used wherever a set is
            // expected.
            if (set == null)
            {
                set = new GameObject("_ObjectSet_" + go.name).AddComponent<ObjectSet>();
                set.Items.Add(new ObjectSet.TicketInfo
                {
                    Prefab = go,
                    Tickets = 1
                });

                // Passing false for worldPositionStays keeps the holder's local transform as it is
                // while grouping it under the generator.
                set.transform.SetParent(transform, false);
            }

            return set;
        }

        [Serializable]
        public class SocketMeta
        {
            [SerializeField, Tooltip("Tickets for this socket item.")]
            private int _tickets;

            [SerializeField]
            private string _categoryConstraint = null;

            [SerializeField]
            private string _slot = null;

            public int Tickets => _tickets;

            public string CategoryConstraint => _categoryConstraint;

            public string Slot => _slot;
        }

        public Lottery<GenerationSocket> GetSocketLotteryForList(List<SocketMeta> meta)
        {
            var lottery = new Lottery<GenerationSocket>();
            var data = StaticData.Get<GenerationSelection>();

            for (var i = 0; i < meta.Count; i++)
            {
                var currentMeta = meta[i];
                GenerationSocket instanceSocket = GetSocketForMeta(currentMeta);

                if (instanceSocket == null || currentMeta.Tickets <= 0)
                {
                    continue;
                }

                // The looked-up socket is cloned before it is renamed and randomized, so the
                // template from GetSocketForMeta is left unchanged. Unity's clone name plus the
                // suffix gives, for slot A, a name of the form "X(Clone)Slot: A".
                instanceSocket = Instantiate(instanceSocket);
                instanceSocket.name = instanceSocket.name + "Slot: " + currentMeta.Slot;
                instanceSocket.SetSlot(currentMeta.Slot);
                instanceSocket.RandomizeForSlot(data);

                lottery.Add(instanceSocket, currentMeta.Tickets);
            }

            return lottery;
        }

        /// <summary>
        /// Returns null for non-positive tickets, so those entries never reach the lottery;
        /// otherwise the socket comes from the GenerationSelection static data by slot name.
        /// </summary>
        public virtual GenerationSocket GetSocketForMeta(SocketMeta currentMeta)
        {
            if (currentMeta.Tickets <= 0)
            {
                return null;
            }

            var data = StaticData.Get<GenerationSelection>();

            return data.GetSocket(currentMeta.Slot);
        }
    }
}
