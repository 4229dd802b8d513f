/*
 * Runs the game's sequence, cinematic, intro and ending components inside scripted scenes and
 * checks what they have done after set numbers of frames. Each test writes its scene JSON through
 * a new SceneRun, which clears the game's statics, starts the scene, and steps the player's frame
 * loop with Frames. Input is scripted inside the scene as keys or stick values on given frames.
 * Between steps, the static helpers Find, Get and Logged read the live objects and the log. The
 * frame counts between checks are placed between the times set in each scene, so changing those
 * times or the counts moves what the assertions see.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.Unity.Events;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// Holds no state of its own. The tests run one at a time because the assembly disables test
    /// parallelization, and each one starts from the statics that the SceneRun constructor resets.
    /// </summary>
    public class SequenceTests
    {
        // J7: an AnimationActionSequenceController steps through its actions, waiting after each as set; an unknown action id is passed over;
        // an action's event runs the call wired to it (the spin rings a bell whose trigger sees the guest out).
        // Subtitles started by their trigger change on their times, and rolling credits scroll to their target, say so, and on
        // the reset trigger go back and roll again.
        [Fact]
        public void ActionSequenceSubtitlesAndCreditsRunOnTime()
        {
            // The Cat sequence lists hop, nap and spin, but only hop and spin exist in _actions,
            // so nap is the unknown id that must be passed over. The spin action's persistent call
            // makes Bell send 'rang', and Guest's DestroyOnTrigger removes Guest on that trigger.
            // The credits move toward Top at y 10 on 'roll', and their complete trigger
            // 'credits_done' removes Usher.
            SceneRun run = new SceneRun().Scene("Seq", @"{
              'objects': [
                { 'name': 'Cat', 'components': [
                  { 'type': 'UnityEngine.Animator', 'fields': { 'states': [
                    { 'name': 'Idle', 'transitions': [ { 'when': 'Hop', 'to': 'Hop' } ] },
                    { 'name': 'Hop', 'transitions': [ { 'when': 'Spin', 'to': 'Spin' } ] },
                    { 'name': 'Spin' } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionController', 'fields': { '_animator': '@Cat/UnityEngine.Animator', '_triggers': [],
                    '_actions': [ { '_id': 'hop', '_activationAction': { '_animationTrigger': 'Hop', '_waitAfter': 0.5 }, '_responseActions': [] },
                                  { '_id': 'spin', '_activationAction': { '_animationTrigger': 'Spin', '_action': { 'persistentCalls': [
                                    { 'target': '@Bell/Melbetix.SuperLucky.Triggerable.SendTrigger', 'methodName': 'SendTheTrigger' } ] } }, '_responseActions': [] } ] } },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimationActionSequenceController', 'fields': { '_sequences': [
                    { '_sequenceItems': [ { '_actionId': 'hop' }, { '_actionId': 'nap' }, { '_actionId': 'spin' } ] } ] } } ] },
                { 'name': 'Subtitles', 'components': [ { 'type': 'UnityEngine.Canvas' }, { 'type': 'TMPro.TextMeshProUGUI' }, { 'type': 'I2.Loc.Localize' },
                  { 'type': 'Melbetix.SuperLucky.Sequences.AnimaticSubtitleSequence', 'fields': { '_subtitleScreenCanvas': '@Subtitles/UnityEngine.Canvas',
                    '_subtitleText': '@Subtitles/TMPro.TextMeshProUGUI', '_subtitleTextLoc': '@Subtitles/I2.Loc.Localize', '_beginSubtitlesOnTrigger': 'animatic',
                    'Subtitles': [ { 'StringToDisplay': 'Sub/Once', 'StartTime': 0.2, 'Duration': 0.5 }, { 'StringToDisplay': 'Sub/Then', 'StartTime': 1.0, 'Duration': 0.5 } ] } } ] },
                { 'name': 'Top', 'position': [0, 10, 0] },
                { 'name': 'Credits', 'components': [ { 'type': 'RollingCredits', 'fields': { 'MoveTarget': '@Top', 'MoveDuration': 1.0, 'ResetDuration': 0.5,
                  'MoveTrigger': 'roll', 'ResetTrigger': 'rewind', 'CompleteTrigger': 'credits_done' } } ] },
                { 'name': 'Usher', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'credits_done' } } ] },
                { 'name': 'Bell', 'components': [ { 'type': 'Melbetix.SuperLucky.Triggerable.SendTrigger', 'fields': { 'TriggerToSend': 'rang' } } ] },
                { 'name': 'Guest', 'components': [ { 'type': 'DestroyOnTrigger', 'fields': { '_trigger': 'rang' } } ] } ] }");
            // The subtitles show localized text from this file. Its term keys match
            // StringToDisplay, so the assertions compare English lines, not keys.
            run.StreamingAsset("I2Languages.json", @"{ 'mLanguages': [ { 'Name': 'English', 'Code': 'en' } ],
              'mTerms': [ { 'Term': 'Sub/Once', 'Languages': [ 'Once upon a time' ] }, { 'Term': 'Sub/Then', 'Languages': [ 'Then a cat' ] } ] }");
            // After 10 frames hop has fired, but spin has not, because hop waits 0.5 after its
            // trigger.
            run.Start("Seq").Frames(10);

            Animator animator = SceneRun.Get<Animator>("Cat");
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Hop"));
            Assert.NotNull(SceneRun.Find("Guest"));
            Canvas canvas = SceneRun.Get<Canvas>("Subtitles");
            TextMeshProUGUI subtitle = SceneRun.Get<TextMeshProUGUI>("Subtitles");
            // The subtitle canvas stays off until its begin trigger 'animatic' is sent.
            Assert.False(canvas.enabled);
            // Both triggers are sent on the same frame, so the subtitle times and the credit move
            // are measured from one starting point.
            SharedTrigger.Send("animatic", null);
            SharedTrigger.Send("roll", null);
            run.Frames(30);
            // Thirty frames on, the first subtitle (start 0.2, duration 0.5) is showing. The
            // credits are partway from y 0 to Top's y 10, which the 3 to 7 range checks without
            // tying the test to an exact easing.
            Assert.True(canvas.enabled);
            Assert.Equal("Once upon a time", subtitle.text);
            Transform credits = SceneRun.Find("Credits").transform;
            Assert.InRange(credits.position.y, 3f, 7f);
            run.Frames(40);
            // Another 40 frames on, spin has played and the bell has removed Guest. The second
            // subtitle, which starts at 1.0, is showing. The credits sit at y 10 to two decimals,
            // and their 'credits_done' has removed Usher.
            Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Spin"));
            Assert.Null(SceneRun.Find("Guest"));
            Assert.Equal("Then a cat", subtitle.text);
            Assert.Equal(10f, credits.position.y, 2);
            Assert.Null(SceneRun.Find("Usher"));

            // 'rewind' clears and hides the subtitles and sends the credits back over
            // ResetDuration 0.5.
            SharedTrigger.Send("rewind", null);
            run.Frames(30);
            Assert.Equal("", subtitle.text);
            Assert.False(canvas.enabled);
            // The credits are back near their start. The next check shows they roll again with no
            // new 'roll' trigger.
            Assert.InRange(credits.position.y, 0f, 1f);
            run.Frames(30);
            Assert.InRange(credits.position.y, 3f, 7f);
        }
        // J7: in a scene with the camera rig and the player, a cinematic started by its clip event takes control from the
        // player, holds it at its placement with its field of view and gives both back when its time is up; one that only
        // ends on its trigger holds the player until that trigger. A ChoreographyController plays queued events one at a
        // time, a priority one first; an event queued from an object with no controller above it is refused.
        [Fact]
        public void CinematicsHoldThePlayerAndChoreographyPlaysInTurn()
        {
            // Porch's animator calls StartSequence 0.1 into its state, and Gate's calls it at 2.0.
            // The Porch cinematic puts the player at Mark (3, 0.05, 0) with a field of view of 40
            // for 1.0. The Gate cinematic ends only on 'gate_open'. The stick is held at -1 for
            // 300 frames from frame 1, so whenever the player is not held it walks left, and that
            // is how the test sees control given back. Button sits under Menu, which has the
            // ChoreographyController, while Ground has none above it.
            SceneRun run = new SceneRun().Scene("Cine", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Rig', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',
                      '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera', 'fields': { 'fieldOfView': 60 } } ] },
                { 'name': 'Fade', 'parent': 'FlatCam', 'components': [ { 'type': 'MelbetixScreenOverlay', 'fields': { 'TypeOfOverlay': 'FadeOverlay' } } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Visual', 'parent': 'Player', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] },
                { 'name': 'Porch', 'components': [
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Go', 'length': 5, 'events': [ { 'time': 0.1, 'function': 'StartSequence' } ] } ] } },
                    { 'type': 'Melbetix.SuperLucky.Sequences.CinematicSequence', 'fields': { '_cinematicDuration': 1.0, '_sequenceEnterFadeOutTime': 0.2,
                      '_cinematicPlayerPlacement': '@Mark', '_cinematicFOV': 40 } } ] },
                { 'name': 'Mark', 'position': [3, 0.05, 0] },
                { 'name': 'Gate', 'components': [
                    { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Go', 'length': 5, 'events': [ { 'time': 2.0, 'function': 'StartSequence' } ] } ] } },
                    { 'type': 'Melbetix.SuperLucky.Sequences.CinematicSequence', 'fields': { '_cinematicDuration': 0.5, '_onlyEndOnTrigger': true, '_endTrigger': 'gate_open' } } ] },
                { 'name': 'Menu', 'components': [ { 'type': 'ChoreographyController' } ] },
                { 'name': 'Button', 'parent': 'Menu' } ],
              'input': [ { 'frame': 1, 'axis': 'LeftStickX', 'value': -1.0, 'frames': 300 } ] }").Start("Cine").Frames(2);

            // Each bloop(name) makes a factory for a Bloop coroutine. Because every start "+" must
            // be followed by its own end "-" before the next "+", the order of the list shows the
            // events play one at a time.
            List<string> played = new List<string>();
            System.Func<string, System.Func<IEnumerator>> bloop = name => () => Bloop(name, played);
            Transform button = SceneRun.Find("Button").transform;
            // AddFirst is called after two AddLast calls, yet 'first' is expected to play before
            // 'a' and 'b'.
            Assert.True(ChoreographyController.AddLast(bloop("a"), button));
            Assert.True(ChoreographyController.AddLast(bloop("b"), button));
            Assert.True(ChoreographyController.AddFirst(bloop("first"), button));
            // Ground has no ChoreographyController above it, so the event is refused and 'lost'
            // never appears in the list.
            Assert.False(ChoreographyController.AddLast(bloop("lost"), SceneRun.Find("Ground").transform));

            // Thirty-eight frames on, the Porch cinematic is running, 'first' has ended and 'a'
            // has started.
            run.Frames(38);
            Transform player = SceneRun.Find("Player").transform;
            Component controller = SceneRun.Find("Player").GetComponent("PlayerController");
            // The component is looked up by name, so UnderExternalControl is read through
            // reflection.
            System.Func<bool> held = () => (bool)controller.GetType().GetProperty("UnderExternalControl").GetValue(controller);
            Assert.True(held());
            Assert.Equal(new Vector3(3f, 0.05f, 0f), player.position);
            Assert.Equal(40f, Camera.main.fieldOfView);
            Assert.Equal(new[] { "first+", "first-", "a+" }, played);
            // Sixty frames later, the Porch cinematic's 1.0 is over. The player is free, Porch is
            // inactive, the field of view is back to 60, and 'b' has finished.
            run.Frames(60);
            Assert.False(held());
            Assert.False(SceneRun.Find("Porch").activeSelf);
            Assert.Equal(60f, Camera.main.fieldOfView);
            Assert.Equal(new[] { "first+", "first-", "a+", "a-", "b+", "b-" }, played);

            // With control back, the held stick must move the player more than 0.5 to the left
            // within 15 frames.
            float x = player.position.x;
            run.Frames(15);
            Assert.True(player.position.x < x - 0.5f);
            // Gate's event at 2.0 has started its cinematic by now. Its 0.5 duration then runs out
            // during the next 60 frames, yet the player stays held and its x does not change to
            // two decimals, because _onlyEndOnTrigger is set.
            run.Frames(45);
            Assert.True(held());
            x = player.position.x;
            run.Frames(60);
            Assert.True(held());
            Assert.Equal(x, player.position.x, 2);
            Assert.False(SceneRun.Logged("[Exception]"));
            // Only 'gate_open' ends the Gate cinematic. Within two frames the player is free and
            // Gate is inactive.
            SharedTrigger.Send("gate_open", null);
            run.Frames(2);
            Assert.False(held());
            Assert.False(SceneRun.Find("Gate").activeSelf);
        }

        /// <summary>
        /// Handed to the choreography queue. It records its start, waits 0.4 seconds and then
        /// records its end, so its "+" and "-" entries mark when it played.
        /// </summary>
        private static IEnumerator Bloop(string name, List<string> played)
        {
            played.Add(name + "+");
            yield return new WaitForSeconds(0.4f);
            played.Add(name + "-");
        }

        // J7: at the start of the title level TakeOverAndWalkPlayer takes the player, opens the door, walks the player from its
        // start to its end anchor, closes the door and gives control back; UiIntroScene holds the player, shows its button after
        // its wait, and on the progress key starts the logo, bloops its object away and releases the player after the wave.
        [Fact]
        public void IntroWalksThePlayerOutOfTheDoorAndWaitsForAKey()
        {
            // Walk has TriggerOnStart set, so it runs as the scene starts: it opens the door after
            // StartDelay 0.2, moves the player from Start (origin) to End (4, 0, 0) after
            // MoveDelayAfterOpen 0.5, and closes the door CloseDelayAfterEndMove 0.5 after the
            // move. The player begins at (-3, 0.05, 2), away from both anchors. Intro waits 0.5
            // before it takes input, and the only key, Space, arrives at frame 150.
            SceneRun run = new SceneRun().Scene("Title", @"{
              'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] }, { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Rig', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',
                      '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [-3, 0.05, 2], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Visual', 'parent': 'Player', 'components': [ { 'type': 'UnityEngine.Animator' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] },
                { 'name': 'Door', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Shut', 'transitions': [ { 'when': 'Open', 'to': 'Opened' } ] },
                    { 'name': 'Opened', 'transitions': [ { 'when': 'Close', 'to': 'Shut' } ] } ] } } ] },
                { 'name': 'Walk', 'components': [ { 'type': 'TakeOverAndWalkPlayer', 'fields': { 'StartAnchor': '@Start', 'EndAnchor': '@End', 'DoorAnimator': '@Door/UnityEngine.Animator',
                    'OpenTrigger': 'Open', 'CloseTrigger': 'Close', 'StartDelay': 0.2, 'MoveDelayAfterOpen': 0.5, 'CloseDelayAfterEndMove': 0.5, 'TriggerOnStart': true } } ] },
                { 'name': 'Intro', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiIntroScene', 'fields': { '_logoAnimator': '@Logo/UnityEngine.Animator',
                    '_buttonVisual': '@Button', '_toBloop': '@Bloop', '_waitBeforeTakingInput': 0.5, '_lockInputTimeWhileWaving': 1.0 } } ] },
                { 'name': 'Logo', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Start', 'to': 'Shown' } ] }, { 'name': 'Shown' } ] } } ] },
                { 'name': 'Button' }, { 'name': 'Bloop' }, { 'name': 'Start' }, { 'name': 'End', 'position': [4, 0, 0] } ],
              'input': [ { 'frame': 150, 'key': 'Space' } ] }").Start("Title").Frames(60);

            Component controller = SceneRun.Find("Player").GetComponent("PlayerController");
            Transform player = controller.transform;
            System.Func<bool> held = () => (bool)controller.GetType().GetProperty("UnderExternalControl").GetValue(controller);
            System.Func<string, string, bool> inState = (name, state) => SceneRun.Get<Animator>(name).GetCurrentAnimatorStateInfo(0).IsName(state);
            // After 60 frames the player is held, the door is open and the button is shown. The
            // player's x lies strictly inside 0.1 to 3.9, which shows it is walking between the
            // anchors and has not been placed at either one.
            Assert.True(held());
            Assert.True(inState("Door", "Opened"));
            Assert.True(SceneRun.Find("Button").activeSelf);
            Assert.InRange(player.position.x, 0.1f, 3.9f);
            // At 130 frames the walk is over and the player sits exactly on End. The logo is still
            // idle because Space has not come yet.
            run.Frames(70);
            Assert.Equal(new Vector3(4f, 0f, 0f), player.position);
            Assert.True(held() && inState("Logo", "Idle"));
            // At 160 frames the door has closed, and Space at frame 150 has started the logo.
            run.Frames(30);
            Assert.True(inState("Door", "Shut"));
            Assert.True(inState("Logo", "Shown"));
            // Seventy frames later, the bloop object is gone and the player is released, after the
            // 1.0 wave lock.
            run.Frames(70);
            Assert.Null(SceneRun.Find("Bloop"));
            Assert.False(held());
            Assert.False(SceneRun.Logged("[Exception]"));
        }

        // J7: the ending: once the camera is ready UiOuttroScene holds the player, bloops in the button, fades the background's
        // materials to black while the main camera's PostProcess god-ray glow fades out, bloops in the logo then the text, and
        // on a button press shows its object, starts the logo animation and lets the player go; without a PostProcess on the
        // camera it does the same.
        [Fact]
        public void OuttroFadesToBlackBloopsLogoThenTextAndAButtonEndsIt()
        {
            // This fragment is spliced into FlatCam's component list, so the same scene can run
            // again without a PostProcess by replacing it with nothing.
            const string glow = ", { 'type': 'Melbetix.SuperLucky.PostProcess.PostProcess', 'fields': { 'GodRayGlow': 2.0 } }";
            // Button, LogoArt, Text and Thanks start inactive and are switched on by the outtro.
            // The backdrop's two materials both start white. The only key, Space, arrives at frame
            // 160.
            string scene = @"{ 'objects': [
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] },
                { 'name': 'Rig', 'components': [
                    { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam', '_flatScreenListener': '@Listener',
                      '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ] },
                { 'name': 'FlatCam', 'parent': 'Rig', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' }" + glow + @" ] },
                { 'name': 'VrCam', 'parent': 'Rig', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener', 'parent': 'Rig' },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Visual', 'parent': 'Player', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerVisualController' } ] },
                { 'name': 'Outtro', 'components': [ { 'type': 'Melbetix.SuperLucky.Ui.UiOuttroScene', 'fields': { '_logoAnimator': '@Logo/UnityEngine.Animator',
                    '_buttonVisual': '@Button', '_background': '@Backdrop/UnityEngine.MeshRenderer', '_toBloopLogo': '@LogoArt', '_toBloopText': '@Text',
                    '_objectToActivateOnButtonPress': '@Thanks', '_bloopSpeed': 0.5, '_waitBetweenBloopSpeed': 0.5 } } ] },
                { 'name': 'Backdrop', 'components': [ { 'type': 'UnityEngine.MeshRenderer', 'fields': { 'sharedMaterials': ['@asset:Sky', '@asset:Hills'] } } ] },
                { 'name': 'Logo', 'components': [ { 'type': 'UnityEngine.Animator', 'fields': { 'states': [ { 'name': 'Idle', 'transitions': [ { 'when': 'Start', 'to': 'Shown' } ] }, { 'name': 'Shown' } ] } } ] },
                { 'name': 'Button', 'active': false }, { 'name': 'LogoArt', 'active': false }, { 'name': 'Text', 'active': false }, { 'name': 'Thanks', 'active': false } ],
              'assets': [ { 'name': 'Sky', 'type': 'UnityEngine.Material', 'fields': { 'color': [1, 1, 1, 1] } }, { 'name': 'Hills', 'type': 'UnityEngine.Material', 'fields': { 'color': [1, 1, 1, 1] } } ],
              'input': [ { 'frame': 160, 'key': 'Space' } ] }";
            // Thirty frames in, the outtro is partway through its fade.
            SceneRun run = new SceneRun().Scene("End", scene).Start("End").Frames(30);

            var player = SceneRun.Get<Melbetix.SuperLucky.Gameplay.Player.PlayerController>("Player");
            Material[] backdrop = SceneRun.Get<Renderer>("Backdrop").sharedMaterials;
            var post = SceneRun.Get<Melbetix.SuperLucky.PostProcess.PostProcess>("FlatCam");
            // Mid-fade, the Hills alpha lies between 0.2 and 0.8, and both materials hold the same
            // colour, so they fade together. The glow has dropped from 2.0 to between 0.4 and 1.6,
            // and the logo has not been blooped in yet.
            Assert.True(player.UnderExternalControl && SceneRun.Find("Button").activeSelf);
            Assert.InRange(backdrop[1].GetColor("_Color").a, 0.2f, 0.8f);
            Assert.Equal(backdrop[0].GetColor("_Color"), backdrop[1].GetColor("_Color"));
            Assert.True(post.GodRayGlow > 0.4f && post.GodRayGlow < 1.6f && !SceneRun.Find("LogoArt").activeSelf);
            // At 90 frames the backdrop is opaque black and the glow is zero. The logo is in, but
            // the text is not, because it waits _waitBetweenBloopSpeed after the logo.
            run.Frames(60);
            Assert.Equal(new Color(0f, 0f, 0f, 1f), backdrop[0].GetColor("_Color"));
            Assert.True(post.GodRayGlow == 0f && SceneRun.Find("LogoArt").activeSelf && !SceneRun.Find("Text").activeSelf);
            // At 150 frames the text is in and the player is still held, since Thanks waits for a
            // button press.
            run.Frames(60);
            Assert.True(SceneRun.Find("Text").activeSelf && player.UnderExternalControl && !SceneRun.Find("Thanks").activeSelf);
            // At 170 frames, Space at frame 160 has shown Thanks, started the logo and let the
            // player go.
            run.Frames(20);
            Assert.True(SceneRun.Find("Thanks").activeSelf && SceneRun.Get<Animator>("Logo").GetCurrentAnimatorStateInfo(0).IsName("Shown"));
            Assert.False(player.UnderExternalControl);
            Assert.False(SceneRun.Logged("[Exception]"));

            // A second run of the same scene without a PostProcess on the camera reaches the same
            // end objects by frame 170.
            new SceneRun().Scene("Plain", scene.Replace(glow, "")).Start("Plain").Frames(170);
            Assert.True(SceneRun.Find("LogoArt").activeSelf && SceneRun.Find("Text").activeSelf && SceneRun.Find("Thanks").activeSelf);
        }
    }
}
