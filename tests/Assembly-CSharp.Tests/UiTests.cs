using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class UiTests
    {
        // J43: a UIList moves its selection (and indicator) down on the Down key; Space clicks only the selected UIButton.
        [Fact]
        public void ListNavigatesAndClicksSelectedButton()
        {
            SceneRun run = new SceneRun().Scene("Menu", @"{
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Menu', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@Menu/Play', '@Menu/Options', '@Menu/Quit'], 'SelectionIndicator': '@Menu/Indicator' } } ],
                  'children': [
                    { 'name': 'Play', 'position': [0, 1, 0], 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Play' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Options', 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Options' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Quit', 'position': [0, -1, 0], 'components': [ { 'type': 'UIButton', 'fields': { 'SFXOnClick': 'Menu_Quit' } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] },
                    { 'name': 'Indicator' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration',
                  'fields': { 'Services': ['Melbetix.SuperLucky.UserManagement.Steam.SteamUserManager'] } } ],
                'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                  { 'name': 'Audio', 'components': [ { 'type': 'MelbetixAudioEngineWwise' } ] } ] } ],
              'input': [ { 'frame': 20, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 60, 'key': 'Space' } ] }").Start("Menu").Frames(50);

            Assert.Equal(1, SceneRun.Get<UIList>("Menu").SelectionIndex);
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), SceneRun.Find("Indicator").transform.position) < 0.1f);
            Assert.False(SceneRun.Logged("Menu_Options"));

            run.Frames(20);
            Assert.True(SceneRun.Logged("PostEvent Menu_Options"));
            Assert.False(SceneRun.Logged("Menu_Play"));
            Assert.False(SceneRun.Logged("Menu_Quit"));
        }
    }
}
