using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class AudioTests
    {
        // J48/J49: the level's music starts through the Wwise engine; each beat sends the beat trigger, on which a
        // sound component posts its event on its object; a sound trigger with no sound named posts nothing.
        [Fact]
        public void MusicBeatsDriveTriggeredSounds()
        {
            SceneRun run = new SceneRun().Scene("Music", @"{
              'objects': [
                { 'name': 'Audio', 'components': [ { 'type': 'Melbetix.Unity.Audio.Wwise.MelbetixAudioEngineWwise' } ] },
                { 'name': 'Music', 'components': [ { 'type': 'Melbetix.Unity.Audio.MusicPlayInitialization', 'fields': { 'MusicPlayEvent': 'Music_Meadow' } } ] },
                { 'name': 'Beat', 'components': [ { 'type': 'Melbetix.SuperLucky.Audio.SendTriggerOnMusicBeat', 'fields': { '_beatTriggerName': 'Stomp', '_beatsToWaitToRetrigger': 1 } } ] },
                { 'name': 'Drum', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Stomp', 'PlaySound': 'Drum_Hit' } } ] },
                { 'name': 'Mute', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.PlaySoundOnSharedTrigger', 'fields': { 'SharedTriggerName': 'Stomp' } } ] } ] }").Start("Music").Frames(10);

            Assert.True(SceneRun.Logged("[Wwise] PostEvent Music_Meadow"));
            run.Frames(125);
            string[] posts = Engine.Log.Where(line => line.Contains("[Wwise] PostEvent")).ToArray();
            Assert.InRange(posts.Count(line => line.Contains("PostEvent Drum_Hit on ")), 4, 5);
            Assert.Equal(posts.Length - 1, posts.Count(line => line.Contains("PostEvent Drum_Hit on ")));
        }
    }
}
