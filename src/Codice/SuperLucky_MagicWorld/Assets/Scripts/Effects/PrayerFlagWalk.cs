/*
 * Each frame, passes Traversal and LuckyStand to the prayer flag controller, then moves this
 * object to the position its FindPos returns for Traversal.
 */
using UnityEngine;


namespace Melbetix.SuperLucky.Effects
{
    public class PrayerFlagWalk : MonoBehaviour 
    {
        [Range(0f, 3f)] public float LuckyStand = 0;
        [Range(0f, 1f)] public float Traversal = 0.5f;
        public PrayerFlagController prayerFlagController;


        // Use this for initialization
        void Start () 
        {

        }

        // Update is called once per frame
        void Update () 
        {
            prayerFlagController.SetVariables(Traversal, LuckyStand);
            transform.position = prayerFlagController.FindPos(Traversal);
        }
    }
}
