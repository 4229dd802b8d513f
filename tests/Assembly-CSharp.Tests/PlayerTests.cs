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
    }
}
