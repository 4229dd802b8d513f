using TMPro;
using Xunit;

namespace SuperLucky.Tests
{
    public class MinigameTests
    {
        // J55: the minigame timer counts down and its text follows it to zero; a timer text left without its
        // TextMeshPro shows nothing and breaks nothing.
        [Fact]
        public void TimerTextCountsDown()
        {
            SceneRun run = new SceneRun().Scene("Timer", @"{
              'objects': [
                { 'name': 'Timer', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] },
                { 'name': 'BareClock', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] } ] }").Start("Timer").Frames(66);

            TextMeshPro clock = SceneRun.Get<TextMeshPro>("Clock");
            Assert.Equal("Time Remaining: 2", clock.text);
            run.Frames(150);
            Assert.Equal("Time Remaining: 0", clock.text);
        }
    }
}
