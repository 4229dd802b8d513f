using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class CameraTests
    {
        // J12: things carried by the camera follow it (at their anchor, or at its eye without one), and a wall between
        // the camera and the player fades out until the player steps out from behind it; one that only hides turns off.
        [Fact]
        public void CameraFollowersAndUnobscurers()
        {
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
            Assert.Equal(0.3f, wall.sharedMaterial.GetColor("_Color").a, 3);
            Assert.False(SceneRun.Get<Renderer>("Pillar").enabled);
            Transform eye = SceneRun.Find("Eye").transform;
            Assert.Equal(eye, SceneRun.Find("Hud").transform.parent);
            Assert.Equal(new Vector3(0f, 1f, 2f), SceneRun.Find("Hud").transform.position);
            Assert.Equal(eye.position, SceneRun.Find("Reticle").transform.position);

            eye.position = new Vector3(3f, 2f, 0f);
            SceneRun.Find("Player").transform.position = new Vector3(8f, 0f, 10f);
            run.Frames(20);
            Assert.Equal(new Vector3(3f, 1f, 2f), SceneRun.Find("Hud").transform.position);
            Assert.Equal(1f, wall.sharedMaterial.GetColor("_Color").a, 3);
            Assert.True(SceneRun.Get<Renderer>("Pillar").enabled);
        }
    }
}
