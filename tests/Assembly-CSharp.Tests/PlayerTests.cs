using System.IO;
using System.Linq;
using Melbetix.SuperLucky.Gameplay.Npc.Companion;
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

        // J63: Shift+F2 starts PerfLogger's frame-time log, which it writes out as the run ends while it is logging (quitting
        // destroys it); F4 asks for a layer the game does not have (DetailSmall), which it reports instead of toggling.
        [Fact]
        public void PerfLoggerWritesItsFrameTimesOnItsKeys()
        {
            new SceneRun().Scene("Perf", @"{
              'objects': [
                { 'name': 'Cam', 'tag': 'MainCamera', 'position': [1, 2, 3], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Perf', 'components': [ { 'type': 'PerfLogger' } ] } ],
              'input': [ { 'frame': 5, 'key': 'LeftShift', 'frames': 2 }, { 'frame': 5, 'key': 'F2' }, { 'frame': 30, 'key': 'F4' } ] }")
                .Start("Perf").Frames(35).Quit();

            string[] logs = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "PerfLogs"));
            string[] lines = File.ReadAllLines(Assert.Single(logs));
            Assert.Equal("Frame,FrameTime,90hz,60hz,30hz,CamPos", lines[0]);
            Assert.InRange(lines.Length, 31, 33);
            Assert.EndsWith(",1_2_3", lines[1]);
            Assert.True(SceneRun.Logged("ToggleLayer failed to find layer index for layer: DetailSmall"));
        }

        // J63: this build's ConfigUtility reads no config file (its loading is compiled only into editor/ALLOW_CONFIGS builds), so
        // even with enableDevControls set in StreamingAssets/Config/user.cfg.json a dev-only panel is hidden and its release
        // stand-in shown; a ConfigSetActive without a target (which it checks for) does nothing; each removes itself.
        [Fact]
        public void DevOnlyObjectsStayHiddenInThisBuildEvenWithTheirConfigFlag()
        {
            SceneRun run = new SceneRun().StreamingAsset("Config/user.cfg.json", "{ 'enableDevControls': 'true' }");
            run.Scene("Dev", @"{ 'objects': [ { 'name': 'DevPanel' }, { 'name': 'ReleasePanel', 'active': false },
                { 'name': 'Switches', 'components': [ { 'type': 'ConfigSetActive', 'fields': { 'ConfigName': 'enableDevControls', 'Action': 'Enable', 'Target': '@DevPanel' } },
                    { 'type': 'ConfigSetActive', 'fields': { 'ConfigName': 'enableDevControls', 'Action': 'Disable', 'Target': '@ReleasePanel' } },
                    { 'type': 'ConfigSetActive', 'fields': { 'ConfigName': 'enableDevControls', 'Action': 'Disable' } } ] } ] }").Start("Dev").Frames(3);

            Assert.False(SceneRun.Find("DevPanel").activeSelf);
            Assert.True(SceneRun.Find("ReleasePanel").activeSelf && SceneRun.Find("Switches").activeSelf);
            Assert.Null(SceneRun.Find("Switches").GetComponent("ConfigSetActive"));
            Assert.False(SceneRun.Logged("[Exception]"));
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

        // J9: walking into a climbing pole puts the player on it (climbing, on the pole's line); the stick up climbs it; a
        // use press leaves it, on whichever of six frames in a row it comes (one run each: one of them has no physics step).
        [Fact]
        public void PlayerClimbsAPoleItWalksIntoAndLeavesItOnAUsePress()
        {
            for (int press = 90; press < 96; press++)
            {
                SceneRun run = new SceneRun().Scene("Pole", @"{ 'objects': [ " + PlayerObjects + @",
                    { 'name': 'PoleStart', 'position': [2, 0.5, 0] }, { 'name': 'PoleEnd', 'position': [2, 6, 0] },
                    { 'name': 'Pole', 'position': [2, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [0.6, 6, 0.6], 'center': [0, 3, 0] } },
                        { 'type': 'Melbetix.SuperLucky.Gameplay.ClimbingPole', 'fields': { 'StartAnchor': '@PoleStart', 'EndAnchor': '@PoleEnd' } } ] } ],
                  'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 25 }, { 'frame': 40, 'axis': 'LeftStickY', 'value': 1.0, 'frames': 40 },
                    { 'frame': " + press + ", 'press': 'Action2' } ] }").Start("Pole").Frames(35);

                Transform player = SceneRun.Find("Player").transform;
                Assert.Equal("Climbing", Member("Player", "PlayerController", "ControllerState").ToString());
                Assert.Equal(2f, player.position.x, 2);
                float y = player.position.y;
                run.Frames(45);
                Assert.True(player.position.y > y + 1f);
                run.Frames(press + 2 - Time.frameCount);
                Assert.Equal("Default", Member("Player", "PlayerController", "ControllerState").ToString());
            }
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

        // J9: in a level with water physics gravity is halved; the player walks through a swinging pole hung without its
        // end anchor (which the pole and the player check for: not grabbed, not swung), onto one that hangs from its pivot;
        // the stick swings it and the player with it, the pole marks the ground below its pivot, and a jump leaves it with
        // the swing's speed and the slower take-off of the halved gravity (full gravity: 7). Without the water it is back.
        [Fact]
        public void PlayerSwingsOnAHangingPoleInHalvedWaterGravity()
        {
            const string pole = @"{ 'name': 'PoleN', 'position': [X, 5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [0.6, 5, 0.6], 'center': [0, -2.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.SwingingPole', 'fields': { 'StartAnchor': '@PoleN/Top', 'EndAnchor': '@PoleN/Bottom' } } ],
                  'children': [ { 'name': 'Top', 'position': [0, -0.5, 0] }, { 'name': 'Bottom', 'position': [0, -4.5, 0] } ] }";
            SceneRun run = new SceneRun().Scene("Swing", @"{ 'objects': [ " + PlayerObjects + @", { 'name': 'Water', 'components': [ { 'type': 'WaterPhysics' } ] },
                " + pole.Replace("N", "1").Replace("X", "1.5").Replace(", 'EndAnchor': '@Pole1/Bottom'", "") + "," + pole.Replace("N", "2").Replace("X", "3") + @" ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 100 }, { 'frame': 110, 'press': 'Action1' } ] }").Start("Swing").Frames(40);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.Equal(-9.81f / 2f, Physics.gravity.y, 3);
            Assert.Equal("Climbing", player.ControllerState.ToString());
            Assert.Equal("Pole2", player.ActivePole.name);
            Assert.Equal(Quaternion.identity, SceneRun.Find("Pole1").transform.rotation);
            run.Frames(60);
            Transform bottom = SceneRun.Find("Pole2").transform.Find("Bottom");
            Assert.True(bottom.position.x > 3.3f);
            Assert.True(Vector3.Distance(bottom.position, player.transform.position) < 0.05f);
            Assert.Equal(new Vector3(3f, 0.5f, 0f), player.LastGroundContactPosition);
            Assert.Equal(Quaternion.identity, SceneRun.Find("Pole1").transform.rotation);
            run.Frames(11);
            Assert.Null(player.ActivePole);
            Assert.True(player.Velocity.x > 0.3f);
            Assert.InRange(player.Velocity.y, 4.5f, 5.5f);
            Object.Destroy(SceneRun.Find("Water"));
            run.Frames(1);
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
        }

        // J10: the records (title screen) start first, then the level with Lucky: the swapper dresses him in the costumes
        // owned and active by default; the costume screen's Next button scrolls its carousel to a granted costume, which is
        // put on (the head mesh swapped, its hat on the head bone), then to one not owned, which is refused. A second run
        // reads the records back: the new head is still on.
        [Fact]
        public void CostumeChoiceSwapsThePartsAndSurvivesASaveAndReload()
        {
            const string costumes = "ScriptableObjectInstances/PlayerCostumes/";
            string records = @"{ 'objects': [ { 'name': '_Setup', 'components': [ { 'type': 'GameConfiguration' }, { 'type': 'SuperLuckyRecordManager' } ] } ],
              'prefabs': [ { 'name': 'HeadA', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer', 'fields': { 'sharedMesh': '@asset:HeadMeshA' } } ] },
                { 'name': 'HeadB', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer', 'fields': { 'sharedMesh': '@asset:HeadMeshB' } } ] },
                { 'name': 'BodyA', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer', 'fields': { 'sharedMesh': '@asset:BodyMeshA' } } ] },
                { 'name': 'Hat', 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } },
                { 'name': 'HeadMeshA', 'type': 'UnityEngine.Mesh' }, { 'name': 'HeadMeshB', 'type': 'UnityEngine.Mesh' }, { 'name': 'BodyMeshA', 'type': 'UnityEngine.Mesh' },
                { 'name': 'LuckyHead', 'path': 'C/LuckyHead', 'type': 'PlayerCostumeHead', 'fields': { 'OwnedByDefault': true, 'Head': '@prefab:HeadA' } },
                { 'name': 'PirateHead', 'path': 'C/PirateHead', 'type': 'PlayerCostumeHead', 'fields': { 'Head': '@prefab:HeadB', 'Attachments': [ { 'BoneName': 'HeadBone', 'MeshRenderer': '@prefab:Hat' } ] } },
                { 'name': 'NinjaHead', 'path': 'C/NinjaHead', 'type': 'PlayerCostumeHead', 'fields': { 'Head': '@prefab:HeadB' } },
                { 'name': 'LuckyBody', 'path': 'C/LuckyBody', 'type': 'PlayerCostumeBody', 'fields': { 'OwnedByDefault': true, 'Body': '@prefab:BodyA' } } ] }";
            const string lucky = @"{ 'objects': [ { 'name': 'Lucky', 'components': [ { 'type': 'PlayerCostumeSwapper', 'fields': { '_headLuckyMeshPrefabComponent': '@Lucky/Head',
                '_bodyLuckyMeshPrefabComponent': '@Lucky/Body', '_feetLuckyMeshPrefabComponent': '@Lucky/Feet', '_capeLuckyMeshPrefabComponent': '@Lucky/Cape' } } ],
              'children': [ { 'name': 'Head', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer' } ], 'children': [ { 'name': 'HeadBone' } ] },
                { 'name': 'Body', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer' } ] }, { 'name': 'Feet', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer' } ] },
                { 'name': 'Cape', 'components': [ { 'type': 'UnityEngine.SkinnedMeshRenderer' } ] } ] },
                { 'name': 'Screen', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UIScreenCostume', 'fields': { '_costumeScrollView': '@View/Melbetix.SuperLucky.Ui.Costume.CostumeScrollView' } } ] },
                { 'name': 'View', 'components': [ { 'type': 'UnityEngine.UI.Extensions.ScrollPositionController' }, { 'type': 'Melbetix.SuperLucky.Ui.Costume.CostumeScrollView', 'fields': {
                  'cellBase': '@View/Cell', '_scrollPositionController': '@View/UnityEngine.UI.Extensions.ScrollPositionController' } } ], 'children': [ { 'name': 'Cell', 'components': [ { 'type': 'UnityEngine.RectTransform' },
                  { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Ui.Costume.CostumeScrollViewCell', 'fields': { '_scrollAnimator': '@View/Cell/UnityEngine.Animator', '_price': '@View/Cell/UI/TMPro.TextMeshProUGUI',
                  '_previewImage': '@View/Cell/UI/UnityEngine.UI.RawImage', '_previewImageBg': '@View/Cell/UI/UnityEngine.UI.RawImage', '_previewImageLocked': '@View/Cell/UI/UnityEngine.UI.RawImage',
                  '_previewImageLockedBg': '@View/Cell/UI/UnityEngine.UI.RawImage', '_stateAnimator': '@View/Cell/UnityEngine.Animator' } } ],
                  'children': [ { 'name': 'UI', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' }, { 'type': 'UnityEngine.UI.RawImage' } ] } ] } ] },
                { 'name': 'Events', 'components': [ { 'type': 'UnityEngine.EventSystems.EventSystem', 'fields': { 'firstSelectedGameObject': '@Next' } }, { 'type': 'InControl.InControlInputModule' } ] },
                { 'name': 'Next', 'components': [ { 'type': 'UnityEngine.UI.Button', 'fields': { 'onClick': { 'persistentCalls': [
                  { 'target': '@View/Melbetix.SuperLucky.Ui.Costume.CostumeScrollView', 'methodName': 'MoveSelection', 'argument': 1 } ] } } } ] } ],
              'input': [ { 'frame': 300, 'press': 'Action1' }, { 'frame': 360, 'press': 'Action1' } ] }";
            records = records.Replace("C/", costumes);
            System.Func<SceneRun, SceneRun> startLevel = run =>
            {
                run.Scene("Records", records).Scene("Lucky", lucky).Start("Records").Frames(1);
                Melbetix.Unity.Config.TypeRegistry.Resolve<Melbetix.SuperLucky.Storage.IStorageManager>().Initialize();
                Melbetix.SuperLucky.Records.SuperLuckyRecordManager.Instance.Initialize();
                for (int i = 0; i < 200 && Melbetix.SuperLucky.Records.SuperLuckyRecordManager.GetState() == Melbetix.SuperLucky.Storage.InitializationState.Initializing; i++)
                {
                    run.Frames(1);
                    System.Threading.Thread.Sleep(5);
                }
                UnityEngine.SceneManagement.SceneManager.LoadScene("Lucky", UnityEngine.SceneManagement.LoadSceneMode.Additive);
                return run.Frames(2);
            };
            System.Func<string, string> mesh = part => SceneRun.Find(part).GetComponent<SkinnedMeshRenderer>().sharedMesh?.name;

            var first = new SceneRun();
            string data = Application.DataFolder;
            string file = Path.Combine(Application.persistentDataPath, "SteamRemoteStorage", "SaveFile.dat");
            startLevel(first);
            var manager = Melbetix.SuperLucky.Player.PlayerCostumeManager.Instance;
            System.Func<string, Melbetix.SuperLucky.Player.PlayerCostume> costume = name => Resources.Load<Melbetix.SuperLucky.Player.PlayerCostume>(costumes + name);
            Assert.Equal("HeadMeshA", mesh("Head"));
            Assert.Equal("BodyMeshA", mesh("Body"));
            Assert.False(SceneRun.Find("Cape").activeSelf);
            manager.GrantOwnershipForCostume(costume("PirateHead"));
            first.Frames(330 - Time.frameCount);
            Assert.Equal("HeadMeshB", mesh("Head"));
            Assert.Equal(1, SceneRun.Find("HeadBone").transform.childCount);
            first.Frames(60);
            Assert.Equal("PirateHead", manager.ActiveCostumeHead.name);
            System.DateTime before = File.GetLastWriteTimeUtc(file);
            for (int i = 0; i < 400 && File.GetLastWriteTimeUtc(file) == before; i++)
            {
                first.Frames(1);
                System.Threading.Thread.Sleep(5);
            }
            first.Frames(2);

            var second = new SceneRun();
            Application.DataFolder = data;
            startLevel(second);
            manager = Melbetix.SuperLucky.Player.PlayerCostumeManager.Instance;
            Assert.Equal("PirateHead", manager.ActiveCostumeHead.name);
            Assert.True(manager.DoesPlayerOwnCostume(costume("PirateHead")) && !manager.DoesPlayerOwnCostume(costume("NinjaHead")));
            Assert.Equal("HeadMeshB", mesh("Head"));
            Assert.Equal(1, SceneRun.Find("HeadBone").transform.childCount);
        }

        // J27: walking through fairy pickups that add a companion spawns a companion each (an NPC chasing its target);
        // the player's companion manager gives the first two its two anchor slots: the first follows the player there
        // as it walks on, the second, a glider, perches on the player's head and lets it glide; a third, past the
        // manager's limit, gets no slot and stays where it was spawned; caught up with its slot, the first faces the way
        // the slot faces.
        [Fact]
        public void CompanionsFromFairiesFollowAndGlideWithThePlayerUpToTheLimit()
        {
            const string fairy = @"{ 'name': 'FairyN', 'position': [X, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'FairyCollectable', 'fields': { 'PickupEffect': 'AddCompanion', '_spawnOnPickup': '@prefab:#' } } ] }";
            const string companion = @"{ 'name': '#', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'NPCElement', 'fields': { 'ActiveController': '@prefab:#' } },
                    { 'type': 'AirWaypointMotor', 'fields': { 'BobHeight': 0.0 } }, { 'type': 'NPCChasingController', 'fields': { 'ChaseSpeed': 9.0, 'MaximumChaseDuration': 0.0 } },
                    { 'type': 'CompanionElement' }, { 'type': 'CompanionFollowPlayerElement' } ] }";
            SceneRun run = new SceneRun().Scene("Fairies", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'AnchorL', 'parent': 'Player', 'position': [-1.5, 1, -1] }, { 'name': 'AnchorR', 'parent': 'Player', 'position': [1.5, 1, -1] },
                { 'name': 'Perch', 'parent': 'Player', 'position': [0, 1.2, 0] }, { 'name': 'Visual', 'parent': 'Player', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController', 'fields': { 'PerchTransform': '@Perch' } } ] },
                { 'name': 'Companions', 'parent': 'Player', 'components': [ { 'type': 'PlayerCompanionManager', 'fields': { 'MaxCompanions': 2, 'CompanionAnchorList': [ '@AnchorL', '@AnchorR' ] } } ] },
                " + fairy.Replace("N", "1").Replace("X", "2").Replace("#", "Sprite") + "," + fairy.Replace("N", "2").Replace("X", "4").Replace("#", "Glider") + ","
                  + fairy.Replace("N", "3").Replace("X", "6").Replace("#", "Sprite") + @" ],
              'prefabs': [ " + companion.Replace("#", "Sprite") + "," + companion.Replace("#", "Glider").Replace("} ] }", "}, { 'type': 'CompanionGlide' } ] }") + @" ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 90 }, { 'frame': 170, 'press': 'Action1', 'frames': 60 } ] }").Start("Fairies").Frames(160);

            var sprites = Engine.LiveObjects().Where(go => go.name.StartsWith("Sprite")).Select(go => go.GetComponent<CompanionElement>()).ToArray();
            var glider = SceneRun.Get<CompanionElement>("Glider(Clone)");
            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.Equal(2, sprites.Length);
            Assert.True(player.transform.position.x > 8f);
            Assert.Equal(new[] { "AnchorL", "AnchorR", sprites[1].name }, new[] { sprites[0], glider, sprites[1] }.Select(c => c.CompanionAnchor.name));
            Assert.True(Vector3.Distance(sprites[0].transform.position, SceneRun.Find("AnchorL").transform.position) < 1.5f);
            Assert.InRange(Vector3.Angle(sprites[0].transform.forward, SceneRun.Find("AnchorL").transform.forward), 0f, 10f);
            Assert.Equal("Perch", glider.transform.parent.name);
            Assert.True(player.CanGlide);
            Assert.InRange(sprites[1].transform.position.x, 5.5f, 6.5f);
            run.Frames(55);
            Assert.Equal("Gliding", player.ControllerState.ToString());
        }

        // J8: the player walks into a hazard that hurts it (no health: the damage kills it); on player_died the game
        // configuration counts a death and the backpack following it detaches and stays; after the respawn delay the
        // player is warped back to its spawn and its lagging visual (LerpToParent), told by the warp, is snapped there.
        [Fact]
        public void PlayerDiesOnDamageAndIsWarpedBackToItsSpawn()
        {
            SceneRun run = new SceneRun().Scene("Death", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'Visual', 'parent': 'Player', 'position': [0, 1, 0], 'components': [ { 'type': 'LerpToParent', 'fields': { '_lerpSpeed': 0.5 } } ] },
                { 'name': 'Backpack', 'position': [0, 1, 0], 'components': [ { 'type': 'FollowPositionAsIfChild', 'fields': { 'ToFollow': '@Player' } }, { 'type': 'DetachOnPlayerDeath' } ] },
                { 'name': 'Thorns', 'position': [1.5, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [0.5, 1, 4] } },
                    { 'type': 'KillPlayerOnHit', 'fields': { 'AlwaysLethal': false } } ] } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 30 } ] }").Start("Death").Frames(40);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            var config = SceneRun.Find("Config").GetComponent("GameConfiguration");
            Assert.True(player.IsDead);
            Assert.Equal(1, config.GetType().GetField("_deaths", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(config));
            float died = player.transform.position.x;
            Assert.InRange(died, 0.5f, 1.5f);
            run.Frames(130);
            Assert.False(player.IsDead);
            Assert.Equal(0f, player.transform.position.x, 2);
            Assert.InRange(SceneRun.Find("Backpack").transform.position.x, died - 0.2f, died);
            Assert.Equal(0f, SceneRun.Find("Visual").transform.position.x, 2);
        }

        // J9: the player dropped onto a post's perch point perches on it (its perching motor, mapped to the perching
        // state, holds it on the point, and the point signals it); its collision tracker has the post top as its
        // latest ground contact; its head looks at the nearest point of interest in front (a shiny, not the nearer
        // enemy behind), then, the shiny gone, at the enemy further ahead; jump leaves the perch and the signal drops.
        [Fact]
        public void PlayerDroppedOnAPerchPointPerchesUntilItJumps()
        {
            SceneRun run = new SceneRun().Scene("Perch", @"{ 'objects': [ " + PlayerObjects.Replace("'position': [0, 0.05, 0]", "'position': [3, 4, 0]")
                    .Replace("{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }", @"{ 'type': 'CollisionTracker' }, { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'tag': 'HeadLook' } ] } },
                    { 'type': 'PlayerVisualController' }, { 'type': 'PlayerHeadLookController', 'fields': { 'HeadTransformForward': '@Player/Head',
                        'LookingAtShinyAnimBool': 'LookShiny', 'LookingAtEnemyAnimBool': 'LookEnemy', 'TargetCheckInterval': 0.1 } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Motors.Player.PlayerPerchingMotor' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController', 'fields': {
                        'StateMotors': [ { 'State': 'Perching', 'Motor': '@Player/Melbetix.SuperLucky.Gameplay.Motors.Player.PlayerPerchingMotor' } ] } }") + @",
                { 'name': 'Post', 'position': [3, 1.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [0.6, 1.5, 0.6], 'center': [0, -0.75, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Platforms.PlayerPerchPoint', 'fields': { 'SendSignal': 'perched' } } ] },
                { 'name': 'Head', 'parent': 'Player', 'position': [0, 1, 0] }, { 'name': 'Gem', 'position': [4, 2, 4], 'components': [ { 'type': 'PointOfInterest', 'fields': { 'Type': 'Shiny' } } ] },
                { 'name': 'Bee', 'position': [3, 2, -2], 'components': [ { 'type': 'PointOfInterest', 'fields': { 'Type': 'Enemy' } } ] },
                { 'name': 'Wasp', 'position': [2, 2, 7], 'components': [ { 'type': 'PointOfInterest', 'fields': { 'Type': 'Enemy' } } ] },
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@Cam', '_flatScreenListener': '@Listener',
                    '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } }, { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@Cam' } } ] },
                { 'name': 'Cam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' } ],
              'input': [ { 'frame': 91, 'press': 'Action1' } ] }").Start("Perch");
            var signals = new System.Collections.Generic.List<float>();
            Melbetix.Unity.Events.SharedTrigger.ListenForSignal(SceneRun.Get<Melbetix.SuperLucky.Gameplay.Platforms.PlayerPerchPoint>("Post"), signals.Add, "perched");
            run.Frames(80);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Assert.Equal("Perching", player.ControllerState.ToString());
            Assert.Equal("PlayerPerchingMotor", player.ActiveMotor.GetType().Name);
            Assert.True(Vector3.Distance(player.transform.position, new Vector3(3f, 1.5f, 0f)) < 0.05f);
            Assert.Equal(new[] { 1f }, signals);
            CollisionTracker.Contact ground = SceneRun.Get<CollisionTracker>("Player").GetMostRecentGroundContact();
            Assert.Equal(1.5f, ground.Position.y, 1);
            Animator animator = SceneRun.Get<Animator>("Player");
            Assert.Equal("Gem", SceneRun.Get<PlayerHeadLookController>("Player").LookTarget.name);
            Assert.True(animator.GetBool("LookShiny") && !animator.GetBool("LookEnemy"));
            Object.Destroy(SceneRun.Find("Gem"));
            run.Frames(9);
            Assert.Equal("Wasp", SceneRun.Get<PlayerHeadLookController>("Player").LookTarget.name);
            Assert.True(!animator.GetBool("LookShiny") && animator.GetBool("LookEnemy"));
            run.Frames(7);
            Assert.Equal("Default", player.ControllerState.ToString());
            Assert.True(player.transform.position.y > 2f);
            Assert.Equal(new[] { 1f, 0f }, signals);
        }

        // J9: the falling player stomps (burrow pressed in the air) and lands: the crate next to the landing is knocked
        // away from it (out and up), the one out of reach is left where it stood.
        [Fact]
        public void StompLandingKnocksBackTheCrateInReach()
        {
            const string crate = "{ 'name': 'NAME', 'position': [X, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider' },"
                + " { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'KnockBackOnStomp' } ] }";
            new SceneRun().Scene("Stomp", @"{ 'objects': [ " + PlayerObjects.Replace("'position': [0, 0.05, 0]", "'position': [0, 3, 0]") + ", "
                + crate.Replace("NAME", "Near").Replace("X", "1.5") + ", " + crate.Replace("NAME", "Far").Replace("X", "6") + @" ],
              'input': [ { 'frame': 5, 'press': 'LeftTrigger' } ] }").Start("Stomp").Frames(20);

            Vector3 near = SceneRun.Get<Rigidbody>("Near").velocity;
            Assert.True(near.x > 1f && near.y > 1f);
            Assert.Equal(Vector3.zero, SceneRun.Get<Rigidbody>("Far").velocity);
            Assert.Equal(new Vector3(6, 0.5f, 0), SceneRun.Find("Far").transform.position);
        }

        // J63: spawn on click drops its prefab where the mouse ray (facing the wall's normal) and, on its key, the screen-centre ray
        // hit; the fade test script fades its material a tenth on the click's release; the VFX controller plays emitters 0 and 1 on
        // Q and W and stops all on S, and one with a single emitter plays it on Q and ignores W (an index it checks). DebugMelbetix's log lines are
        // compiled out of this build but its errors are not, e.g. a TimedSection made without its constructor.
        [Fact]
        public void DebugToolsSpawnOnClickFadeAndPlayTheirEffectsOnTheirKeys()
        {
            SceneRun run = new SceneRun().Scene("DebugTools", @"{ 'objects': [
                { 'name': 'Cam', 'tag': 'MainCamera', 'position': [0, 0, -10], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Wall', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [20, 20, 1] } } ] },
                { 'name': 'Tools', 'components': [ { 'type': 'SpawnOnClick', 'fields': { '_objectToSpawn': '@prefab:Marker', '_raycastLayerMask': 1, '_useNormalAsRotation': true } },
                    { 'type': 'SpawnOnClick', 'fields': { '_objectToSpawn': '@prefab:Flag', '_raycastLayerMask': 1, '_useKeyAndCenterScreen': true, '_keyCode': 'E' } },
                    { 'type': 'DebugVfxController', 'fields': { 'emitters': [ '@Fx0', '@Fx1' ] } } ] },
                { 'name': 'OneFx', 'components': [ { 'type': 'DebugVfxController', 'fields': { 'emitters': [ '@Fx2' ] } } ] },
                { 'name': 'Fx0', 'components': [ { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'playOnAwake': false } } ] },
                { 'name': 'Fx1', 'components': [ { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'playOnAwake': false } } ] },
                { 'name': 'Fx2', 'components': [ { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'playOnAwake': false } } ] },
                { 'name': 'Ghost', 'position': [0, 0, -20], 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Glass' } }, { 'type': 'ObjectFadeOnTrigger' } ] } ],
              'prefabs': [ { 'name': 'Marker' }, { 'name': 'Flag' } ],
              'assets': [ { 'name': 'Glass', 'type': 'UnityEngine.Material', 'fields': { 'color': [1, 1, 1, 1] } } ],
              'input': [ { 'frame': 5, 'mouse': [960, 300] }, { 'frame': 10, 'key': 'E' }, { 'frame': 15, 'key': 'Q' }, { 'frame': 17, 'key': 'W' }, { 'frame': 22, 'key': 'S' } ] }").Start("DebugTools").Frames(20);

            Transform marker = SceneRun.Find("Marker(Clone)").transform, flag = SceneRun.Find("Flag(Clone)").transform;
            Assert.Equal(-0.5f, marker.position.z, 2);
            Assert.InRange(marker.position.y, -3f, -2f);
            Assert.True((marker.forward - Vector3.back).magnitude < 0.01f);
            Assert.Equal(new Vector3(0f, 0f, -0.5f), flag.position);
            Assert.Equal(2, Engine.LiveObjects().Count(go => go.name.EndsWith("(Clone)")));
            Assert.Equal(0.9f, SceneRun.Find("Ghost").GetComponent<Renderer>().material.color.a, 3);
            Assert.True(SceneRun.Get<ParticleSystem>("Fx0").isPlaying && SceneRun.Get<ParticleSystem>("Fx1").isPlaying && SceneRun.Get<ParticleSystem>("Fx2").isPlaying);
            run.Frames(5);
            Assert.False(SceneRun.Get<ParticleSystem>("Fx0").isPlaying || SceneRun.Get<ParticleSystem>("Fx1").isPlaying || SceneRun.Get<ParticleSystem>("Fx2").isPlaying);

            Melbetix.Unity.Debug.DebugMelbetix.Log("dev-only line");
            default(Melbetix.Unity.Debug.TimedSection).Dispose();
            Assert.False(SceneRun.Logged("dev-only line"));
            Assert.True(SceneRun.Logged("Created TimedSection with default constructor, don't do that!"));
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J9: standing on the floor, the player's ground tracker has the floor as its level ground contact (normal up);
        // a fairy adds a companion that uses the reticle, which lets the player aim: the reticle shares its state with
        // the player, shows its arrow and its target indicator where the camera's ray hits the wall, and the action
        // button fires the companion at that point. Before the companion joins no indicator shows. (Input is read against
        // the camera only through a CameraMotor, so the camera is made main after the walk's input directions are set.)
        [Fact]
        public void ReticleCompanionLetsThePlayerAimAtWhatTheCameraSees()
        {
            SceneRun run = new SceneRun().Scene("Aim", @"{ 'objects': [ " + PlayerObjects.Replace("{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }",
                    @"{ 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }, { 'type': 'GroundCollisionTracker' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerAimReticleElement',
                        'fields': { 'AimArrow': '@Player/Arrow', 'TargetIndicator': '@Player/Target' } }") + @",
                { 'name': 'Arrow', 'parent': 'Player' }, { 'name': 'Target', 'parent': 'Player' },
                { 'name': 'Companions', 'parent': 'Player', 'components': [ { 'type': 'PlayerCompanionManager', 'fields': { 'MaxCompanions': 1, 'CompanionAnchorList': [ '@Player/Arrow' ] } } ] },
                { 'name': 'Cam', 'position': [0, 3, -5], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Wall', 'position': [0, 3, 10], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [20, 20, 1] } } ] },
                { 'name': 'Fairy', 'position': [3, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'FairyCollectable', 'fields': { 'PickupEffect': 'AddCompanion', '_spawnOnPickup': '@prefab:Pixie' } } ] } ],
              'prefabs': [ { 'name': 'Pixie', 'components': [ { 'type': 'CompanionElement', 'fields': { 'UsesReticle': true } } ] } ],
              'input': [ { 'frame': 20, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 30 }, { 'frame': 70, 'press': 'Action3' } ] }").Start("Aim").Frames(15);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            var ground = SceneRun.Get<GroundCollisionTracker>("Player");
            Assert.True(ground.OnLevelGround);
            Assert.Equal("Ground", ground.ContactCollider.name);
            Assert.Equal(Vector3.up, ground.GroundNormal);
            Assert.False(SceneRun.Find("Arrow").activeSelf || SceneRun.Find("Target").activeSelf);
            SceneRun.Find("Cam").tag = "MainCamera";
            var fired = new System.Collections.Generic.List<Vector3>();
            player.Events.RegisterEventHandler<PlayerCompanionFireEvent>(e => fired.Add(e.PlayerAimTarget));
            run.Frames(50);

            Assert.Null(SceneRun.Find("Fairy"));
            Assert.True(player.PerformAlternateAction);
            Assert.True(player.ReticleState.IsReticleActive);
            Assert.True(SceneRun.Find("Arrow").activeSelf && SceneRun.Find("Target").activeSelf);
            Assert.Equal(new Vector3(0f, 3f, 9.5f), SceneRun.Find("Target").transform.position);
            run.Frames(5);
            Assert.Equal(new[] { new Vector3(0f, 3f, 9.5f) }, fired);
        }
    }
}
