using InControl;
using Melbetix.SuperLucky.Input;
using UnityEngine;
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
                { 'type': 'Melbetix.SuperLucky.Input.GlobalInputManager' }, { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } OBJECTS ],
          'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } },
            { 'name': 'Quad', 'type': 'Mesh', 'fields': { 'vertices': [ [-1, -1, -0.1], [1, 1, 0.1] ] } } ],
          'input': [ { 'frame': 5, 'key': 'Space', 'frames': 3 }, KEYS ] }";

        // A camera looking at the reset button (its face a mesh for its MouseCollider), which the mouse points at.
        private const string ResetButton = @", { 'name': 'Cam', 'tag': 'MainCamera', 'position': [0, 3, -10], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
            { 'name': 'Reset', 'position': [0, 3, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiResetKeyBindingOnClick' } ],
              'children': [ { 'name': 'Face', 'components': [ { 'type': 'UnityEngine.MeshFilter', 'fields': { 'sharedMesh': '@asset:Quad' } } ] } ] }";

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
                run.Frames(1);
                pressed |= PlayerInputManager.JumpRaw.IsPressed;
            }
            return pressed;
        }

        // J62: Space is the player's jump and the UI's forward; jump is rebound (W, already MoveForward, is refused)
        // to J and saved; a second run loads it at start (J jumps, Space does not), and a mouse click on the reset button
        // (through its MouseCollider) brings Space back.
        [Fact]
        public void JumpReboundToJIsSavedAndLoadedInASecondRunAndReset()
        {
            SceneRun first = Run("{ 'frame': 15, 'key': 'W' }, { 'frame': 25, 'key': 'J' }, { 'frame': 35, 'key': 'J', 'frames': 3 }, { 'frame': 45, 'key': 'Space', 'frames': 3 }");
            string data = Application.DataFolder;
            Assert.True(Jumped(first, 7) && UIInputManager.Forward.IsPressed);
            PlayerAction jump = PlayerInputManager.PlayerActions.GetPlayerActionByName("Jump");
            int rejected = 0;
            PlayerInputManager.PlayerActions.ListenOptions.OnBindingRejected = (a, b, r) => rejected++;
            PlayerInputManager.PlayerActions.ListenOptions.OnBindingAdded = (a, b) => GlobalInputManager.SaveBindings();
            jump.ListenForBindingReplacing(jump.Bindings[0]);
            first.Frames(13);
            Assert.Equal(1, rejected);
            jump.ListenForBindingReplacing(jump.Bindings[0]);
            first.Frames(10);
            Assert.True(Jumped(first, 10));
            Assert.False(Jumped(first, 10));

            SceneRun second = new SceneRun();
            Application.DataFolder = data;
            second.Scene("Input", InputScene.Replace("OBJECTS", ResetButton).Replace("KEYS",
                "{ 'frame': 15, 'key': 'J', 'frames': 3 }, { 'frame': 21, 'mouse': [960, 540] }, { 'frame': 25, 'key': 'Space', 'frames': 3 }"));
            Assert.False(Jumped(second.Start("Input"), 10));
            Assert.True(Jumped(second, 10));
            Assert.True(Jumped(second, 10));
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
