using System.Linq;
using InControl;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SuperLucky.Tests
{
    public class InputTests
    {
        // The player (body, capsule, input manager, controller) and the setup with the game's configuration and the
        // global and UI input managers; Space is pressed at frame 5, then keys as the test needs.
        private const string InputScene = @"{ 'objects': [
            { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
            { 'name': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' },
                { 'type': 'Melbetix.SuperLucky.Input.GlobalInputManager' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager', 'fields': { '_iconMap': '@asset:Icons' } } ] } OBJECTS ],
          'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } },
            { 'name': 'Quad', 'type': 'Mesh', 'fields': { 'vertices': [ [-1, -1, -0.1], [1, 1, 0.1] ] } }, { 'name': 'SpaceIcon', 'type': 'Texture2D' }, { 'name': 'PadIcon', 'type': 'Texture2D' },
            { 'name': 'Icons', 'type': 'Melbetix.SuperLucky.Input.InputIconMap', 'fields': { '_keyMappings': [ { 'Name': 'Space', 'Icon': '@asset:SpaceIcon' } ],
                '_deviceMappings': [ { 'Name': 'Action1', 'Icon': '@asset:PadIcon' } ] } } ],
          'input': [ { 'frame': 5, 'key': 'Space', 'frames': 3 }, KEYS ] }";

        // A camera looking at the reset button (its face a mesh for its MouseCollider), which the mouse points at.
        private const string ResetButton = @", { 'name': 'Cam', 'tag': 'MainCamera', 'position': [0, 3, -10], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
            { 'name': 'Reset', 'position': [0, 3, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiResetKeyBindingOnClick' } ],
              'children': [ { 'name': 'Face', 'components': [ { 'type': 'UnityEngine.MeshFilter', 'fields': { 'sharedMesh': '@asset:Quad' } } ] } ] }";

        /// <summary>
        /// Fills the scene's two placeholders: KEYS with extra input entries after the Space press
        /// at frame 5, and OBJECTS with extra objects after Setup. With the default empty objects,
        /// the object list ends at Setup.
        /// </summary>
        private static SceneRun Run(string keys, string objects = "")
        {
            return new SceneRun().Scene("Input", InputScene.Replace("KEYS", keys).Replace("OBJECTS", objects)).Start("Input");
        }

        // Whether the player's jump action was pressed in any of the next frames (the player's jump clears it once used).
        private static bool Jumped(SceneRun run, int frames)
        {
            bool pressed = false;
            for (int i = 0; i < frames; i++)
            {
                // Steps one frame at a time and checks after each one. A press that the jump
                // clears in the same frame would be missed if several frames ran between checks.
                run.Frames(1);
                pressed |= PlayerInputManager.JumpRaw.IsPressed;
            }
            return pressed;
        }

        // J62: Space is the player's jump and the UI's forward; jump is rebound (W, already MoveForward, is refused)
        // to J and saved; a second run loads it at start (J jumps, Space does not; a click away from the reset button
        // changes nothing), and a mouse click on the reset button (through its MouseCollider) brings Space back.
        [Fact]
        public void JumpReboundToJIsSavedAndLoadedInASecondRunAndReset()
        {
            // Timeline by the frames run below: Space at 5 (checked in frames 1–7), W at 15
            // (listened for in frames 8–20), J at 25 (frames 21–30), J held at 35 (frames 31–40),
            // Space held at 45 (frames 41–50).
            SceneRun first = Run("{ 'frame': 15, 'key': 'W' }, { 'frame': 25, 'key': 'J' }, { 'frame': 35, 'key': 'J', 'frames': 3 }, { 'frame': 45, 'key': 'Space', 'frames': 3 }");
            // Kept so the second run can be pointed back at the folder the first run's
            // SaveBindings wrote into.
            string data = Application.DataFolder;
            Assert.True(Jumped(first, 7) && UIInputManager.Forward.IsPressed);
            PlayerAction jump = PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump");
            int rejected = 0;
            // Counts refused bindings; W must be refused because it is already MoveForward's
            // binding.
            PlayerInputManager.PlayerActions.ListenOptions.OnBindingRejected = (a, b, r) => rejected++;
            // Saves as soon as a binding is accepted, so J is on disk before the second run
            // starts.
            PlayerInputManager.PlayerActions.ListenOptions.OnBindingAdded = (a, b) => GlobalInputManager.SaveBindings();
            // Replaces the first binding, so once J is accepted Space no longer jumps (checked by
            // the False below).
            jump.ListenForBindingReplacing(jump.Bindings[0]);
            first.Frames(13);
            // Exactly one rejection, for W at frame 15. If W had been accepted, J at 25 would not
            // be the new jump binding.
            Assert.Equal(1, rejected);
            // Listens again for J at frame 25.
            jump.ListenForBindingReplacing(jump.Bindings[0]);
            first.Frames(10);
            Assert.True(Jumped(first, 10));
            // Frames 41–50: Space is held at 45 but no longer jumps.
            Assert.False(Jumped(first, 10));

            SceneRun second = new SceneRun();
            // Assigned after the new SceneRun is made, so the second run loads the bindings the
            // first run saved.
            Application.DataFolder = data;
            second.Scene("Input", InputScene.Replace("OBJECTS", ResetButton).Replace("KEYS",
                "{ 'frame': 16, 'mouse': [100, 100] }, { 'frame': 17, 'key': 'J', 'frames': 3 }, { 'frame': 21, 'mouse': [960, 540] }, { 'frame': 25, 'key': 'Space', 'frames': 3 }"));
            // Frames 1–10: the Space press at 5 from the shared input list must not jump, because
            // J was loaded at start.
            Assert.False(Jumped(second.Start("Input"), 10));
            // Frames 11–20: the mouse away from the button at 16 leaves J bound, so J at 17 jumps.
            Assert.True(Jumped(second, 10));
            // Frames 21–30: the click at 21 on the reset button restores Space, which jumps at 25.
            Assert.True(Jumped(second, 10));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // A context prompt with its gamepad and keyboard versions, one with only a gamepad version, and an action bar
        // whose cell shows a binding's icon (with its key term).
        private const string IconObjects = @", { 'name': 'Prompt', 'components': [ { 'type': 'ContextButtonSwitcher', 'fields': { 'GamepadContext': '@Pad', 'KeyboardContext': '@Keys' } } ] },
            { 'name': 'Pad' }, { 'name': 'Keys' }, { 'name': 'Lone' },
            { 'name': 'HalfPrompt', 'components': [ { 'type': 'ContextButtonSwitcher', 'fields': { 'GamepadContext': '@Lone' } } ] },
            { 'name': 'Bar', 'components': [ { 'type': 'UnityEngine.RectTransform' }, { 'type': 'UIActionBar', 'fields': { '_actionBarCell': '@Cell/UIActionBarCell' } } ], 'children': [
              { 'name': 'Cell', 'components': [ { 'type': 'UnityEngine.RectTransform' }, { 'type': 'I2.Loc.Localize' },
                  { 'type': 'UIActionBarCell', 'fields': { '_actionText': '@Cell/I2.Loc.Localize', '_actionIcon': '@Icon/UnityEngine.UI.RawImage' } } ], 'children': [
                { 'name': 'Icon', 'components': [ { 'type': 'UnityEngine.UI.RawImage' }, { 'type': 'TMPro.TextMeshProUGUI' }, { 'type': 'I2.Loc.Localize' } ] } ] } ] }";

        // J62: after Space a context prompt shows its keyboard version and the action bar jump's Space icon, after the
        // pad's Action1 the gamepad version and the Action1 icon; a prompt without a keyboard version (which the switcher
        // checks for) is left as it was.
        [Fact]
        public void InputIconsFollowTheDevice()
        {
            // By frame 10 only Space (frame 5) has been pressed, so the keyboard is the last
            // device used. The pad's Action1 comes at 15.
            SceneRun run = Run("{ 'frame': 15, 'press': 'Action1' }", IconObjects).Frames(10);
            UIActionBar bar = SceneRun.Get<UIActionBar>("Bar");
            GameObject pad = SceneRun.Find("Pad"), keys = SceneRun.Find("Keys");
            // One cell is expected, so this is a single texture name.
            System.Func<string> icon = () => string.Join(",", bar.GetComponentsInChildren<RawImage>().Select(i => i.texture.name));
            // Built with the current device flag (keyboard at this point); the icon follows that
            // flag.
            bar.SetActions(new IInputControl[] { PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump") }, PlayerInputManager.WasGamepadLastDeviceUsed);
            run.Frames(1);
            // Lone stays active because its prompt has no keyboard version to switch to.
            Assert.True(keys.activeSelf && !pad.activeSelf && SceneRun.Find("Lone").activeSelf);
            Assert.Equal("SpaceIcon", icon());
            // Runs to frame 21, past Action1 at 15, so the gamepad becomes the last device.
            run.Frames(10);
            // The bar is refreshed with the new flag here; the checks after it depend on this
            // call.
            bar.RefreshActions(PlayerInputManager.WasGamepadLastDeviceUsed);
            run.Frames(1);
            Assert.True(pad.activeSelf && !keys.activeSelf);
            Assert.Equal("PadIcon", icon());
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J62: the controller-missing screen (its prefab as UIControllerMissing.Show loads it, one headset text left unset,
        // which the screen checks for) shows the controller texts and its screen-on effect for a missing controller, the
        // headset texts in their place when the headset is missing too, and goes with its screen-off effect once destroyed.
        [Fact]
        public void ControllerMissingScreenShowsWhatIsMissing()
        {
            // The prefab list is spliced in ahead of the input list. J at frame 50 lies beyond the
            // 11 frames this test runs, so only Space at 5 is pressed.
            SceneRun run = new SceneRun().Scene("Input", InputScene.Replace("OBJECTS", "").Replace("KEYS", "{ 'frame': 50, 'key': 'J' }").Replace("'input': [", @"'prefabs': [
                { 'name': 'Missing', 'path': 'Prefabs/UI/UIControllerMissing', 'components': [ { 'type': 'UIControllerMissing', 'fields': { 'NoControllerTitleText': '@Missing/PadTitle',
                    'NoControllerBodyText': '@Missing/PadBody', 'NoHeadsetTitleText': '@Missing/HeadsetTitle' } } ], 'children': [ { 'name': 'PadTitle' }, { 'name': 'PadBody' }, { 'name': 'HeadsetTitle' } ] },
                { 'name': 'ScreenOn', 'path': 'Effects/peripheral_disconnected_screen_on' }, { 'name': 'ScreenOff', 'path': 'Effects/peripheral_disconnected_screen_off' } ],
              'input': [")).Start("Input").Frames(5);
            // GetComponentsInChildren without includeInactive skips inactive objects, so this
            // lists only what is shown.
            System.Func<GameObject, string> shown = screen => string.Join(",", screen.GetComponentsInChildren<Transform>().Select(t => t.name));
            GameObject pad = UIControllerMissing.Show(true, false);
            run.Frames(2);
            // Controller only: both controller texts plus the screen-on effect; the headset title
            // is hidden.
            Assert.Equal("Missing(Clone),PadTitle,PadBody,ScreenOn", shown(pad));
            GameObject headset = UIControllerMissing.Show(true, true);
            run.Frames(2);
            // With the headset missing too, only the headset title shows, since no headset body
            // text is set.
            Assert.Equal("Missing(Clone),HeadsetTitle,ScreenOn", shown(headset));
            pad.GetComponent<UIControllerMissing>().Destroy();
            headset.GetComponent<UIControllerMissing>().Destroy();
            run.Frames(2);
            // Both screens are gone two frames after Destroy.
            Assert.DoesNotContain(Engine.LiveObjects(), go => go.GetComponent<UIControllerMissing>() != null);
            // One screen-off effect per destroyed screen.
            Assert.Equal(2, Engine.LiveObjects().Count(go => go.name == "ScreenOff"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
