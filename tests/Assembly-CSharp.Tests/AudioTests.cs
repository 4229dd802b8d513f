using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class AudioTests
    {
        // J48/J49: the level's music starts through the Wwise engine; each beat sends the beat trigger, on which a
        // sound component posts its event on its object; a sound trigger with no sound named posts nothing; a beat
        // sender that neither waits nor retriggers sends its trigger once only. The engine and its sound objects stand
        // in the scene's Audio layer. The drum's event, named in the underwater replacement list, is posted as it is,
        // and as its replacement in an underwater level.
        [Fact]
        public void MusicBeatsDriveTriggeredSounds()
        {
            string scene = @"{ 'layers': { '20': 'Audio' },
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager' ] } },
                    { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { '_levelType': 'Normal' } } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                { 'name': 'Swap', 'components': [ { 'type': 'UnderwaterAudioReplacement', 'fields': { 'UnderwaterReplacementAudio': [ { 'ToReplace': 'Drum_Hit', 'Replacement': 'Drum_Bubble' } ] } } ] },
                { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'Music', 'components': [ { 'type': 'Melbetix.Unity.Audio.MusicPlayInitialization', 'fields': { 'MusicPlayEvent': 'Music_Meadow' } } ] },
                { 'name': 'Beat', 'components': [ { 'type': 'Melbetix.SuperLucky.Audio.SendTriggerOnMusicBeat', 'fields': { '_beatTriggerName': 'Stomp', '_beatsToWaitToRetrigger': 1 } } ] },
                { 'name': 'Drum', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Stomp', 'PlaySound': 'Drum_Hit' } } ] },
                { 'name': 'Bell', 'components': [ { 'type': 'Melbetix.SuperLucky.Audio.SendTriggerOnMusicBeat', 'fields': { '_beatTriggerName': 'Ring', '_beatsToWaitToStart': 0, '_beatsToWaitToRetrigger': 0 } },
                    { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Ring', 'PlaySound': 'Bell_Ring' } } ] },
                { 'name': 'Mute', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Stomp' } } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup' } ] }";
            SceneRun run = new SceneRun().Scene("Music", scene).Start("Music").Frames(10);

            Assert.True(SceneRun.Logged("[Wwise] PostEvent Music_Meadow"));
            run.Frames(125);
            string[] posts = Engine.Log.Where(line => line.Contains("[Wwise] PostEvent")).ToArray();
            Assert.InRange(posts.Count(line => line.Contains("PostEvent Drum_Hit on ")), 4, 5);
            Assert.Equal(1, posts.Count(line => line.Contains("PostEvent Bell_Ring on ")));
            Assert.Equal(posts.Length - 2, posts.Count(line => line.Contains("PostEvent Drum_Hit on ")));
            Assert.Equal(20, SceneRun.Find("Audio").layer);
            Assert.False(SceneRun.Logged("only be in one layer"));

            new SceneRun().Scene("Sea", scene.Replace("'Normal'", "'Underwater'")).Start("Sea").Frames(60);
            Assert.True(SceneRun.Logged("[Wwise] PostEvent Music_Meadow"));
            Assert.True(SceneRun.Logged("PostEvent Drum_Bubble on "));
            Assert.False(SceneRun.Logged("PostEvent Drum_Hit on "));
        }
    

        // J48/J49: on the music's beats and bars a dancer's animator dances with the beat's place in the bar, a bush
        // tweens to the step of its list for that beat (none past its list's end), a bar sends its trigger, and an
        // RTPC follows the distance to its target while in range; a dancer with no animator keeps still.
        [Fact]
        public void MusicAndDistanceDriveDancersTweensAndRtpcs()
        {
            SceneRun run = new SceneRun().Scene("Dance", @"{
              'objects': [
                { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'Music', 'components': [ { 'type': 'Melbetix.Unity.Audio.MusicPlayInitialization', 'fields': { 'MusicPlayEvent': 'Music_Meadow' } } ] },
                { 'name': 'Dancer', 'components': [
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Dance', 'to': 'Hop' } ] }, { 'name': 'Hop' } ] } },
                    { 'type': 'DanceToBeat', 'fields': { 'Animator': '@Dancer/UnityEngine.Animator' } } ] },
                { 'name': 'Still', 'components': [ { 'type': 'DanceToBeat' } ] },
                { 'name': 'Bush', 'components': [ { 'type': 'TweenToMusic', 'fields': { 'TweenDuration': 0.1,
                    'Tweens': [ { 'Position': [0, 0, 0], 'Scale': [1, 1, 1] }, { 'Position': [0, 2, 0], 'Scale': [1, 1, 1] } ] } } ] },
                { 'name': 'Bar', 'components': [ { 'type': 'Melbetix.SuperLucky.Audio.SendTriggerOnMusicBar', 'fields': { '_barTriggerName': 'Bar' } } ] },
                { 'name': 'Drum', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Bar', 'PlaySound': 'Drum_Roll' } } ] },
                { 'name': 'Listener', 'position': [4, 0, 0] },
                { 'name': 'Far', 'position': [40, 0, 0] },
                { 'name': 'Stream', 'components': [ { 'type': 'AudioRTPCFromDistance', 'fields': { '_RTPCName': 'Water', '_RTPCMax': 2, '_targetGameObject': '@Listener' } } ] },
                { 'name': 'Falls', 'components': [ { 'type': 'AudioRTPCFromDistance', 'fields': { '_RTPCName': 'Water', '_targetGameObject': '@Far' } } ] } ] }").Start("Dance").Frames(3);

            // 120 bpm: a beat each half second; the second beat of the bar (tick 1) comes about 0.5 s after the first.
            Animator dancer = SceneRun.Get<Animator>("Dancer");
            string steps = "";
            int tick = -1;
            for (int frame = 0; frame < 250; frame++)
            {
                run.Frames(1);
                if (dancer.GetInteger("DanceTick") != tick)
                {
                    tick = dancer.GetInteger("DanceTick");
                    run.Frames(10);
                    steps += tick + ":" + Mathf.Round(SceneRun.Find("Bush").transform.localPosition.y) + " ";
                }
            }
            // Ticks 2 and 3 are past the bush's two steps: it stays where tick 1 put it.
            Assert.StartsWith("1:2 2:2 3:2 0:0 1:2", steps.Substring(steps.IndexOf("1:")));
            Assert.True(dancer.GetCurrentAnimatorStateInfo(0).IsName("Hop"));
            Assert.True(SceneRun.Logged("PostEvent Drum_Roll on "));
            Assert.Equal(0.8f, AkSoundEngine.GetRTPCValue("Water", SceneRun.Find("Stream")), 3);
            Assert.Equal(0f, AkSoundEngine.GetRTPCValue("Water", SceneRun.Find("Falls")));
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J48: balls landing on the ground thud on it (three of the same sound at once on one object at most), a wooden
        // one knocks and a metal one, whose sound is left empty, thuds; a bottle clinks once only, a kinematic jar not;
        // a frog's state croaks on it, deep through its replacements, a state with no event is silent; a popper pops
        // and is gone, as is one with no sound.
        [Fact]
        public void ContactsStatesAndPoppersPostTheirSounds()
        {
            SceneRun run = new SceneRun().Scene("Sounds", @"{
              'objects': [
                { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [12, 1, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Audio.PlaySoundOnCollision', 'fields': { 'ImpactEventName': 'Thud', 'ImpactRTPCName': 'Impact',
                      'SoundEffectPairs': [ { 'MaterialType': 'Wood', 'Effect': 'Knock' }, { 'MaterialType': 'Metal', 'Effect': '' } ] } } ] },
                { 'name': 'Ball', 'position': [-4, 1.5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } } ] },
                { 'name': 'Ball', 'position': [-3, 1.5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } } ] },
                { 'name': 'Ball', 'position': [-2, 1.5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } } ] },
                { 'name': 'Ball', 'position': [-1, 1.5, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } } ] },
                { 'name': 'Log', 'position': [2, 4, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } },
                    { 'type': 'SurfaceModifier', 'fields': { 'MaterialType': 'Wood' } } ] },
                { 'name': 'Can', 'position': [4, 4, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } },
                    { 'type': 'SurfaceModifier', 'fields': { 'MaterialType': 'Metal' } } ] },
                { 'name': 'Shelf', 'position': [20, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 0.2, 1] } } ] },
                { 'name': 'Floor', 'position': [20, -2, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 0.2, 1] } } ] },
                { 'name': 'Bottle', 'position': [19, 1, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } },
                    { 'type': 'Melbetix.Unity.Audio.PlaySoundOnceOnContact', 'fields': { 'SFX': 'Clink' } } ] },
                { 'name': 'Jar', 'position': [21, 0.2, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } },
                    { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.25 } }, { 'type': 'Melbetix.Unity.Audio.PlaySoundOnceOnContact', 'fields': { 'SFX': 'Clank' } } ] },
                { 'name': 'Frog', 'components': [ { 'type': 'StringReplacements', 'fields': { 'StringReplacementList': [ { 'ToReplace': 'Croak', 'Replacement': 'Croak_Deep' } ] } },
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Sing', 'to': 'Sing' } ] }, { 'name': 'Sing', 'behaviours': [ 'DeepCroak', 'Hush' ] } ] } } ] },
                { 'name': 'Popper', 'active': false, 'position': [30, 0, 0], 'components': [ { 'type': 'Melbetix.Unity.Audio.PlaySoundAndDestroySelf', 'fields': { 'Sound': 'Pop' } } ] },
                { 'name': 'Blank', 'active': false, 'components': [ { 'type': 'Melbetix.Unity.Audio.PlaySoundAndDestroySelf' } ] } ],
              'assets': [ { 'name': 'DeepCroak', 'type': 'PostAudioEventAttached', 'fields': { '_stateEnterEventName': 'Croak', '_useReplacementEventNames': true } },
                { 'name': 'Hush', 'type': 'PostAudioEventAttached' } ] }").Start("Sounds").Frames(5);

            SceneRun.Get<Animator>("Frog").SetTrigger("Sing");
            SceneRun.Find("Popper").SetActive(true);
            SceneRun.Find("Blank").SetActive(true);
            run.Frames(40);
            string[] posts = Engine.Log.Where(line => line.Contains("[Wwise] PostEvent")).ToArray();
            Assert.Equal(3, posts.Count(line => line.Contains("PostEvent Thud on ")));
            Assert.InRange(AkSoundEngine.GetRTPCValue("Impact", SceneRun.Find("Ground")), 4f, 8f);
            Assert.NotNull(SceneRun.Get<Melbetix.Unity.Audio.MelbetixAudioObjectMonitor>("Frog"));
            Assert.Null(SceneRun.Find("Popper") ?? SceneRun.Find("Blank"));
            run.Frames(40);
            posts = Engine.Log.Where(line => line.Contains("[Wwise] PostEvent")).ToArray();
            Assert.Equal(new[] { "Pop", "Croak_Deep", "Clink", "Thud", "Thud", "Thud", "Knock", "Thud" },
                posts.Select(line => line.Substring(line.IndexOf("PostEvent ") + 10).Split(' ')[0]));
        }
    }
}
