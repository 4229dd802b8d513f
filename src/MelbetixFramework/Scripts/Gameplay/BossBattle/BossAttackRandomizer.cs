/*
 * Picks which attack pattern a boss plays in each difficulty tier and writes it as an integer
 * parameter on an Animator. Start fills one pool of pattern numbers per tier, then runs the three
 * tier pickers once. With NoRepeats on, each picker draws from its tier's pool without replacement
 * and refills the pool once it is empty. Otherwise it draws any number from zero to the tier's
 * pattern count minus one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossAttackRandomizer : MonoBehaviour
    {
        /// <summary>
        /// A picker writes a parameter only when this flag is true and the Animator below is set.
        /// </summary>
        [SerializeField]
        public bool ShouldRandomizeAttacks = false;
        [SerializeField]
        public bool NoRepeats = false;
        [SerializeField]
        public Animator AttackAnimations = null;
        /// <summary>
        /// Pattern counts per tier. Valid pattern numbers run from 0 to count minus one.
        /// </summary>
        [SerializeField]
        public int EasyPatterns = 1;
        [SerializeField]
        public int MedPatterns = 1;
        [SerializeField]
        public int HardPatterns = 1;

        /// <summary>
        /// Pattern numbers not yet used in the current round. They are read only when NoRepeats is
        /// on.
        /// </summary>
        private List<int> _easyIndexes = new List<int>();
        private List<int> _medIndexes = new List<int>();
        private List<int> _hardIndexes = new List<int>();

        private void Start()
        {
            //now prepare our indexes in case we're in NoRepeats mode.
            PrepareIndexes(EasyPatterns, _easyIndexes);
            PrepareIndexes(MedPatterns, _medIndexes);
            PrepareIndexes(HardPatterns, _hardIndexes);

            // The three tiers use separate pools and parameters, so the order of these calls does
            // not change the result.
            RandomizeEasyAnimation();
            RandomizeMedAnimation();
            RandomizeHardAnimation();
        }
        private void RandomizeEasyAnimation()
        {
            if (AttackAnimations != null && ShouldRandomizeAttacks == true)
            {
                if (NoRepeats == true)
                {
                    // Example with EasyPatterns = 3: the pool is [0,1,2]. Range(0,3) returns 1, so
                    // pattern 1 is chosen and the pool becomes [0,2].
                    int index = UnityEngine.Random.Range(0, _easyIndexes.Count);
                    //choose a random position from the available indexes. u nless, you know, there's only one left
                    int chosenAttack = _easyIndexes[index];

                    //now remove the attack we're using, ensuring we don't use it again for a while
                    _easyIndexes.RemoveAt(index);

                    //if we're out indexes, reset it.
                    if (_easyIndexes.Count == 0)
                    {
                        // The pool is refilled right after its last entry is removed, so it holds
                        // entries before the next draw. With a single pattern, it empties and
                        // refills on every draw, so pattern 0 repeats.
                        PrepareIndexes(EasyPatterns, _easyIndexes);
                    }

                    AttackAnimations.SetInteger("EasyAttack", chosenAttack);
                }
                else
                {
                    // The upper bound of the integer Random.Range is exclusive, so this gives 0 to
                    // EasyPatterns minus one, and repeats are allowed.
                    AttackAnimations.SetInteger("EasyAttack", UnityEngine.Random.Range(0, EasyPatterns));
                }

            }
        }

        private void RandomizeMedAnimation()
        {
            if (AttackAnimations != null && ShouldRandomizeAttacks == true)
            {
                //same as the easy attacks above.
                if (NoRepeats == true)
                {
                    int index = UnityEngine.Random.Range(0, _medIndexes.Count);
                    int chosenAttack = _medIndexes[index];
                    _medIndexes.RemoveAt(index);
                    if (_medIndexes.Count == 0)
                    {
                        PrepareIndexes(MedPatterns, _medIndexes);
                    }
                    AttackAnimations.SetInteger("MedAttack", chosenAttack);

                }
                else
                {
                    AttackAnimations.SetInteger("MedAttack", UnityEngine.Random.Range(0, MedPatterns));
                }

            }
        }

        private void RandomizeHardAnimation()
        {
            if (AttackAnimations != null && ShouldRandomizeAttacks == true)
            {
                if (NoRepeats == true)
                {
                    int index = UnityEngine.Random.Range(0, _hardIndexes.Count);
                    int chosenAttack = _hardIndexes[index];
                    _hardIndexes.RemoveAt(index);
                    if (_hardIndexes.Count == 0)
                    {
                        PrepareIndexes(HardPatterns, _hardIndexes);
                    }
                    AttackAnimations.SetInteger("HardAttack", chosenAttack);
                }
                else
                {
                    AttackAnimations.SetInteger("HardAttack", UnityEngine.Random.Range(0, HardPatterns));
                }

            }
        }

        /// <summary>
        /// Appends 0 to numPatterns minus one without clearing the list, so it is called on an
        /// empty list: at startup and after the last entry is removed.
        /// </summary>
        void PrepareIndexes(int numPatterns, List<int> attackList)
        {
            for (int index = 0; index < numPatterns; index++)
            {
                attackList.Add(index);
            }
        }
    }
}
