using System.IO;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class PlayerTests
    {
        // J63: the debug movers move their objects, in a circle and back and forth on a line, from where they start.
        [Fact]
        public void DebugMoversMove()
        {
            new SceneRun().Scene("Movers", @"{
              'objects': [
                { 'name': 'Circler', 'position': [0, 0, 0], 'components': [ { 'type': 'DebugMoveInCircle', 'fields': { 'Radius': 2.0, 'Speed': 3.1416 } } ] },
                { 'name': 'Liner', 'position': [5, 0, 0], 'components': [ { 'type': 'DebugMoveOnLine', 'fields': { 'Length': 4.0, 'Speed': 2.0 } } ] } ] }")
                .Start("Movers").Frames(30);

            // A quarter turn of the circle (radius 2, speed pi: pi/4 rad per half second) and a quarter wave of the line.
            Vector3 circler = SceneRun.Find("Circler").transform.position;
            Assert.Equal(2f * Mathf.Sin(Mathf.PI / 4f), circler.x, 1);
            Assert.Equal(2f * Mathf.Cos(Mathf.PI / 4f), circler.z, 1);
            Assert.Equal(5f + 2f * Mathf.Sin(0.5f), SceneRun.Find("Liner").transform.position.x, 1);
        }

        // J63: a circle mover given a negative radius (a setting it checks for) stays where it was put.
        [Fact]
        public void DebugCircleMoverWithNegativeRadiusStaysPut()
        {
            new SceneRun().Scene("BadMover", @"{
              'objects': [ { 'name': 'Circler', 'position': [1, 2, 3], 'components': [ { 'type': 'DebugMoveInCircle', 'fields': { 'Radius': -1.0, 'RadiusY': 1.0 } } ] } ] }")
                .Start("BadMover").Frames(30);

            Assert.Equal(new Vector3(1f, 2f, 3f), SceneRun.Find("Circler").transform.position);
        }

        // J63: Shift+F2 starts PerfLogger's frame-time log and Shift+F2 again writes it out; F4 asks for a layer the
        // game does not have (DetailSmall), which it reports instead of toggling.
        [Fact]
        public void PerfLoggerWritesItsFrameTimesOnItsKeys()
        {
            new SceneRun().Scene("Perf", @"{
              'objects': [
                { 'name': 'Cam', 'tag': 'MainCamera', 'position': [1, 2, 3], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Perf', 'components': [ { 'type': 'PerfLogger' } ] } ],
              'input': [ { 'frame': 5, 'key': 'LeftShift', 'frames': 2 }, { 'frame': 5, 'key': 'F2' },
                         { 'frame': 25, 'key': 'LeftShift', 'frames': 2 }, { 'frame': 25, 'key': 'F2' }, { 'frame': 30, 'key': 'F4' } ] }")
                .Start("Perf").Frames(35);

            string[] logs = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "PerfLogs"));
            string[] lines = File.ReadAllLines(Assert.Single(logs));
            Assert.Equal("Frame,FrameTime,90hz,60hz,30hz,CamPos", lines[0]);
            Assert.InRange(lines.Length, 19, 22);
            Assert.EndsWith(",1_2_3", lines[1]);
            Assert.True(SceneRun.Logged("ToggleLayer failed to find layer index for layer: DetailSmall"));
        }

        // The scene's player: the game's configuration and level settings, a floor, and the player with its body,
        // capsule, input manager and controller; a cutscene object with a PlayerControlOverride.
        private const string PlayerObjects = @"
            { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
            { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        private static object Member(string obj, string component, string member)
        {
            Component c = SceneRun.Find(obj).GetComponent(component);
            return c.GetType().GetProperty(member).GetValue(c);
        }

        // J8: the stick walks the player along the floor (readers see it grounded, in its default state); while a
        // PlayerControlOverride has taken control the stick does nothing, and after it lets go the stick walks it again.
        [Fact]
        public void PlayerWalksWithTheStickUnlessControlIsTaken()
        {
            SceneRun run = new SceneRun().Scene("Walk", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'Cutscene', 'components': [ { 'type': 'PlayerControlOverride' } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 100 } ] }").Start("Walk").Frames(35);

            Transform player = SceneRun.Find("Player").transform;
            Assert.InRange(player.position.x, 2f, 3.5f);
            Assert.Equal(true, Member("Player", "PlayerController", "TouchingGround"));
            Assert.Equal("Default", Member("Player", "PlayerController", "ControllerState").ToString());

            Component cutscene = SceneRun.Find("Cutscene").GetComponent("PlayerControlOverride");
            cutscene.GetType().GetMethod("TakeControl").Invoke(cutscene, null);
            run.Frames(30);
            float held = player.position.x;
            run.Frames(20);
            Assert.Equal(true, Member("Player", "PlayerController", "UnderExternalControl"));
            Assert.Equal(held, player.position.x, 2);

            cutscene.GetType().GetMethod("ReleaseControl").Invoke(cutscene, null);
            run.Frames(20);
            Assert.Equal(false, Member("Player", "PlayerController", "UnderExternalControl"));
            Assert.True(player.position.x > held + 1f);
        }

        // J9: falling with jump held, the player glides through the motor mapped to its gliding state; inside an air
        // gust the glide motor turns to rising and the player goes up.
        [Fact]
        public void AirGustLiftsTheGlidingPlayer()
        {
            SceneRun run = new SceneRun().Scene("Gust", @"{ 'objects': [ " + PlayerObjects.Replace("'position': [0, 0.05, 0]", "'position': [0, 6, 0]")
                    .Replace("UnityEngine.CapsuleCollider", "UnityEngine.CharacterController").Replace("{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }",
                    @"{ 'type': 'Melbetix.SuperLucky.Gameplay.Motors.Player.PlayerGlideMotor' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController', 'fields': { 'CanGlide': true,
                        'StateMotors': [ { 'State': 'Gliding', 'Motor': '@Player/Melbetix.SuperLucky.Gameplay.Motors.Player.PlayerGlideMotor' } ] } }") + @",
                { 'name': 'Gust', 'position': [0, 3, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 2, 4] } },
                    { 'type': 'Melbetix.SuperLucky.Interactions.AirGust' } ] } ],
              'input': [ { 'frame': 2, 'press': 'Action1', 'frames': 200 } ] }").Start("Gust").Frames(100);

            Assert.Equal("Gliding", Member("Player", "PlayerController", "ControllerState").ToString());
            Assert.Equal("PlayerGlideMotor", Member("Player", "PlayerController", "ActiveMotor").GetType().Name);
            Assert.Equal(true, Member("Player", "PlayerGlideMotor", "IsRising"));
            float y = SceneRun.Find("Player").transform.position.y;
            run.Frames(10);
            Assert.True(SceneRun.Find("Player").transform.position.y > y);
        }

        // J9: walking into a climbing pole puts the player on it (climbing, on the pole's line); the stick up climbs it.
        [Fact]
        public void PlayerClimbsAPoleItWalksInto()
        {
            SceneRun run = new SceneRun().Scene("Pole", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'PoleStart', 'position': [2, 0.5, 0] }, { 'name': 'PoleEnd', 'position': [2, 6, 0] },
                { 'name': 'Pole', 'position': [2, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [0.6, 6, 0.6], 'center': [0, 3, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.ClimbingPole', 'fields': { 'StartAnchor': '@PoleStart', 'EndAnchor': '@PoleEnd' } } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 25 }, { 'frame': 40, 'axis': 'LeftStickY', 'value': 1.0, 'frames': 40 } ] }").Start("Pole").Frames(35);

            Transform player = SceneRun.Find("Player").transform;
            Assert.Equal("Climbing", Member("Player", "PlayerController", "ControllerState").ToString());
            Assert.Equal(2f, player.position.x, 2);
            float y = player.position.y;
            run.Frames(45);
            Assert.True(player.position.y > y + 1f);
        }

        // J9: walking through a speed boost pickup raises the player's walk speed for the boost's duration (the pickup
        // is used up); a burrow mound the player walks over is left alone, one it burrows into gives up its trinket
        // and speeds up the burrow; a mound with no pickup under it says so. (The burrow press is not buffered: it is
        // made on a frame that a fixed step follows.)
        [Fact]
        public void SpeedBoostAndBurrowMoundsActOnThePlayer()
        {
            const string mound = @"{ 'name': 'MoundN', 'position': [X, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 2, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Burrow.CollectPickupOnBurrowInteraction', 'fields': { '_interactOnPlayerEnter': true, '_hasBurrowSpeedBoost': true,
                        '_amountToModifyBurrowSpeed': 5.0, '_durationToModifyBurrowSpeed': 10.0,
                        '_trinket': '@TrinketN/Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' } } ], 'children': [ { 'name': 'TrinketN', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.Trinket' } ] } ] }";
            SceneRun run = new SceneRun().Scene("Boost", @"{ 'objects': [ " + PlayerObjects.Replace("{ 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }",
                    "{ 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Player.PlayerBoostModifier', 'fields': { 'DefaultBoostDuration': 1.0 } }") + @",
                { 'name': 'Boost', 'position': [1, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'Melbetix.SuperLucky.Player.PlayerBoostTrigger' } ] },
                " + mound.Replace("N", "1").Replace("X", "4") + "," + mound.Replace("N", "2").Replace("X", "14") + @",
                { 'name': 'EmptyMound', 'position': [0, 0, 10], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Burrow.CollectPickupOnBurrowInteraction' } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 300 }, { 'frame': 61, 'press': 'LeftTrigger' } ] }").Start("Boost").Frames(30);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.Null(SceneRun.Find("Boost"));
            Assert.Equal(10f, player.WalkSpeed);
            run.Frames(60);
            Assert.Equal(7f, player.WalkSpeed);
            Assert.True(player.IsBurrowing);
            Assert.True(SceneRun.Find("Trinket1").activeSelf);
            Assert.True(SceneRun.Logged("No Pickup for Burrow to collect"));
            run.Frames(20);
            Assert.False(SceneRun.Find("Trinket2").activeSelf);
            Assert.True(player.IsBurrowing && player.Velocity.magnitude > 12f);
        }
    }
}
