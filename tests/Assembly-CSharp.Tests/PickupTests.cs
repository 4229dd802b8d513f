using System.Linq;
using Melbetix.SuperLucky.Gameplay.Character;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class PickupTests
    {
        // The scene's player: the game's configuration and level settings, a floor, and the player with its body,
        // capsule, input manager, health, pickup controller and controller.
        private const string PlayerObjects = @"
            { 'name': 'Config', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration' }, { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
            { 'name': 'Ground', 'position': [0, -0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [60, 1, 60] } } ] },
            { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody' },
                { 'type': 'UnityEngine.CapsuleCollider', 'fields': { 'height': 1.0, 'radius': 0.4, 'center': [0, 0.5, 0] } },
                { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'CharacterHealth', 'fields': { 'CurrentHealth': 1, 'MaxHealth': 3 } },
                { 'type': 'PickupController' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] }";

        private static GameObject[] All(string name)
        {
            // This is an exact name match over every live object. Spawned prefab instances carry
            // the "(Clone)" suffix, so that form must be passed for them.
            return Engine.LiveObjects().Where(go => go.name == name).ToArray();
        }

        // J23: walking through two health pickups collects both (health 1 -> 3, the pickups are gone); a spawner drops
        // four pickups in its PickupSpawnData ring (radius 2) while one given no spawn data drops none; orbiting pickups
        // circle their centre; a tail swipe breaks the pinata into its three beans, and a second swipe past its last
        // spray setting sprays nothing more.
        [Fact]
        public void PlayerCollectsPickupsSpawnersDropThemInTheirPatternAndAPinataBreaks()
        {
            SceneRun run = new SceneRun().Scene("Pickups", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'Heart', 'position': [2, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddHealth' } } ] },
                { 'name': 'Heart', 'position': [3.5, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddHealth' } } ] },
                { 'name': 'Spawner', 'position': [0, 0.5, 20], 'components': [ { 'type': 'SpawnPickupOnEnable', 'fields': { '_pickupSpawnData': '@asset:Ring' } } ] },
                { 'name': 'EmptySpawner', 'position': [0, 0.5, -20], 'components': [ { 'type': 'SpawnPickupOnEnable' } ] },
                { 'name': 'Orbit', 'position': [-20, 0.5, 0], 'components': [ { 'type': 'OrbitingPickups', 'fields': { 'SpawnPrefab': '@prefab:Gem', 'PickupCount': 2, 'Radius': 1.0, 'Speed': 90.0, 'SpawnTime': 0 } } ] },
                { 'name': 'Pinata', 'position': [6, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'TailSwipePinata', 'fields': { 'ToSpray': [ { 'Prefab': '@prefab:Bean', 'Count': 3, 'SprayDuration': 0.1, 'SpawnRadius': 0.5, 'LaunchRadius': 2.0, 'MinimumSpeed': 5.0 } ] } } ] } ],
              'prefabs': [ { 'name': 'Coin', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddScore' } } ] },
                           { 'name': 'Gem', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddScore' } } ] },
                           { 'name': 'Bean', 'components': [ { 'type': 'UnityEngine.Rigidbody' }, { 'type': 'UnityEngine.SphereCollider' } ] } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } }, { 'name': 'Ring', 'path': 'Pickups/Ring', 'type': 'PickupSpawnData', 'fields': { '_spawnType': 'Prefab', '_spawnCount': 4, '_prefab': '@prefab:Coin',
                    '_pattern': 'Ring', '_delivery': 'BloopIn', '_deliveryRadius': 2.0, '_deliveryDuration': 0 } } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 50 }, { 'frame': 80, 'press': 'Action3' }, { 'frame': 120, 'press': 'Action3' } ] }")
                .Start("Pickups").Frames(10);

            // The position is taken at frame 10, so the later check can show that the gem has
            // moved round its orbit.
            Vector3 gem = All("Gem(Clone)")[0].transform.position;
            run.Frames(60);
            // Health 1 plus two hearts gives 3, which is also MaxHealth.
            Assert.Equal(3, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            Assert.Empty(All("Heart"));
            GameObject[] coins = All("Coin(Clone)");
            Assert.Equal(4, coins.Length);
            // Each coin lies 2 from the spawner at (0, 0.5, 20), its delivery radius, checked to
            // two decimals.
            Assert.All(coins, c => Assert.Equal(2f, Vector3.Distance(c.transform.position, new Vector3(0, 0.5f, 20)), 2));
            // Apart from the orbiting gems, the only clones are the four coins. The spawner with
            // no data adds none, and no bean exists before the swipe at frame 80.
            Assert.Equal(4, Engine.LiveObjects().Count(go => go.name.EndsWith("(Clone)") && go.name != "Gem(Clone)"));
            GameObject[] gems = All("Gem(Clone)");
            Assert.Equal(2, gems.Length);
            Assert.NotEqual(gem, gems[0].transform.position);
            // Both gems sit at their Radius of 1 from the Orbit object at (-20, 0.5, 0).
            Assert.All(gems, g => Assert.Equal(1f, Vector3.Distance(g.transform.position, new Vector3(-20, 0.5f, 0)), 2));

            // This runs to about frame 100, past the swipe at frame 80 and its 0.1 s spray.
            run.Frames(30);
            Assert.Equal(3, All("Bean(Clone)").Length);
            // This covers the second swipe at frame 120. The count stays 3, and CurrentIndex 1 is
            // one past the only ToSpray entry.
            run.Frames(40);
            Assert.Equal(3, All("Bean(Clone)").Length);
            Assert.Equal(1, SceneRun.Get<TailSwipePinata>("Pinata").CurrentIndex);
        }

        // J23: in the normal mode the player runs through a fairy (health 1 -> 2, the fairy bursts) into a shimmer
        // stone, which spawns its CollectableStar from the PrefabManager and hands it to the player (a health star:
        // 2 -> 3), then switches its beam off; a swooshed coin reports its trinket reward and plays its effect, while
        // one given no reward data (which the reward code checks for) just vanishes without an effect.
        [Fact]
        public void FairyShimmerStoneAndSwooshedCoinsAreCollected()
        {
            // This Replace matches the GameConfiguration entry, which occurs once in
            // PlayerObjects, and gives it its two services. If that text changes, the Replace
            // silently matches nothing.
            SceneRun run = new SceneRun().Scene("Collect", @"{ 'objects': [ " + PlayerObjects.Replace("GameConfiguration' }",
                    "GameConfiguration', 'fields': { 'Services': [ 'Melbetix.SuperLucky.StatTracking.StatTracker', 'Melbetix.SuperLucky.WorldMap.WorldMapManager' ] } }") + @",
                { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                { 'name': 'Prefabs', 'components': [ { 'type': 'PrefabManager', 'fields': { '_prefabMappingList': [ { '_typeName': 'CollectableStar', '_prefab': '@prefab:Star' } ] } } ] },
                { 'name': 'Fairy', 'position': [1.5, 0.5, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } },
                    { 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.FairyCollectable', 'fields': { 'PickupEffect': 'AddHealth' } } ] },
                { 'name': 'Stone', 'position': [3.5, 1, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [1, 2, 4] } },
                    { 'type': 'ShimmerOnTouch', 'fields': { 'ToDisableWhenAllCollected': '@Stone/Beam' } } ], 'children': [ { 'name': 'Beam' } ] },
                { 'name': 'Swoosh', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.AutoPickupCoinFromSwoosh', 'fields': { '_rewardData': '@asset:Reward', '_effectData': '@asset:Effect' } } ] },
                { 'name': 'Unrewarded', 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Pickups.AutoPickupCoinFromSwoosh', 'fields': { '_effectData': '@asset:Effect' } } ] } ],
              'prefabs': [ { 'name': 'Star', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'isTrigger': true } }, { 'type': 'WorldPickup', 'fields': { '_pickupEffect': 'AddHealth' } } ] },
                { 'name': 'Sparkle' } ],
              'assets': [ { 'name': 'Worlds', 'path': 'Prefabs/LevelMeta/Worlds', 'type': 'RegionList', 'fields': { '_regions': [ ] } },
                { 'name': 'Defeat', 'type': 'Melbetix.SuperLucky.StatTracking.EnemyDefeatedStatEventAsset', 'fields': { 'StatEvent': { 'EnemyName': 'Coin', 'Count': 1 } } },
                { 'name': 'Reward', 'type': 'Melbetix.SuperLucky.Gameplay.Trinkets.TrinketRewardData', 'fields': { 'StatEventOnCollect': '@asset:Defeat' } },
                { 'name': 'Effect', 'type': 'Melbetix.SuperLucky.Effects.EffectData', 'fields': { '_effectStrings': [], '_soundEffects': [], '_effectPrefabs': [ '@prefab:Sparkle' ] } } ],
              'input': [ { 'frame': 5, 'axis': 'LeftStickX', 'value': 1.0, 'frames': 40 } ] }").Start("Collect").Frames(2);

            // Both swooshed coins are gone two frames in. The single sparkle is the rewarded
            // coin's effect; the unrewarded one played none.
            Assert.Null(SceneRun.Find("Swoosh"));
            Assert.Null(SceneRun.Find("Unrewarded"));
            Assert.Single(All("Sparkle(Clone)"));
            // The mode is set before the walk that starts at frame 5 reaches the fairy at x 1.5.
            Game.Instance.SetActiveMode("normal");
            run.Frames(18);
            Assert.Equal(2, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            run.Frames(40);
            Assert.Null(SceneRun.Find("Fairy"));
            Assert.Equal(3, SceneRun.Get<CharacterHealth>("Player").CurrentHealth);
            Assert.False(SceneRun.Find("Beam").activeSelf);
            // The star goes straight to the player, so no Star clone is left in the scene.
            Assert.Empty(All("Star(Clone)"));
        }

        // J24: a dispenser with no spawn points of its own (which it checks for) drops a bomb at itself; the player picks
        // it up with the action button (the dispenser then drops a second one) and throws it: the throw modifier turns
        // its flight 45 degrees upward at speed 10, and primed by the throw it explodes on the wall it hits, destroying
        // the crate within its damage radius but not the one beyond it. A dispenser without a prefab says so.
        [Fact]
        public void PlayerCarriesAndThrowsADispensedBombThatExplodesOnHit()
        {
            SceneRun run = new SceneRun().Scene("Throw", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'Dispenser', 'position': [0, 0.5, 1], 'components': [ { 'type': 'ItemDispenser', 'fields': { '_itemPrefab': '@prefab:Bomb', 'DispenseDelay': 0.2 } } ] },
                { 'name': 'EmptyDispenser', 'position': [-10, 0.5, 0], 'components': [ { 'type': 'ItemDispenser' } ] },
                { 'name': 'Wall', 'position': [0, 4, 5], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [6, 6, 1] } } ] },
                { 'name': 'NearCrate', 'position': [1.5, 5, 3.5], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [0.5, 0.5, 0.5] } }, { 'type': 'DestroyOnDamage' } ] },
                { 'name': 'FarCrate', 'position': [8, 0.5, 4], 'components': [ { 'type': 'UnityEngine.BoxCollider' }, { 'type': 'DestroyOnDamage' } ] } ],
              'prefabs': [ { 'name': 'Bomb', 'tag': 'Carryable', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } },
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [0.5, 0.5, 0.5] } }, { 'type': 'ThrowModifier', 'fields': { 'Angle': -45.0, 'Speed': 10.0 } },
                    { 'type': 'ExplodeOnHitAfterThrow', 'fields': { 'DamageRadius': 3.0 } } ] } ],
              'input': [ { 'frame': 30, 'press': 'Action3' }, { 'frame': 60, 'press': 'Action3' } ] }").Start("Throw").Frames(20);

            // By frame 20 the 0.2 s DispenseDelay has passed once.
            Assert.Single(All("Bomb(Clone)"));
            run.Frames(30);
            // Single throws unless exactly one bomb is parented to the player. That one is the
            // carried bomb, while the second dispensed bomb lies loose.
            GameObject bomb = All("Bomb(Clone)").Single(b => b.transform.parent == SceneRun.Find("Player").transform);
            Assert.Equal(2, All("Bomb(Clone)").Length);
            // This line is logged by EmptyDispenser, which has no _itemPrefab.
            Assert.True(SceneRun.Logged("No prefab!"));

            // The throw press comes at frame 60, and this runs to frame 64, a few frames into the
            // flight.
            run.Frames(14);
            Vector3 velocity = bomb.GetComponent<Rigidbody>().velocity;
            // Speed 10 turned 45 degrees up splits evenly between the axes: 10 × sin 45° ≈ 7.07
            // upward and 7.07 along +z, checked to one decimal.
            Assert.Equal(7.07f, velocity.y, 1);
            Assert.Equal(7.07f, velocity.z, 1);
            Assert.True(bomb.GetComponent<ExplodeOnHitAfterThrow>().Primed);

            run.Frames(40);
            // Unity overloads == so that a destroyed object compares equal to null even though the
            // reference is not null. Assert.Null would fail here, so keep the == test.
            Assert.True(bomb == null);
            Assert.Null(SceneRun.Find("NearCrate"));
            Assert.NotNull(SceneRun.Find("FarCrate"));
            // The bomb that remains is the second one dropped after the pickup.
            Assert.Single(All("Bomb(Clone)"));
        }

        // J24: a rock carrying an AimableThrowable (aimed along its own forward, on a high arc) and a TriggerOnPlayerUse: picked
        // up, it is held (IsBeingHeld), gets its Carryable and shows its aim arrow pointing its way (30 degrees up); thrown, it flies along its
        // own forward (+x, tilted 30 degrees up) at its LaunchSpeed 8 rather than the player's throw, turns the player to face
        // that way, and hides the arrow again.
        [Fact]
        public void AnAimableThrowableFliesWhereItAimsAndShowsItsArrowWhileHeld()
        {
            SceneRun run = new SceneRun().Scene("Aim", @"{ 'objects': [ " + PlayerObjects + @",
                { 'name': 'Rock', 'tag': 'Carryable', 'position': [0, 0.5, 1], 'rotation': [0, 90, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'useGravity': false } },
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [0.5, 0.5, 0.5] } }, { 'type': 'Melbetix.Unity.Events.LocalEvents' }, { 'type': 'TriggerOnPlayerUse' },
                    { 'type': 'AimableThrowable', 'fields': { 'LookType': 'TransformForward', 'HighArc': true, 'LaunchSpeed': 8.0, 'AimArrow': '@Rock/Arrow' } } ],
                  'children': [ { 'name': 'Arrow', 'active': false } ] } ],
              'input': [ { 'frame': 10, 'press': 'Action3' }, { 'frame': 30, 'press': 'Action3' } ] }").Start("Aim").Frames(20);

            GameObject rock = SceneRun.Find("Rock");
            // The use press at frame 10 has picked the rock up by frame 20.
            Assert.True(rock.GetComponent<TriggerOnPlayerUse>().IsBeingHeld);
            Assert.NotNull(rock.GetComponent<Melbetix.SuperLucky.Gameplay.Interactables.Carryable>());
            Assert.True(SceneRun.Find("Arrow").activeSelf);
            // The rock's 90-degree yaw points its forward along +x. Tilted 30 degrees up, the
            // arrow's forward x is cos 30° ≈ 0.87.
            Assert.Equal(0.87f, SceneRun.Find("Arrow").transform.forward.x, 2);

            // The throw press at frame 30 falls inside these 15 frames.
            run.Frames(15);
            Assert.False(rock.GetComponent<TriggerOnPlayerUse>().IsBeingHeld);
            Vector3 velocity = rock.GetComponent<Rigidbody>().velocity;
            // LaunchSpeed 8 tilted 30 degrees up gives 8 × cos 30° ≈ 6.93 along +x and 8 × sin 30°
            // = 4 upward, with nothing along z.
            Assert.Equal(6.93f, velocity.x, 1);
            Assert.Equal(4f, velocity.y, 1);
            Assert.Equal(0f, velocity.z, 1);
            // The player turns to face the rock's +x flight.
            Assert.Equal(1f, SceneRun.Find("Player").transform.forward.x, 1);
            Assert.False(SceneRun.Find("Arrow").activeSelf);
        }
    }
}
