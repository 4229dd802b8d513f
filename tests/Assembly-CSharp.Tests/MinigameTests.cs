using Melbetix.SuperLucky.Gameplay.Minigames;
using Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery;
using TMPro;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class MinigameTests
    {
        // J55: the minigame timer counts down and its text follows it to zero; a timer text left without its
        // TextMeshPro shows nothing and breaks nothing.
        [Fact]
        public void TimerTextCountsDown()
        {
            SceneRun run = new SceneRun().Scene("Timer", @"{
              'objects': [
                { 'name': 'Timer', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Clock', 'components': [ { 'type': 'TMPro.TextMeshPro' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] },
                { 'name': 'BareClock', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Minigames.MinigameTimerText' } ] } ] }").Start("Timer").Frames(66);

            TextMeshPro clock = SceneRun.Get<TextMeshPro>("Clock");
            Assert.Equal("Time Remaining: 2", clock.text);
            run.Frames(150);
            Assert.Equal("Time Remaining: 0", clock.text);
        }

        // J54: a two-round shooting gallery with a 3 s minigame timer: each round its row spawner puts up a row of three
        // targets (1.5 apart); the player's action button fires the cannon (once its 1.5 s cooldown has passed), whose ball hits one target and the row
        // destroyer hits the other two: 3 x 5 points, the ammo goes 3 - 1 + 3 = 5; the time's end ends round one (the
        // row is cleared), round two brings a new row, and its end ends the minigame with a win. A row spawner
        // without its prefab pool reports it and spawns nothing.
        [Fact]
        public void ShootingGalleryRoundsSpawnRowsScoreHitsAndEndOnTime()
        {
            SceneRun run = new SceneRun().Scene("Gallery", @"{ 'objects': [
                { 'name': 'Events', 'components': [ { 'type': 'Melbetix.Unity.Events.GlobalEvents' } ] },
                { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [40, 1, 40] } } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, -2], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                    { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                    { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Timer', 'components': [ { 'type': 'MinigameManager', 'fields': { '_duration': 3.0 } } ] },
                { 'name': 'Gallery', 'components': [ { 'type': 'ShootingGalleryManager', 'fields': { '_numRounds': 2, '_timeBetweenRounds': 1.0 } } ] },
                { 'name': 'Cannon', 'position': [0, 1, 0], 'components': [ { 'type': 'ShootingGalleryAmmoManager', 'fields': { '_ballCount': 3 } },
                    { 'type': 'ShootingGalleryCannon', 'fields': { '_ballPrefab': '@prefab:Ball', '_ballAnchor': '@Cannon', '_ballForce': 500.0 } } ] },
                { 'name': 'Row', 'position': [-1.5, 1, 6], 'components': [ { 'type': 'Melbetix.SuperLucky.Utilities.RandomPrefabPool', 'fields': { '_prefabPool': [ { '_prefab': '@prefab:Target', '_weight': 1.0 } ] } },
                    { 'type': 'ShootingGalleryTargetRowSpawner', 'fields': { '_targetSlots': [ { }, { }, { } ], '_unitsBetweenEachTarget': 1.5 } } ] },
                { 'name': 'BadRow', 'position': [-1.5, 1, 12], 'components': [ { 'type': 'ShootingGalleryTargetRowSpawner', 'fields': { '_targetSlots': [ { } ] } } ] } ],
              'prefabs': [ { 'name': 'Ball', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } }, { 'type': 'UnityEngine.SphereCollider', 'fields': { 'radius': 0.3 } },
                    { 'type': 'BallPhysics' }, { 'type': 'Melbetix.SuperLucky.Interactions.DamageInteractionSource' } ] },
                { 'name': 'Target', 'components': [ { 'type': 'UnityEngine.BoxCollider' }, { 'type': 'UnityEngine.ParticleSystem' }, { 'type': 'Melbetix.SuperLucky.Interactions.CollisionInteractionSource' },
                    { 'type': 'ShootingGalleryTarget', 'fields': { '_spark': '@prefab:Target', '_flash': '@prefab:Target' } }, { 'type': 'ShootingGalleryTargetRowDestroyer' } ] } ],
              'input': [ { 'frame': 100, 'press': 'Action3' } ] }").Start("Gallery").Frames(10);

            Transform row = SceneRun.Find("Row").transform;
            Assert.Equal(3, row.childCount);
            Assert.Equal(new Vector3(1.5f, 1f, 6f), row.GetChild(2).position);
            Assert.Equal(0, SceneRun.Find("BadRow").transform.childCount);
            Assert.True(SceneRun.Logged("ShootingGalleryTargetRowSpawner[BadRow] is missing a RandomPrefabPool."));

            run.Frames(160);
            ShootingGalleryManager gallery = SceneRun.Get<ShootingGalleryManager>("Gallery");
            Assert.Equal(15, gallery.GetPointTotal());
            Assert.Equal(5, SceneRun.Get<ShootingGalleryAmmoManager>("Cannon").GetAmmoCount());
            Assert.Equal(1, gallery.RoundNumber);

            run.Frames(30);
            Assert.Equal(0, row.childCount);
            run.Frames(60);
            Assert.Equal(2, gallery.RoundNumber);
            Assert.Equal(3, row.childCount);
            Assert.Null(SceneRun.Get<MinigameManager>("Timer").Result);

            run.Frames(180);
            Assert.Equal(MinigameManager.MinigameEndResult.Win, SceneRun.Get<MinigameManager>("Timer").Result);
            Assert.Equal(0, row.childCount);
        }
    }
}
