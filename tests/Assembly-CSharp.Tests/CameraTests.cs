using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class CameraTests
    {
        // The gameplay camera rig as the game builds it (CameraManager with its flat-screen FramingCamera, cameras and
        // listener, the animation its head looks play), the Setup prefab it starts, and a player walking along x on a floor.
        private const string RigAndPlayer = @"
                { 'name': 'Rig', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',
                      '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera', 'DefaultFlatScreenCameraSettings': '@asset:Wide' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } },
                    { 'type': 'UnityEngine.Animation', 'fields': { 'animations': ['@asset:LookUp'] } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Fade', 'parent': 'FlatCam', 'components': [ { 'type': 'MelbetixScreenOverlay', 'fields': { 'TypeOfOverlay': 'FadeOverlay' } } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.1, 0], 'components': [
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'UnityEngine.CapsuleCollider' },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' }, { 'type': 'PlayerZoneTrigger', 'fields': { '_delayBeforePoppingZone': 0.2 } },
                    { 'type': 'DebugMoveOnLine', 'fields': { 'Length': 40.0, 'Speed': 10.0 } } ] },
                { 'name': 'Floor', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [100, 1, 10] } } ] },";

        /// <summary>
        /// Wide (offset 10) and Close (offset 4) set the two framing distances checked below;
        /// LookUp is the 2 s clip the head-look moments play. One test cuts this string at "{
        /// 'name': 'Wide'". If that text stops matching, IndexOf returns -1 and Substring throws.
        /// </summary>
        private const string RigAssets = @"
              'assets': [
                { 'name': 'Wide', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 10, 'DesiredCameraAngle': 0, 'IsFixedToPlayer': true } },
                { 'name': 'Close', 'type': 'Melbetix.SuperLucky.Camera.FlatScreenCameraSettings', 'fields': { 'OffsetFromCharacter': 4, 'DesiredCameraAngle': 0, 'IsFixedToPlayer': true } },
                { 'name': 'LookUp', 'type': 'UnityEngine.AnimationClip', 'fields': { 'length': 2 } } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ] } ]";

        // J11: the rig's framing camera follows the walking player at the default distance, closes in inside a camera zone
        // entered through the player's zone trigger and backs off once it is left, and waits on the face of a camera repeller
        // in its way until the player has passed it; a MoveMainCameraToMe pins the camera
        // and fades the screen in over its time, as a CameraFadeController fades its own overlay out over its time.
        [Fact]
        public void GameplayCameraFollowsFramesPinsAndFades()
        {
            // DebugMoveOnLine walks the player along x at 10 units a second over 40 units. The
            // Zone spans x 8..12, and the Rock spans x 14..17 and z -11..-9.
            SceneRun run = new SceneRun().Scene("Rig", @"{
              'objects': [
" + RigAndPlayer + @"
                { 'name': 'Zone', 'position': [10, 0, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 4, 4] } },
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraZone', 'fields': { 'FlatScreenZoneSettings': '@asset:Close' } } ] },
                { 'name': 'Fader', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraFadeController' } ] },
                { 'name': 'FaderOverlay', 'parent': 'Fader', 'components': [ { 'type': 'MelbetixScreenOverlay', 'fields': { 'TypeOfOverlay': 'FadeOverlay' } } ] },
                { 'name': 'Rock', 'position': [15.5, 1, -10], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [3, 4, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraRepeller' } ] },
                { 'name': 'Pin', 'active': false, 'position': [3, 7, -20], 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.MoveMainCameraToMe' } ] } ],
" + RigAssets + @"}").Start("Rig").Frames(30);

            Transform camera = SceneRun.Find("Rig").transform, player = SceneRun.Find("Player").transform;
            // The camera moves before the player in a frame, so it is one step (under 0.2) behind along x.
            System.Action<float> framedAt = distance =>
            {
                Assert.InRange(player.position.x - camera.position.x, 0f, 0.2f);
                // The camera sits 0.9 above the player and back along z by the active settings'
                // OffsetFromCharacter.
                Assert.Equal(new Vector2(0.9f, -distance), new Vector2(camera.position.y - player.position.y, camera.position.z - player.position.z));
            };
            // Outside any zone the Wide default applies: 10.
            framedAt(10f);
            run.Frames(40);
            Assert.InRange(player.position.x, 8f, 12f);
            // Inside the zone (x 8..12) the Close settings bring the camera to 4.
            framedAt(4f);
            run.Frames(40);
            // Back from the zone, the camera would be in the rock (x 14..17, z -11..-9): it waits on the rock's near face.
            Assert.InRange(player.position.x, 15.5f, 16.5f);
            // -9 is the rock's centre z of -10 plus half of its 2-unit depth, the face toward the
            // player.
            Assert.Equal(-9f, camera.position.z);
            Assert.InRange(player.position.x - camera.position.x, 1f, 2f);
            run.Frames(50);
            // Once the player is past the rock, the camera returns to the Wide distance.
            framedAt(10f);

            MelbetixScreenOverlay screen = SceneRun.Get<MelbetixScreenOverlay>("Fade"), fader = SceneRun.Get<MelbetixScreenOverlay>("FaderOverlay");
            // The camera's own fade overlay starts fully on; activating the pin fades it away.
            Assert.Equal(1f, screen.OverlayIntensity);
            SceneRun.Find("Pin").SetActive(true);
            // FadeOut(0.5) raises the fader's overlay while the pin lowers the screen's. At frame
            // 130 the one is partway up and the other partway down.
            SceneRun.Get<Melbetix.SuperLucky.Camera.CameraFadeController>("Fader").FadeOut(0.5f);
            run.Frames(20);
            Assert.Equal(new Vector3(3f, 7f, -20f), camera.position);
            Assert.InRange(screen.OverlayIntensity, 0.5f, 0.9f);
            Assert.InRange(fader.OverlayIntensity, 0.3f, 0.8f);
            // By frame 180 both fades are done. The screen overlay has turned itself off, the
            // fader reports faded out, and the camera is still pinned.
            run.Frames(50);
            Assert.Equal(new Vector3(3f, 7f, -20f), camera.position);
            Assert.False(screen.enabled);
            Assert.True(SceneRun.Get<Melbetix.SuperLucky.Camera.CameraFadeController>("Fader").IsFadedOut());
        }

        // J12: as the rig's camera follows the player, a billboard turns (level) to face it, a badge copies its rotation and
        // a visor rides at its eye turned as it is; a VR-only follower stays put in flat-screen mode.
        [Fact]
        public void BillboardsAndFollowersTrackTheMotorCamera()
        {
            SceneRun run = new SceneRun().Scene("Billboards", @"{
              'objects': [
" + RigAndPlayer + @"
                { 'name': 'Sign', 'position': [6, 3, 5], 'components': [ { 'type': 'FaceCameraPosition', 'fields': { '_useLateUpdate': true, '_allowVerticalRotation': false } } ] },
                { 'name': 'Badge', 'position': [2, 1, 2], 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.CopyCameraRotation' } ] },
                { 'name': 'Visor', 'components': [ { 'type': 'FollowCameraOrientation' } ] },
                { 'name': 'VrHud', 'position': [1, 2, 3], 'components': [ { 'type': 'FollowCameraPosition' } ] } ],
" + RigAssets + @"}").Start("Billboards").Frames(40);

            // '_allowVerticalRotation' is off, so the sign's forward is compared with the level
            // part of the line to the camera only.
            Transform camera = SceneRun.Find("FlatCam").transform, sign = SceneRun.Find("Sign").transform;
            Vector3 toCamera = camera.position - sign.position;
            Assert.InRange(Vector3.Angle(new Vector3(toCamera.x, 0f, toCamera.z), sign.forward), 0f, 0.1f);
            Assert.InRange(Vector3.Angle(camera.forward, SceneRun.Find("Badge").transform.forward), 0f, 0.1f);
            Assert.Equal(camera.position, SceneRun.Find("Visor").transform.position);
            Assert.InRange(Quaternion.Angle(camera.rotation, SceneRun.Find("Visor").transform.rotation), 0f, 0.1f);
            // FollowCameraPosition follows only in VR, so in flat-screen mode VrHud keeps its
            // scene position.
            Assert.Equal(new Vector3(1f, 2f, 3f), SceneRun.Find("VrHud").transform.position);
        }

        // J12: things carried by the camera follow it (at their anchor, or at its eye without one), and a wall between
        // the camera and the player fades out until the player steps out from behind it; one that only hides turns off.
        [Fact]
        public void CameraFollowersAndUnobscurers()
        {
            // The eye is at z 0 and the player at z 10. Wall (z 5, 4 wide) and Pillar (z 7, 1
            // wide) both block the line between them at the start.
            SceneRun run = new SceneRun().Scene("Eyes", @"{
              'objects': [
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0, 10] },
                { 'name': 'Eye', 'tag': 'MainCamera', 'position': [0, 2, 0], 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Anchor', 'position': [0, -1, 2] },
                { 'name': 'Hud', 'components': [ { 'type': 'FollowCamera', 'fields': { 'HoldAnchor': '@Anchor' } } ] },
                { 'name': 'Reticle', 'position': [5, 5, 5], 'components': [ { 'type': 'FollowCamera' } ] },
                { 'name': 'Wall', 'position': [0, 1, 5], 'components': [
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 4, 1] } },
                    { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Stone' } },
                    { 'type': 'Unobscurer', 'fields': { 'CheckCameraDistance': false } } ] },
                { 'name': 'Pillar', 'position': [0, 1, 7], 'components': [
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 4, 1] } },
                    { 'type': 'UnityEngine.MeshRenderer' },
                    { 'type': 'Unobscurer', 'fields': { 'CheckCameraDistance': false, 'UseAlphaFade': false } } ] } ],
              'assets': [ { 'name': 'Stone', 'path': 'Materials/Stone', 'type': 'UnityEngine.Material', 'fields': { 'color': [1, 1, 1, 1] } } ] }").Start("Eyes").Frames(20);

            Renderer wall = SceneRun.Get<Renderer>("Wall");
            // The wall fades its material alpha to 0.3, read through sharedMaterial, so the Stone
            // asset itself carries it. The pillar has UseAlphaFade off, so its renderer is turned
            // off instead.
            Assert.Equal(0.3f, wall.sharedMaterial.GetColor("_Color").a, 3);
            Assert.False(SceneRun.Get<Renderer>("Pillar").enabled);
            Transform eye = SceneRun.Find("Eye").transform;
            // HoldAnchor parents the Hud to the camera, offset by the anchor: eye (0,2,0) plus
            // anchor (0,-1,2) gives (0,1,2).
            Assert.Equal(eye, SceneRun.Find("Hud").transform.parent);
            Assert.Equal(new Vector3(0f, 1f, 2f), SceneRun.Find("Hud").transform.position);
            Assert.Equal(eye.position, SceneRun.Find("Reticle").transform.position);

            // With the eye at x 3 and the player at x 8, the sight line crosses z 5 at x 5.5 and z
            // 7 at x 6.5. Both points are clear of the wall (x -2..2) and the pillar (x
            // -0.5..0.5), so both come back.
            eye.position = new Vector3(3f, 2f, 0f);
            SceneRun.Find("Player").transform.position = new Vector3(8f, 0f, 10f);
            run.Frames(20);
            // The Hud keeps the same offset from the moved eye: (3,2,0) plus (0,-1,2).
            Assert.Equal(new Vector3(3f, 1f, 2f), SceneRun.Find("Hud").transform.position);
            Assert.Equal(1f, wall.sharedMaterial.GetColor("_Color").a, 3);
            Assert.True(SceneRun.Get<Renderer>("Pillar").enabled);
        }

        // J12: in the options list Space turns horizontal camera inversion on (its label shows the on term), Down and two
        // Spaces turn vertical inversion on and off again (its label has no Localize, which the toggle checks for); the
        // next level's GameHook applies them to the rig's framing camera.
        [Fact]
        public void InvertCameraOptionsToggleAndReachTheCamera()
        {
            // Space at frame 20 toggles Horizontal, the first list item. DownArrow held 2 frames
            // at 40 selects Vertical. Space at 60 turns vertical inversion on, and Space at 70
            // turns it off again.
            SceneRun run = new SceneRun().Scene("Options", @"{
              'objects': [ { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Options', 'components': [ { 'type': 'UIList', 'fields': { 'ListObjects': ['@Options/Horizontal', '@Options/Vertical'] } } ],
                  'children': [
                    { 'name': 'Horizontal', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'I2.Loc.Localize' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' },
                        { 'type': 'Melbetix.SuperLucky.Ui.UIButtonToggleInvertHorizontalCameraInput', 'fields': { '_label': '@Options/Horizontal/TMPro.TextMeshPro', '_onLocTerm': 'on', '_offLocTerm': 'off' } } ] },
                    { 'name': 'Vertical', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' },
                        { 'type': 'Melbetix.SuperLucky.Ui.UIButtonToggleInvertVerticalCameraInput', 'fields': { '_label': '@Options/Vertical/TMPro.TextMeshPro' } } ] } ] } ],
              'prefabs': [ { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ],
                  'children': [ { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] } ],
              'input': [ { 'frame': 20, 'key': 'Space' }, { 'frame': 40, 'key': 'DownArrow', 'frames': 2 }, { 'frame': 60, 'key': 'Space' }, { 'frame': 70, 'key': 'Space' } ] }")
              .Scene("Level", @"{ 'objects': [ " + RigAndPlayer + @" { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] } ], " + RigAssets + "}").Start("Options").Frames(65);
            // At frame 65 both are on. Vertical's label has no Localize, so only Horizontal's Term
            // is checked.
            Assert.True(PersistentSettings.Instance.HorizontalCameraInputInverted && PersistentSettings.Instance.VerticalCameraInputInverted);
            Assert.Equal("on", SceneRun.Get<I2.Loc.Localize>("Horizontal").Term);
            run.Frames(15);
            Assert.False(PersistentSettings.Instance.VerticalCameraInputInverted);

            // PersistentSettings outlives the scene load. The new level's GameHook passes
            // horizontal inversion to the camera as orbit and vertical as pitch.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Level");
            run.Frames(5);
            var framing = SceneRun.Get<Melbetix.SuperLucky.Camera.FramingCamera>("Rig");
            Assert.True(framing.IsOrbitInverted);
            Assert.False(framing.IsPitchInverted);
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J11/J12: while the rig's camera follows the player, a lamp faces the player (a shy one turns away), a HUD copies the
        // camera's turn, and a glass pane inside the camera's clipping detector dithers in (other shaders untouched) and back
        // out once the camera has passed; an AutoHeadLookMoment locks the player, holds the camera in a cinematic while its
        // clip plays on the rig (all of it, or from its start to its end fraction) and releases both; a CameraPositionOverride
        // applied takes the camera over and glides it to itself.
        [Fact]
        public void CameraMomentsOverridesFacersAndClipping()
        {
            // The Detector rides on the flat camera, so what it overlaps changes as the camera
            // follows the player. The asset list is completed from RigAssets starting at 'Wide'.
            SceneRun run = new SceneRun().Scene("Moments", @"{
              'objects': [
" + RigAndPlayer + @"
                { 'name': 'Visual', 'parent': 'Player', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] },
                { 'name': 'Detector', 'parent': 'FlatCam', 'position': [0, 0, 3], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [1, 1, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraClippingMaterialController', 'fields': { '_normalEnvironmentShader': '@asset:Env', '_colliderDetector': '@Detector/UnityEngine.BoxCollider' } } ] },
                { 'name': 'Pane', 'position': [0, 1, -7], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [5, 3, 0.2] } },
                    { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterials': ['@asset:Glass', '@asset:Paint'] } } ] },
                { 'name': 'Lamp', 'position': [0, 6, 4], 'components': [ { 'type': 'FaceTarget', 'fields': { '_target': '@Player' } } ] },
                { 'name': 'Shy', 'position': [-3, 2, 4], 'components': [ { 'type': 'FaceTarget', 'fields': { '_target': '@Player', '_flip': true } } ] },
                { 'name': 'Hud', 'components': [ { 'type': 'FollowCameraOrientationOutsideOfVR' } ] },
                { 'name': 'Moment', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.AutoHeadLookMoment', 'fields': { '_playOnEnable': true, '_delayAfterInputDisableBeforeHeadLookBegins': 0.5,
                    'VerticalHeadLookAnimName': 'LookUp' } } ] },
                { 'name': 'Glance', 'active': false, 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.AutoHeadLookMoment', 'fields': { '_playOnEnable': true, '_delayAfterInputDisableBeforeHeadLookBegins': 0.5,
                    'VerticalHeadLookAnimName': 'LookUp', 'AnimStartTime': 0.5, 'AnimEndTime': 0.75 } } ] },
                { 'name': 'Crane', 'position': [30, 8, -25], 'components': [ { 'type': 'CameraPositionOverride', 'fields': { 'LerpSpeed': 4 } } ] } ],
              'assets': [ { 'name': 'Env', 'type': 'UnityEngine.Shader', 'fields': { 'name': 'Env' } }, { 'name': 'Toon', 'type': 'UnityEngine.Shader', 'fields': { 'name': 'Toon' } },
                { 'name': 'Glass', 'type': 'UnityEngine.Material', 'fields': { 'shader': '@asset:Env' } }, { 'name': 'Paint', 'type': 'UnityEngine.Material', 'fields': { 'shader': '@asset:Toon' } },
" + RigAssets.Substring(RigAssets.IndexOf("{ 'name': 'Wide'")) + "}").Start("Moments").Frames(10);

            Transform player = SceneRun.Find("Player").transform, camera = SceneRun.Find("FlatCam").transform;
            Material[] pane = SceneRun.Get<Renderer>("Pane").sharedMaterials;
            // Glass uses Env, the '_normalEnvironmentShader', so inside the detector it gets
            // USE_CAMERA_FADE and culling off (_Cull 0). Paint uses Toon and is left as it was.
            Assert.True(pane[0].IsKeywordEnabled("USE_CAMERA_FADE") && pane[0].GetFloat("_Cull") == 0f);
            Assert.InRange(pane[0].GetFloat("_Fade"), 0.3f, 1f);
            Assert.False(pane[1].IsKeywordEnabled("USE_CAMERA_FADE"));
            Transform lamp = SceneRun.Find("Lamp").transform, shy = SceneRun.Find("Shy").transform;
            Assert.InRange(Vector3.Angle(player.position - lamp.position, lamp.forward), 0f, 0.1f);
            // Shy has '_flip' set, so its forward points from the player toward it, facing away.
            Assert.InRange(Vector3.Angle(shy.position - player.position, shy.forward), 0f, 0.1f);
            Assert.InRange(Quaternion.Angle(camera.rotation, SceneRun.Find("Hud").transform.rotation), 0f, 0.1f);
            run.Frames(50);
            // Once the camera has passed, the keyword is off again and _Cull is back at 2.
            Assert.True(!pane[0].IsKeywordEnabled("USE_CAMERA_FADE") && pane[0].GetFloat("_Cull") == 2f);

            var framing = SceneRun.Get<Melbetix.SuperLucky.Camera.FramingCamera>("Rig");
            var controller = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            // After the 0.5 s delay, the whole 2 s clip still holds the camera 65 frames in; a quarter of it (0.5 s) has let go.
            System.Action<string, bool> headLook = (name, heldLong) =>
            {
                var moment = SceneRun.Get<Melbetix.SuperLucky.Camera.AutoHeadLookMoment>(name);
                SceneRun.Find(name).SetActive(true);
                run.Frames(5);
                // Five frames in, the player is already locked, but the 0.5 s delay keeps the
                // camera out of its cinematic; by frame 45 it is in.
                Assert.True(controller.IsControlledBy(moment) && !framing.IsInCinematic);
                run.Frames(40);
                Assert.True(controller.IsControlledBy(moment) && framing.IsInCinematic);
                run.Frames(20);
                Assert.Equal(heldLong, framing.IsInCinematic);
                // By frame 175 even the whole clip (0.5 s delay plus 2 s) is over, and both player
                // and camera are released.
                run.Frames(110);
                Assert.False(controller.IsControlledBy(moment) || framing.IsInCinematic);
            };
            // Glance's AnimStartTime 0.5 and AnimEndTime 0.75 are fractions of the 2 s clip: 1.0 s
            // to 1.5 s, 0.5 s long.
            headLook("Moment", true);
            headLook("Glance", false);

            var crane = SceneRun.Get<CameraPositionOverride>("Crane");
            Vector3 cranePosition = crane.transform.position;
            // Apply hands the camera to the crane's zone, and LerpSpeed 4 glides it there. Five
            // frames in it is still on its way; by frame 125 it is within 0.05.
            crane.Apply();
            run.Frames(5);
            float gap = Vector3.Distance(cranePosition, framing.transform.position);
            Assert.True(framing.UnderExternalControl && framing.ActiveZone == crane.Zone);
            Assert.InRange(gap, 1f, 40f);
            run.Frames(120);
            Assert.InRange(Vector3.Distance(cranePosition, framing.transform.position), 0f, 0.05f);
            Assert.False(SceneRun.Logged("[Exception]"));
        }
    }
}
