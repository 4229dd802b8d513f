using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class BootTests
    {
        // J2/J3: UIBootScene shows its items in turn, the progress key skips the last, then the next scene in build
        // order loads; Game.EnsureSetup (called by the camera and by LevelSettings in both scenes) makes Setup once.
        [Fact]
        public void BootShowsItemsThenLoadsNextSceneWithOneSetup()
        {
            SceneRun run = new SceneRun().Scene("Boot", @"{ 'scenes': ['Boot', 'Level'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Main Camera', 'tag': 'MainCamera', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': {
                    '_vrCamera': '@VR', '_flatScreenCamera': '@Flat', '_flatScreenListener': '@Listener',
                    '_flatScreenCameraMotor': '@Flat/Melbetix.SuperLucky.Camera.FramingCamera' } } ],
                  'children': [ { 'name': 'Flat', 'components': [ { 'type': 'UnityEngine.Camera' },
                      { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'enabled': false, 'fields': { 'CameraTransform': '@Flat' } } ] },
                    { 'name': 'VR' }, { 'name': 'Listener' } ] },
                { 'name': 'Boot', 'components': [ { 'type': 'UIBootScene', 'fields': { 'PressA': '@PressA/Melbetix.SuperLucky.Effects.ScaleTo',
                    '_sequenceItems': [ { 'ToEnable': '@Logo', 'SkipDelay': 1.0, 'AutoSkip': true }, { 'ToEnable': '@Title', 'SkipDelay': 0.5 } ] } } ] },
                { 'name': 'Logo' }, { 'name': 'Title' },
                { 'name': 'PressA', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.ScaleTo' } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ],
                'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] } ] } ],
              'input': [ { 'frame': 150, 'key': 'Space' } ] }")
                .Scene("Level", @"{ 'objects': [ { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Spinner', 'components': [ { 'type': 'Melbetix.Unity.Effects.AutoRotate', 'fields': { '_rotationalSpeedDegrees': [0, 90, 0] } } ] } ] }")
                .Start("Boot").Frames(30);

            Assert.True(SceneRun.Find("Logo").activeSelf);
            Assert.False(SceneRun.Find("Title").activeSelf);
            run.Frames(100);
            Assert.False(SceneRun.Find("Logo").activeSelf);
            Assert.True(SceneRun.Find("Title").activeSelf);
            Assert.True(SceneRun.Find("PressA").activeSelf);
            Assert.Null(SceneRun.Find("Spinner"));

            run.Frames(300);
            Assert.Null(SceneRun.Find("Boot"));
            Assert.NotNull(SceneRun.Find("Spinner"));
            Assert.Single(Engine.LiveObjects(), go => go.name == "_Setup");
        }
    }
}
