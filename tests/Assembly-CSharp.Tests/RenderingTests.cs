/*
 * Drives rendering and effect components through small scenes described as JSON, which SceneRun
 * builds, starts and steps for a given number of frames before the assertions read transforms,
 * lights, materials, shader globals, quality settings and render settings. Every test follows the
 * same order: Scene registers the JSON under a name, Start loads it, and Frames advances time. A
 * test may then change the scene and call Frames again. Find and Get look objects and components
 * up by name, and Logged checks the log for exceptions. The first test treats 30 frames as half a
 * second, so the expected values assume 60 frames a second.
 */
using System.Linq;
using Melbetix.SuperLucky.Effects;
using Melbetix.Events;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Each fact builds its own scene, but shader globals, QualitySettings, RenderSettings and
    /// Time.timeScale are engine-wide, so a value asserted here can depend on what the scene's
    /// components wrote in the same run.
    /// </summary>
    public class RenderingTests
    {
        // J47: motion and material effects move and change their objects frame by frame; scrolling UVs on an object with no renderer does nothing.
        [Fact]
        public void MotionEffectsMoveTheirObjects()
        {
            // Bob oscillates on y with frequency near pi and amplitude 2. Ball and Log drift with
            // gravity off, at 3 units/s on x and 2 units/s on z. River scrolls its Water material
            // at 0.5 a second on u. Mist carries AnimatedUVs with no renderer at all.
            SceneRun run = new SceneRun().Scene("Motion", @"{
              'objects': [
                { 'name': 'Bob', 'position': [0, 0, 0], 'components': [ { 'type': 'SineOffset', 'fields': { 'Axis': [0, 1, 0], 'Frequency': 3.14159, 'Amplitude': 2 } } ] },
                { 'name': 'Ball', 'components': [
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [3, 0, 0] } },
                    { 'type': 'Melbetix.Unity.Effects.OrientToVelocity' } ] },
                { 'name': 'Log', 'components': [
                    { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false, 'velocity': [0, 0, 2] } },
                    { 'type': 'Melbetix.SuperLucky.Effects.RollByVelocity' } ] },
                { 'name': 'Shaker', 'position': [0, 5, 0], 'components': [ { 'type': 'ObjectShake' } ] },
                { 'name': 'River', 'components': [
                    { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Water' } },
                    { 'type': 'Melbetix.SuperLucky.Effects.AnimatedUVs', 'fields': { 'RandomDirection': false, 'uvAnimationRate': [0.5, 0] } } ] },
                { 'name': 'Mist', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.AnimatedUVs' } ] } ],
              'assets': [ { 'name': 'Water', 'path': 'Materials/Water', 'type': 'UnityEngine.Material' } ] }").Start("Motion").Frames(30);

            // Half a second: sin(pi * 0.5) * 2 lifts the bob by 2.
            Assert.Equal(2f, SceneRun.Find("Bob").transform.position.y, 1);
            // After half a second at 3 units/s the ball is near x = 1.5, so the bound of 1 leaves
            // room for frame timing.
            Transform ball = SceneRun.Find("Ball").transform;
            Assert.True(ball.position.x > 1f);
            // For the +x velocity the test expects the ball's forward to lie along the negative x
            // axis, to two decimals.
            Assert.Equal(-1f, ball.forward.x, 2);
            // Rolling at 2 units/s along z must tip the log's up vector more than 30 degrees from
            // world up within the half second.
            Assert.True(Vector3.Angle(Vector3.up, SceneRun.Find("Log").transform.up) > 30f);
            // 0.5 UV units a second for 0.5 s gives a _MainTex offset of 0.25 on u. It is read
            // through materials, not sharedMaterial.
            Assert.Equal(0.25f, SceneRun.Get<Renderer>("River").materials[0].GetTextureOffset("_MainTex").x, 2);
            // Mist has no renderer, so the absence of a logged exception is what shows that its UV
            // scrolling does nothing there.
            Assert.False(SceneRun.Logged("Exception"));

            // DoShake is static and takes no target, yet the Shaker object is the one expected to
            // move.
            ObjectShake.DoShake(2f);
            run.Frames(3);
            // Shaker starts at y 5, and three frames after the shake it must sit below that
            // height.
            Assert.True(SceneRun.Find("Shaker").transform.position.y < 5f);
        }

        /// <summary>
        /// Regions places R0 to R7 every 8 units along z, from 0 to 56, each with one renderer. The
        /// MainCamera Eye is parented to Player, so moving Player moves the camera.
        /// VisibilityDataList holds one entry per region, placed at that region's position and
        /// listing only its own object. The manager's other fields are serialized values that are
        /// handed to it as they stand.
        /// </summary>
        private const string Regions = @"{
              'objects': [
                { 'name': 'Player', 'tag': 'Player' },
                { 'name': 'Eye', 'parent': 'Player', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'R0', 'position': [0, 0, 0], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R1', 'position': [0, 0, 8], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R2', 'position': [0, 0, 16], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R3', 'position': [0, 0, 24], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R4', 'position': [0, 0, 32], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R5', 'position': [0, 0, 40], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R6', 'position': [0, 0, 48], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'R7', 'position': [0, 0, 56], 'components': [ { 'type': 'UnityEngine.MeshRenderer' } ] },
                { 'name': 'Visibility', 'components': [ { 'type': 'VisibilityRegionManager', 'fields': {
                    'TrackedRenderers': [], 'TrackedObjects': [ '@R0', '@R1', '@R2', '@R3', '@R4', '@R5', '@R6', '@R7' ], '_indexLookup': [ -1, 0, 1, 2, 3, 4, 5, 6 ],
                    'VisibilityDataList': [ { 'Position': [0, 0, 0], 'Renderers': [], 'Objects': [ '@R0' ] }, { 'Position': [0, 0, 8], 'Renderers': [], 'Objects': [ '@R1' ] }, { 'Position': [0, 0, 16], 'Renderers': [], 'Objects': [ '@R2' ] }, { 'Position': [0, 0, 24], 'Renderers': [], 'Objects': [ '@R3' ] }, { 'Position': [0, 0, 32], 'Renderers': [], 'Objects': [ '@R4' ] }, { 'Position': [0, 0, 40], 'Renderers': [], 'Objects': [ '@R5' ] }, { 'Position': [0, 0, 48], 'Renderers': [], 'Objects': [ '@R6' ] }, { 'Position': [0, 0, 56], 'Renderers': [], 'Objects': [ '@R7' ] } ] } } ] } ] }";

        /// <summary>
        /// Concatenates the indices of the enabled renderers of R0 to R7 in ascending order, so
        /// only R0, R1 and R2 being on gives "012" and none gives an empty string. Each call
        /// re-reads every renderer through SceneRun.Get.
        /// </summary>
        private static string Shown()
        {
            string shown = "";
            for (int i = 0; i < 8; i++) shown += SceneRun.Get<Renderer>("R" + i).enabled ? i.ToString() : "";
            return shown;
        }

        // J45: the visibility regions near the camera that the player carries are drawn, the others are not.
        [Fact]
        public void VisibilityRegionsFollowThePlayer()
        {
            // The ".built" scene name is what separates this test from the one below, where the
            // same JSON under "Forest" makes the manager remove itself. With the player at the
            // origin, the regions at z 0, 8 and 16 are expected on and the one at 24 off.
            SceneRun run = new SceneRun().Scene("Forest.built", Regions).Start("Forest.built").Frames(2);
            Assert.Equal("012", Shown());

            // With the player at z 40, R4 to R7 (z 32 to 56) are expected on and R3 (z 24) off.
            // The second Frames call gives the manager time to react to the move.
            SceneRun.Find("Player").transform.position = new Vector3(0f, 0f, 40f);
            run.Frames(2);
            Assert.Equal("4567", Shown());
        }

        // A visibility manager left in a scene that is not a built level removes itself.
        [Fact]
        public void VisibilityManagerOutsideBuiltLevelLeaves()
        {
            // Same Regions JSON, but the scene name lacks ".built", so the whole Visibility object
            // is expected to be gone after two frames.
            new SceneRun().Scene("Forest", Regions).Start("Forest").Frames(2);
            Assert.Null(SceneRun.Find("Visibility"));
            // The comparison uses == inside Assert.True instead of Assert.Null, so
            // UnityEngine.Object's equality operator decides whether the static Instance counts as
            // null.
            Assert.True(VisibilityRegionManager.Instance == null);
        }
        /// <summary>
        /// Builds the JSON for a two-key colour gradient, with from at time 0 and to at time 1.
        /// Both arguments are JSON arrays inserted as raw text, so Grad("[1, 1, 1]", "[1, 0, 0]")
        /// runs from white to red.
        /// </summary>
        private static string Grad(string from, string to)
        {
            return "{ 'colorKeys': [ { 'color': " + from + ", 'time': 0 }, { 'color': " + to + ", 'time': 1 } ] }";
        }

        // J44: the time of day turns the sun and shifts sun, fog and sky colours over its cycle; the fog control
        // passes them to the shaders and the ambient light. A second fog control in the level removes itself.
        [Fact]
        public void TimeOfDayDrivesSunFogAndSky()
        {
            // SUN, FOG and SKY are placeholder tokens swapped for Grad output before the scene is
            // registered. string.Replace replaces every occurrence, so SKY fills both _skyColor
            // and _horizonColor. The fog gradient runs grey to black, and the sky gradient blue to
            // orange. The cycle lasts 1, the lerp curve is linear, and Fog2 is the duplicate fog
            // control.
            SceneRun run = new SceneRun().Scene("Dusk", (@"{
              'objects': [
                { 'name': 'Sun', 'rotation': [30, 0, 0], 'components': [
                    { 'type': 'UnityEngine.Light', 'fields': { 'color': [1, 1, 1] } },
                    { 'type': 'Melbetix.SuperLucky.PostProcess.SunLight' } ] },
                { 'name': 'Fog', 'components': [ { 'type': 'Melbetix.SuperLucky.PostProcess.GlobalFogControl', 'fields': { 'FogColor': [0.5, 0.5, 0.5] } } ] },
                { 'name': 'Fog2', 'components': [ { 'type': 'Melbetix.SuperLucky.PostProcess.GlobalFogControl' } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'Melbetix.SuperLucky.PostProcess.TimeOfDay', 'fields': {
                    'ActivateCycleOnPlay': true, '_cycleTime': 1, '_lerpCurve': [[0, 0], [1, 1]], '_godRays': [[0, 1], [1, 0]],
                    '_sunColor': SUN, '_fogColor': FOG, '_skyColor': SKY, '_horizonColor': SKY } } ] } ] }")
                .Replace("SUN", Grad("[1, 1, 1]", "[1, 0, 0]")).Replace("FOG", Grad("[0.5, 0.5, 0.5]", "[0, 0, 0]")).Replace("SKY", Grad("[0, 0, 1]", "[1, 0.5, 0]")))
                .Start("Dusk").Frames(30);

            // After 30 frames the white-to-red sun gradient is expected halfway, which puts green
            // at 0.5 to one decimal.
            Light sun = SceneRun.Get<Light>("Sun");
            Assert.Equal(0.5f, sun.color.g, 1);
            // 70 frames in total is past the end of the one-unit cycle. The colour is compared
            // exactly, so the sun must sit on the red end key and not drift past it.
            run.Frames(40);
            Assert.Equal(Color.red, sun.color);
            // At the end of the cycle the sun's rotation is expected to point almost straight
            // down, with forward.y below -0.9.
            Assert.True(sun.transform.forward.y < -0.9f);
            // The fog colour is read through the static Instance, which must be the surviving Fog
            // control. Black is the end key of the fog gradient.
            Assert.Equal(Color.black, Melbetix.SuperLucky.PostProcess.GlobalFogControl.Instance.FogColor);
            // Red above blue in the ambient sky colour shows that the orange end of the sky
            // gradient has reached RenderSettings.
            Assert.True(RenderSettings.ambientSkyColor.r > RenderSettings.ambientSkyColor.b);
            // Get returns null because the duplicate GlobalFogControl component has removed itself
            // from Fog2.
            Assert.Null(SceneRun.Get<Melbetix.SuperLucky.PostProcess.GlobalFogControl>("Fog2"));
        }
        // J46: an effect asked for on demand appears where it is asked for, from its named prefab and its plain prefabs,
        // and goes once its particles are done; a blank or unknown effect name in the list plays nothing.
        [Fact]
        public void EffectOnDemandAppearsAndGoes()
        {
            // The scene has no objects, only prefabs and one EffectData asset. Sparkle has a path
            // and a non-looping particle system (0.3 s duration, 0.4 s lifetime). Puff has no path
            // and is referenced directly from _effectPrefabs. _effectStrings lists 'Sparkle', a
            // blank entry and the unknown name 'Nope'.
            SceneRun run = new SceneRun().Scene("Fx", @"{
              'objects': [ ],
              'prefabs': [
                { 'name': 'Sparkle', 'path': 'Effects/Sparkle', 'components': [
                    { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'duration': 0.3, 'loop': false, 'startLifetime': 0.4 } },
                    { 'type': 'ParticleSystemReturnToPoolOnFinish' } ] },
                { 'name': 'Puff', 'components': [ ] } ],
              'assets': [ { 'name': 'LandingFx', 'path': 'Data/LandingFx', 'type': 'Melbetix.SuperLucky.Effects.EffectData',
                            'fields': { '_effectStrings': [ 'Sparkle', '', 'Nope' ], '_soundEffects': [ ], '_effectPrefabs': [ '@prefab:Puff' ] } } ] }").Start("Fx").Frames(1);

            // The asset is loaded by the resource path declared for it in the scene's assets list.
            EffectData landing = Resources.Load<EffectData>("Data/LandingFx");
            // Two calls at two different positions: each call is expected to produce one Sparkle
            // and one Puff.
            landing.DoEffects(new Vector3(4f, 0f, 2f), Quaternion.identity, false);
            landing.DoEffects(new Vector3(-3f, 1f, 0f), Quaternion.identity, false);
            run.Frames(10);

            // Effects found by name keep their plain prefab name, while Puff is matched as
            // "Puff(Clone)", the suffix Unity gives to instantiated copies.
            GameObject[] sparkles = Engine.LiveObjects().Where(go => go.name == "Sparkle").ToArray();
            // Exactly two sparkles, one per call, shows that the blank entry and 'Nope' spawned
            // nothing.
            Assert.Equal(2, sparkles.Length);
            // This relies on LiveObjects returning the first-requested sparkle first.
            Assert.Equal(new Vector3(4f, 0f, 2f), sparkles[0].transform.position);
            // Ten frames is about 0.17 s, inside the 0.3 s duration, so the second sparkle is
            // still active and has live particles.
            Assert.True(sparkles[1].activeSelf && sparkles[1].GetComponent<ParticleSystem>().particleCount > 0);
            Assert.Contains(Engine.LiveObjects(), go => go.name == "Puff(Clone)" && go.transform.position == new Vector3(-3f, 1f, 0f));
            // Two sparkles plus two puffs: four in total.
            Assert.Equal(4, Engine.LiveObjects().Count(go => go.name == "Sparkle" || go.name == "Puff(Clone)"));

            // At 90 frames, about 1.5 s, both the 0.3 s duration and the 0.4 s particle lifetime
            // have passed. The sparkles are checked through the references kept earlier, and the
            // test expects them deactivated rather than searched for by name.
            run.Frames(80);
            Assert.All(sparkles, s => Assert.False(s.activeSelf));
        }
    

        /// <summary>
        /// Shared by both runs of the graphics test. Lamp (z 15) and Torch (z 30) both start at
        /// intensity 2 and fade from 10 units over a 10-unit zone, measured from the camera at the
        /// origin. Advanced wires its quality, texture, effects and shadow sliders and a VSync
        /// toggle by path. The texture slider has a maximum of 3, and the effects and shadow
        /// sliders have a maximum of 2.
        /// </summary>
        private const string Options = @"{
              'objects': [
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Main Camera', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'enabled': false, 'fields': { 'CameraTransform': '@Main Camera' } } ] },
                { 'name': 'Lamp', 'position': [0, 0, 15], 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 2 } },
                    { 'type': 'Melbetix.SuperLucky.Utilities.FadeLightAtDistance', 'fields': { '_fadeStartDistance': 10, '_fadeZoneSize': 10 } } ] },
                { 'name': 'Torch', 'position': [0, 0, 30], 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 2 } },
                    { 'type': 'Melbetix.SuperLucky.Utilities.FadeLightAtDistance', 'fields': { '_fadeStartDistance': 10, '_fadeZoneSize': 10 } } ] },
                { 'name': 'Advanced', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UIAdvancedGraphics', 'fields': { '_qualitySetting': '@Advanced/Quality',
                    '_textureSlider': '@Advanced/Texture/UISlider', '_effectSlider': '@Advanced/Effects/UISlider', '_shadowSlider': '@Advanced/Shadows/UISlider',
                    '_vsyncButtonToggle': '@Advanced/VSync/Melbetix.SuperLucky.Ui.UIButtonToggle' } } ],
                  'children': [
                    { 'name': 'Quality', 'components': [ { 'type': 'UISlider' }, { 'type': 'UIQualityLevelSlider', 'fields': { 'Slider': '@Advanced/Quality/UISlider' } } ] },
                    { 'name': 'Texture', 'components': [ { 'type': 'UISlider', 'fields': { 'MaxValue': 3 } } ] },
                    { 'name': 'Effects', 'components': [ { 'type': 'UISlider', 'fields': { 'MaxValue': 2 } } ] },
                    { 'name': 'Shadows', 'components': [ { 'type': 'UISlider', 'fields': { 'MaxValue': 2 } } ] },
                    { 'name': 'VSync', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UIButtonToggle' }, { 'type': 'Melbetix.Unity.Events.LocalEvents' } ] } ] } ] }";

        // J44/J45: lights fade with the camera's distance (the far one goes out); the game starts on the graphics preset
        // this machine is classed at (a corrupt settings file is replaced), and a preset picked in the advanced options is
        // applied when they close and kept for the next start.
        [Fact]
        public void LightsFadeAndTheChosenGraphicsPresetIsAppliedAndKept()
        {
            // The settings file is written before the scene starts, so startup has to cope with
            // it. The directory is created first because File.WriteAllText fails when the folder
            // is missing. The content is JSON cut off mid-object.
            SceneRun run = new SceneRun();
            System.IO.Directory.CreateDirectory(Application.persistentDataPath);
            System.IO.File.WriteAllText(System.IO.Path.Combine(Application.persistentDataPath, "renderer.json"), "{ \"Gamma\": ");
            run.Scene("Options", Options).Start("Options").Frames(30);
            // Lamp is 15 units away, (15 − 10) / 10 = 0.5 of the way through the fade zone, so 2 ×
            // 0.5 = 1.
            Assert.Equal(1f, SceneRun.Get<Light>("Lamp").intensity, 2);
            // Torch is 30 units away, beyond 10 + 10, so its light is expected switched off rather
            // than left at zero.
            Assert.False(SceneRun.Get<Light>("Torch").enabled);
            // With the corrupt file in place, the test expects the low preset with shadows
            // disabled after startup.
            Assert.Equal(Melbetix.Unity.Utility.GraphicsSettings.Preset.graphics_low, Melbetix.Unity.Utility.GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

            // Setting the quality slider to 2 is expected to move the shadow slider to 2 within
            // two frames.
            SceneRun.Get<UISlider>("Quality").SetValue(2f);
            run.Frames(2);
            Assert.Equal(2f, SceneRun.Get<UISlider>("Shadows").Value);
            // Deactivating Advanced counts as closing the options. The new preset is applied then:
            // shadows All and quality level 1.
            SceneRun.Find("Advanced").SetActive(false);
            run.Frames(2);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
            Assert.Equal(1, QualitySettings.GetQualityLevel());

            // The data folder is captured before the second SceneRun is constructed and set back
            // after. This points the second run at the folder the first one saved into.
            string data = Application.DataFolder;
            // Shadows are reset to Disable so that the All asserted below must come from the
            // preset loaded at startup.
            QualitySettings.shadows = ShadowQuality.Disable;
            SceneRun second = new SceneRun();
            Application.DataFolder = data;
            second.Scene("Options", Options).Start("Options").Frames(3);
            // The second start is expected on the high preset that was picked and closed in the
            // first run.
            Assert.Equal(Melbetix.Unity.Utility.GraphicsSettings.Preset.graphics_high, Melbetix.Unity.Utility.GraphicsSettings.Instance.CurrentPreset);
            Assert.Equal(ShadowQuality.All, QualitySettings.shadows);
        }
    
        // J46: in an underwater level a rock falling into the water makes the level's replacement splash (a blank entry in the
        // list is skipped) and one falling into lava its own lava splash, at the surface; a storm strikes lightning near the
        // player with its thunder effect; a crate shrinks and self-destructs with its effect; damage slows time down.
        [Fact]
        public void OnDemandEffectsSplashStrikeDestructAndSlowTime()
        {
            // The level is Underwater. Its replacement list has a blank ToReplace entry and one
            // mapping Splash/SmallWaterSplash to Bubbles. Rock drops into a water trigger at (10,
            // 2, 0) whose Surface anchor sits 0.5 above it. Stone, with a Medium splash size,
            // drops into a Lava trigger at x −10. Storm sits at y 30, 20 units from the player at
            // the origin. Crate self-destructs after a delay of 1 with a 0.5 scale-out. Hurt
            // listens for damage.
            SceneRun run = new SceneRun().Scene("Sea", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } },
                    { 'type': 'Melbetix.SuperLucky.Config.LevelSettings', 'fields': { '_levelType': 'Underwater' } } ] },
                { 'name': 'Swap', 'components': [ { 'type': 'UnderwaterEffectReplacement', 'fields': { 'UnderwaterReplacementEffects': [
                    { 'ToReplace': '', 'Replacement': { 'Name': 'Nope' } }, { 'ToReplace': 'Splash/SmallWaterSplash', 'Replacement': { 'Name': 'Bubbles' } } ] } } ] },
                { 'name': 'Cam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [100, 1, 100] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Water', 'position': [10, 2, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 1, 4] } },
                    { 'type': 'SplashArea', 'fields': { 'WaterSurfaceAnchor': '@Water/Surface' } } ], 'children': [ { 'name': 'Surface', 'position': [0, 0.5, 0] } ] },
                { 'name': 'Lava', 'position': [-10, 2, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true, 'size': [4, 1, 4] } },
                    { 'type': 'SplashArea', 'fields': { 'AreaType': 'Lava' } } ] },
                { 'name': 'Rock', 'position': [10, 4, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } },
                    { 'type': 'Splash' } ] },
                { 'name': 'Stone', 'position': [-10, 4, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } },
                    { 'type': 'Splash', 'fields': { 'SplashSize': 'Medium' } } ] },
                { 'name': 'Storm', 'position': [0, 30, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.SpawnLightning', 'fields': {
                    '_lightningObject': '@prefab:Bolt', '_playSpawnEffect': 'Thunder', '_spawnTimeMin': 100, '_spawnTimeMax': 100, '_distanceToSpawn': 20 } } ] },
                { 'name': 'Crate', 'position': [0, 0, 5], 'components': [ { 'type': 'SelfDestruct', 'fields': { 'SelfDestructEffect': 'Poof', 'Delay': 1, 'ScaleOutDuration': 0.5 } } ] },
                { 'name': 'Hurt', 'components': [ { 'type': 'SlowMotionOnDamage' } ] } ],
              'prefabs': [ { 'name': 'Bubbles', 'path': 'Effects/Bubbles' }, { 'name': 'Small', 'path': 'Effects/Splash/SmallWaterSplash' },
                { 'name': 'LavaSplash', 'path': 'Effects/Splash/MediumLavaSplash' }, { 'name': 'Thunder', 'path': 'Effects/Thunder' }, { 'name': 'Poof', 'path': 'Effects/Poof' }, { 'name': 'Bolt' } ] }")
                .Start("Sea").Frames(45);

            // Partway through its scale-out after 45 frames, the crate is below 0.9 on x but not
            // yet gone.
            Assert.True(SceneRun.Find("Crate").transform.localScale.x < 0.9f);
            // Bubbles stands in for the small water splash at x 10. Its y of 2.5 is the surface
            // anchor, the water trigger at 2 plus the child's 0.5, and not the point where the
            // rock hit.
            Assert.Contains(Engine.LiveObjects(), go => go.name == "Bubbles" && go.transform.position.y == 2.5f && go.transform.position.x == 10f);
            // No "Small" object shows the small splash was replaced rather than spawned alongside
            // Bubbles.
            Assert.DoesNotContain(Engine.LiveObjects(), go => go.name == "Small");
            // The lava splash keeps its own effect at x −10. Its MediumLavaSplash path pairs
            // Stone's Medium size with the Lava area.
            Assert.Contains(Engine.LiveObjects(), go => go.name == "LavaSplash" && go.transform.position.x == -10f);
            // After 75 frames in total the crate is destroyed, and Poof is expected at its
            // position.
            run.Frames(30);
            Assert.Null(SceneRun.Find("Crate"));
            Assert.Contains(Engine.LiveObjects(), go => go.name == "Poof" && go.transform.position == new Vector3(0f, 0f, 5f));

            // After 240 more frames exactly one bolt exists. Its horizontal distance from the
            // origin, where the player stands, is 20, and it keeps the storm's height of 30.
            run.Frames(240);
            GameObject bolt = Engine.LiveObjects().Single(go => go.name == "Bolt(Clone)");
            Assert.Equal(20f, new Vector2(bolt.transform.position.x, bolt.transform.position.z).magnitude, 1);
            Assert.Equal(30f, bolt.transform.position.y);
            // The Thunder effect is matched on the bolt's exact position.
            Assert.Contains(Engine.LiveObjects(), go => go.name == "Thunder" && go.transform.position == bolt.transform.position);

            // The damage event is sent to Hurt, carrying the player's transform. One frame later
            // the time scale is expected at 0.25.
            SceneRun.Find("Hurt").transform.SendEvent(new Melbetix.SuperLucky.Interactions.DamageInteractionEvent(SceneRun.Get<Transform>("Player")));
            run.Frames(1);
            Assert.Equal(0.25f, Time.timeScale, 2);
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J44: the wind zone feeds the wind shaders (a second one removes itself); fake lights with some intensity are listed
        // for the base pass (one also switches its real light off); a light controller brings its light to its target; an
        // animation event sets the sky lighting to 0.5, halving the sun; animation events fade the scene out over 0.5 s (matching
        // materials swapped for their fade ones, the fog faded) and back in over 0.5 s.
        [Fact]
        public void WindFakeLightsSkyDimmingAndSceneFade()
        {
            // Glade has a sun of intensity 2, two wind zones (windMain 2 on the first), three base
            // lights, Bulb driving its child Filament toward red at intensity 3, and Rock and Tree
            // using the Stone and Bark materials. The Sky animator calls SetIntensity(0.5) at 0.2.
            // Fader's 2-second state calls FadeOut(0.5) at 0.51 and FadeIn(0.5) at 1.51. Bark's
            // entry has no Replacement, while Stone's maps to StoneFade.
            SceneRun run = new SceneRun().Scene("Glade", @"{
              'objects': [
                { 'name': 'Sun', 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'type': 'Directional', 'intensity': 2 } } ] },
                { 'name': 'Wind', 'components': [ { 'type': 'UnityEngine.WindZone', 'fields': { 'windMain': 2, 'windTurbulence': 0.5 } }, { 'type': 'Melbetix.SuperLucky.Effects.WindZoneShader' } ] },
                { 'name': 'Wind2', 'components': [ { 'type': 'UnityEngine.WindZone' }, { 'type': 'Melbetix.SuperLucky.Effects.WindZoneShader' } ] },
                { 'name': 'Lister', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.BaseLightLister', 'fields': { '_enableBaseLights': true } } ] },
                { 'name': 'Lamp1', 'components': [ { 'type': 'UnityEngine.Light' }, { 'type': 'Melbetix.SuperLucky.Effects.BaseLight' } ] },
                { 'name': 'Lamp2', 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 2 } }, { 'type': 'Melbetix.SuperLucky.Effects.BaseLight', 'fields': { 'disableLight': true } } ] },
                { 'name': 'Lamp3', 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 0 } }, { 'type': 'Melbetix.SuperLucky.Effects.BaseLight' } ] },
                { 'name': 'Bulb', 'components': [ { 'type': 'LightController', 'fields': { 'TargetColor': [1, 0, 0], 'TargetIntensity': 3 } } ],
                  'children': [ { 'name': 'Filament', 'components': [ { 'type': 'UnityEngine.Light' } ] } ] },
                { 'name': 'Rock', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Stone' } } ] },
                { 'name': 'Tree', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Bark' } } ] },
                { 'name': 'Sky', 'components': [ { 'type': 'SkyboxLightingController' }, { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Dim',
                    'events': [ { 'time': 0.2, 'function': 'SetIntensity', 'floatParameter': 0.5 } ] } ] } } ] },
                { 'name': 'Fader', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Dusk', 'length': 2,
                    'events': [ { 'time': 0.51, 'function': 'FadeOut', 'floatParameter': 0.5 }, { 'time': 1.51, 'function': 'FadeIn', 'floatParameter': 0.5 } ] } ] } },
                    { 'type': 'SceneMaterialFadeController', 'fields': { 'Replacements': [ { 'ToReplace': '@asset:Bark' },
                    { 'ToReplace': '@asset:Stone', 'Replacement': '@asset:StoneFade' } ] } },
                    { 'type': 'ChangeFogSettingsOnEnable', 'fields': { 'Fog': true, 'FogColor': [0, 0, 1], 'FogStart': 5, 'FogEnd': 50 } } ] } ],
              'assets': [ { 'name': 'Stone', 'path': 'Materials/Stone', 'type': 'UnityEngine.Material' }, { 'name': 'StoneFade', 'path': 'Materials/StoneFade', 'type': 'UnityEngine.Material' },
                { 'name': 'Bark', 'path': 'Materials/Bark', 'type': 'UnityEngine.Material' } ] }").Start("Glade").Frames(31);

            // _WindSpeed carries windMain, 2, from the first zone.
            Assert.Equal(2f, Shader.GetGlobalFloat("_WindSpeed"));
            // _WindTime is expected to grow with elapsed time scaled by the wind speed: 2 ×
            // Time.time to one decimal.
            Assert.Equal(2f * Time.time, Shader.GetGlobalFloat("_WindTime"), 1);
            Assert.Null(SceneRun.Find("Wind2"));
            // Two of the three base lights are counted. Lamp3, at intensity 0, is left out of
            // _BaseLights.
            Assert.True(Shader.IsKeywordEnabled("USE_BASE_PASS_LIGHT"));
            Assert.Equal(2f, Shader.GetGlobalFloat("_BaseLights"));
            // Lamp2's real light is switched off by disableLight, but it is still counted above.
            Assert.False(SceneRun.Get<Light>("Lamp2").enabled);
            // The controller finds the Light on its child. Colour and intensity are compared
            // exactly, so the target must be reached, not just approached.
            Light filament = SceneRun.Get<Light>("Filament");
            Assert.Equal(Color.red, filament.color);
            Assert.Equal(3f, filament.intensity);
            // The SetIntensity(0.5) event at 0.2 halves the sun from 2 to 1.
            Assert.Equal(1f, SceneRun.Get<Light>("Sun").intensity);

            // 16 more frames puts the run inside the 0.5 s fade-out that starts at 0.51, and 0.5
            // is the midpoint of that fade.
            SceneMaterialFadeController fader = SceneRun.Get<SceneMaterialFadeController>("Fader");
            run.Frames(16);
            Assert.Equal(0.5f, fader.CurrentFade, 2);
            // Once the fade-out has finished, Rock has been swapped to StoneFade. Tree keeps Bark
            // because its entry names no replacement.
            run.Frames(20);
            Assert.Equal("StoneFade", SceneRun.Get<Renderer>("Rock").sharedMaterial.name);
            Assert.Equal("Bark", SceneRun.Get<Renderer>("Tree").sharedMaterial.name);
            // The fog colour is expected as white with zero alpha, and the end distance is the
            // component's FogEnd of 50.
            Assert.Equal(new Color(1f, 1f, 1f, 0f), RenderSettings.fogColor);
            Assert.Equal(50f, RenderSettings.fogEndDistance);
            // 40 frames later the fade-in started at 1.51 is halfway, so CurrentFade is back at
            // 0.5.
            run.Frames(40);
            Assert.Equal(0.5f, fader.CurrentFade, 2);
            // After the fade-in, Rock's original Stone material is restored.
            run.Frames(20);
            Assert.Equal("Stone", SceneRun.Get<Renderer>("Rock").sharedMaterial.name);
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J47: flickering lights wander within their range and intensity limits (one with a distance fader takes over from the
        // fader and is scaled by it; one with no light switches itself off); a pulsing colour swings from its start to its end
        // colour on its own copy of the material; a light over its lifetime is multiplied by its gradient and loops; particles
        // emit less as the camera comes close.
        [Fact]
        public void LightsFlickerPulseAndEmissionFollowsTheCamera()
        {
            // The camera is at the origin. Flame, at z 5, starts at intensity 3 and range 20.
            // Ember, at z 15, also has a distance fader over 10 to 20. Dud flickers with no light.
            // Gem pulses from blue to red at a time scalar near 2π/3. Lantern runs a 1-second
            // looping gradient from white to red while alpha goes from 1 to 0. Smoke emits from z
            // 20.
            SceneRun run = new SceneRun().Scene("Glow", @"{
              'objects': [
                { 'name': 'Cam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Flame', 'position': [0, 0, 5], 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 3, 'range': 20 } }, { 'type': 'FlickeringPointLight' } ] },
                { 'name': 'Ember', 'position': [0, 0, 15], 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 3 } }, { 'type': 'FlickeringPointLight' },
                    { 'type': 'Melbetix.SuperLucky.Utilities.FadeLightAtDistance', 'fields': { '_fadeStartDistance': 10, '_fadeZoneSize': 10 } } ] },
                { 'name': 'Dud', 'components': [ { 'type': 'FlickeringPointLight' } ] },
                { 'name': 'Gem', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterial': '@asset:Shine' } },
                    { 'type': 'PulseColor', 'fields': { '_useExistingColorInsteadOfStartColor': false, '_startColor': [0, 0, 1], '_endColor': [1, 0, 0], '_timeScalar': 2.0944 } } ] },
                { 'name': 'Lantern', 'components': [ { 'type': 'UnityEngine.Light', 'fields': { 'intensity': 2, 'color': [1, 1, 1] } },
                    { 'type': 'Melbetix.SuperLucky.Effects.LightMultiplyOverLifetime', 'fields': { '_lifeTime': 1, '_loop': true, '_colorOverLife': {
                      'colorKeys': [ { 'color': [1, 1, 1], 'time': 0 }, { 'color': [1, 0, 0], 'time': 1 } ], 'alphaKeys': [ { 'alpha': 1, 'time': 0 }, { 'alpha': 0, 'time': 1 } ] } } } ] },
                { 'name': 'Smoke', 'position': [0, 0, 20], 'components': [ { 'type': 'UnityEngine.ParticleSystem' }, { 'type': 'AdjustEmissionBasedOnDistance' } ] } ],
              'assets': [ { 'name': 'Shine', 'path': 'Materials/Shine', 'type': 'UnityEngine.Material' } ] }").Start("Glow").Frames(30);

            // 0.5 s at 2/3 pi a second is a quarter of the way (sine eased) to red, 1.5 s all of it.
            Assert.Equal(0.75f, SceneRun.Get<Renderer>("Gem").sharedMaterial.color.b, 2);
            // The loaded Shine asset keeps a blue of 0 while the renderer shows 0.75, so the pulse
            // writes to a separate material instance.
            Assert.Equal(0f, Resources.Load<Material>("Materials/Shine").color.b);
            // At 0.5 s into its 1 s life, the lantern colour is halfway to red, so green is 0.5.
            // Alpha 0.5 scales the intensity of 2 down to 1.
            Light lantern = SceneRun.Get<Light>("Lantern");
            Assert.Equal(0.5f, lantern.color.g, 1);
            Assert.Equal(1f, lantern.intensity, 1);
            // With the camera 20 units from Smoke, the expected rate 10 × (10/15 × 0.85 + 0.15)
            // works out to about 7.17.
            Assert.Equal(10f * (10f / 15f * 0.85f + 0.15f), SceneRun.Get<ParticleSystem>("Smoke").emissionRate, 2);
            // Dud has no Light, so its flicker component is expected disabled.
            Assert.False(SceneRun.Get<FlickeringPointLight>("Dud").enabled);
            // Six samples, 10 frames apart. Flame must stay between 0.1 and 0.5 with a range no
            // higher than 8.1. Ember is halved by its fader, since 15 units is halfway through the
            // 10-to-20 zone, so its bounds are 0.05 to 0.25. More than two distinct flame values
            // shows that the intensity actually varies.
            var seen = new System.Collections.Generic.HashSet<float>();
            for (int i = 0; i < 6; i++)
            {
                run.Frames(10);
                Light flame = SceneRun.Get<Light>("Flame"), ember = SceneRun.Get<Light>("Ember");
                Assert.True(flame.intensity >= 0.1f && flame.intensity <= 0.5f && flame.range <= 8.1f, "flame " + flame.intensity + " range " + flame.range);
                Assert.True(ember.intensity >= 0.05f && ember.intensity <= 0.25f, "ember " + ember.intensity);
                seen.Add(flame.intensity);
            }
            Assert.True(seen.Count > 2);
            // The fader on Ember is expected disabled once the flicker has taken over the light.
            Assert.False(SceneRun.Get<Melbetix.SuperLucky.Utilities.FadeLightAtDistance>("Ember").enabled);
            // At 90 frames (1.5 s) the gem has reached red, as the comment above the gem check
            // states.
            Assert.Equal(1f, SceneRun.Get<Renderer>("Gem").sharedMaterial.color.r, 2);
            // At 1.5 s the 1-second lantern cycle has looped back to its midpoint, so green is 0.5
            // again.
            Assert.Equal(0.5f, lantern.color.g, 1);
            // With the camera moved to z 15, 5 units from Smoke, the emission rate is expected to
            // drop to 1.5 after one frame.
            SceneRun.Find("Cam").transform.position = new Vector3(0, 0, 15);
            run.Frames(1);
            Assert.Equal(1.5f, SceneRun.Get<ParticleSystem>("Smoke").emissionRate, 2);
            Assert.False(SceneRun.Logged("Exception"));
        }

        // J44/J46/J47: foliage pushes reach the shaders nearest the player first and a timed wave fades and goes; the blob shadow
        // reaches down to the ground and is sized by its height on its own material; a deep bloop reaches the children only;
        // particles scale with their object; a finished particle object (or one without particles) removes itself.
        [Fact]
        public void FoliagePushesShadowBloopAndParticleHelpers()
        {
            // Player stands at the origin. Two constant foliage pushes sit at x 3 (Intensity 2)
            // and x 20 (Size 4), and one wave at z 5 lives 0.5 s with its intensity falling from 1
            // to 0. Blob projects from 3 above the ground's top face at y 0. Pop and its child
            // Petal each have an animator and a bloop. Dust is scaled (2, 2, 1). Sparks is a short
            // one-shot system, and Husk has no particle system.
            SceneRun run = new SceneRun().Scene("Meadow", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Cam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [100, 1, 100] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Foliage', 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.FoliageInteractionManager' } ] },
                { 'name': 'Far', 'position': [20, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.FoliageInteraction', 'fields': { 'Size': 4 } } ] },
                { 'name': 'Bush', 'position': [3, 0, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.FoliageInteraction', 'fields': { 'Intensity': 2 } } ] },
                { 'name': 'Blast', 'position': [0, 0, 5], 'components': [ { 'type': 'Melbetix.SuperLucky.Effects.FoliageInteraction', 'fields': {
                    'IsWave': true, '_lifeTime': 0.5, '_intensityAnim': [[0, 1], [1, 0]] } } ] },
                { 'name': 'Blob', 'position': [10, 3, 0], 'components': [ { 'type': 'UnityEngine.Projector', 'fields': { 'material': '@asset:Shadow' } },
                    { 'type': 'ProjectedShadowController' } ] },
                { 'name': 'Pop', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'AnimationBloop', 'fields': { 'BloopAnimator': '@Pop/UnityEngine.Animator' } } ],
                  'children': [ { 'name': 'Petal', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'AnimationBloop', 'fields': { 'BloopAnimator': '@Pop/Petal/UnityEngine.Animator' } } ] } ] },
                { 'name': 'Dust', 'scale': [2, 2, 1], 'components': [ { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'startSize': 0.5 } }, { 'type': 'ScaleParticleSizeWithObject' } ] },
                { 'name': 'Sparks', 'components': [ { 'type': 'UnityEngine.ParticleSystem', 'fields': { 'loop': false, 'duration': 0.1, 'startLifetime': 0.3 } },
                    { 'type': 'AutoDestroyParticleSystemOnceItCompletes' } ] },
                { 'name': 'Husk', 'components': [ { 'type': 'AutoDestroyParticleSystemOnceItCompletes' } ] } ],
              'assets': [ { 'name': 'Shadow', 'path': 'Materials/Shadow', 'type': 'UnityEngine.Material' } ] }").Start("Meadow");
            // Emitting by hand gives Sparks live particles before the first frame, unlike Husk,
            // which has nothing to wait for.
            SceneRun.Get<ParticleSystem>("Sparks").Emit(3);
            run.Frames(2);

            // Only the two non-wave pushes are counted. The position array puts Bush (x 3) ahead
            // of Far (x 20), nearest the player first.
            Assert.Equal(2f, Shader.GetGlobalFloat("_TotalFPC"));
            Assert.Equal(new Vector4(3f, 0f, 0f, 2f), Shader.GetGlobalVectorArray("_FPCpositions")[0]);
            Assert.Equal(new Vector4(20f, 0f, 0f, 4f), Shader.GetGlobalVectorArray("_FPCpositions")[1]);
            // The one wave is two frames into its 0.5 s life, so its x is just under 1. y is 5,
            // the wave's z position.
            Assert.Equal(1f, Shader.GetGlobalFloat("_TotalFPW"));
            Vector4 wave = Shader.GetGlobalVectorArray("_FPWproperties")[0];
            Assert.True(wave.x < 1f && wave.x > 0.8f && wave.y == 5f && wave.z == 3f, wave.ToString());
            // From 3 above the ground, the projector's far clip is expected at 4.
            Projector blob = SceneRun.Get<Projector>("Blob");
            Assert.Equal(4f, blob.farClipPlane, 2);
            // _UVScale is set on the projector's own material. The Shadow asset still reads 0.
            Assert.Equal(0.775f, blob.material.GetFloat("_UVScale"), 2);
            Assert.Equal(0f, Resources.Load<Material>("Materials/Shadow").GetFloat("_UVScale"));
            // The scale vector (2, 2, 1) has magnitude √9 = 3, so the start size of 0.5 becomes
            // 1.5.
            Assert.Equal(0.5f * Mathf.Sqrt(9f), SceneRun.Get<ParticleSystem>("Dust").startSize, 3);
            // Husk is gone at once, while Sparks survives its first frames because its particles
            // are still alive.
            Assert.Null(SceneRun.Find("Husk"));
            Assert.NotNull(SceneRun.Find("Sparks"));

            // The deep bloop leaves Pop's own ScaleMode at 0 and sets Petal's to 2, so only the
            // children are reached.
            AnimationBloop.DoDeepBloop(SceneRun.Find("Pop"), AnimationBloop.BloopMode.SpawnSpringy, true);
            Assert.Equal(0, SceneRun.Get<Animator>("Pop").GetInteger("ScaleMode"));
            Assert.Equal(2, SceneRun.Get<Animator>("Petal").GetInteger("ScaleMode"));
            // A plain bloop on Pop sets Pop's own ScaleMode to 1 for Despawn.
            AnimationBloop.DoBloop(SceneRun.Get<Transform>("Pop"), AnimationBloop.BloopMode.Despawn);
            Assert.Equal(1, SceneRun.Get<Animator>("Pop").GetInteger("ScaleMode"));

            // The size is checked right after reactivation, with no frame run, so it is recomputed
            // while SetActive(true) runs. The scale (0, 1, 0) has magnitude 1, so the size returns
            // to 0.5.
            GameObject dust = SceneRun.Find("Dust");
            dust.SetActive(false);
            dust.transform.localScale = new Vector3(0f, 1f, 0f);
            dust.SetActive(true);
            Assert.Equal(0.5f, dust.GetComponent<ParticleSystem>().startSize, 3);
            // After 40 more frames the 0.5 s wave has expired: the wave count is 0 and Blast is
            // destroyed. Sparks, with 0.1 s duration and 0.3 s lifetime, has also finished and
            // removed itself.
            run.Frames(40);
            Assert.Equal(0f, Shader.GetGlobalFloat("_TotalFPW"));
            Assert.Null(SceneRun.Find("Blast"));
            Assert.Null(SceneRun.Find("Sparks"));
            Assert.False(SceneRun.Logged("Exception"));
        }
    }
}
