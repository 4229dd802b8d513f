using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

// Plays one of its sounds every Interval seconds while the player is within Range (an NPC's idle chatter).
public class ConstantlyPlaySoundsWhileInRange : MonoBehaviour
{
    public string[] Sounds = new string[0];
    public float Range = 15f;
    public float Interval = 3f;
    private float _nextPlay;

    private void Update()
    {
        var player = PlayerController.Instance;
        if (player == null || Sounds.Length == 0 || Time.time < _nextPlay)
            return;
        if ((player.transform.position - transform.position).sqrMagnitude > Range * Range)
            return;
        _nextPlay = Time.time + Interval;
        EffectUtil.PlayEffect(this, Sounds[Random.Range(0, Sounds.Length)]);
    }
}
