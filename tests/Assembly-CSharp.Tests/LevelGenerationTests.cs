/*
 * Tests of the level generators, each built from a JSON scene description that SceneRun loads and
 * starts, run for a few frames, then checked. Placed platforms are read as the Placer's children
 * in placement order, and other spawned objects are found through Engine.LiveObjects. Each test
 * names its generator's seed, so every assertion holds for that seed's layout. The scene text
 * abbreviates the generation namespace as "LG.", which a Replace expands before loading. Build is
 * shared by the seed test, which calls it three times, each time on a fresh SceneRun.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    /// <summary>
    /// The scene texts put connectors on each piece's z axis, so straight pieces chain along world
    /// z at x = 0. The position checks below rely on that line.
    /// </summary>
    public class LevelGenerationTests
    {
        // The region generator with its snap placer, a socket loaded from resources and a platform set of two
        // pieces; returns the placed pieces (name and position) in order.
        static string Build(int seed)
        {
            // Short and Long are scene objects parked at y = -100 and referenced from the
            // ObjectSet. Short's connectors are 2 apart and straight. Long's are 6 apart, with the
            // exit offset 1 in x and turned 30°, so the chain bends after each Long. The generator
            // runs for three frames before the placer's children are read.
            new SceneRun().Scene("Gen", @"{
              'objects': [
                { 'name': 'Short', 'position': [0, -100, 0], 'components': [
                  { 'type': 'Melbetix.SuperLucky.LevelGeneration.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Short/In', 'EndConnector': '@Short/Out' } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -1] }, { 'name': 'Out', 'position': [0, 0, 1] } ] },
                { 'name': 'Long', 'position': [0, -100, 0], 'components': [
                  { 'type': 'Melbetix.SuperLucky.LevelGeneration.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Long/In', 'EndConnector': '@Long/Out' } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -3] }, { 'name': 'Out', 'position': [1, 0, 3], 'rotation': [0, 30, 0] } ] },
                { 'name': 'Pieces', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.ObjectSet',
                  'fields': { 'Items': [ { 'Prefab': '@Short', 'Tickets': 1 }, { 'Prefab': '@Long', 'Tickets': 1 } ] } } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.PlatformSnapPlacer' } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.RegionBasedLevelGenerator', 'fields': {
                  '_seed': " + seed + @", '_socketResourceFolders': [ 'Sockets' ], '_placer': '@Placer/Melbetix.SuperLucky.LevelGeneration.PlatformSnapPlacer',
                  '_minRegionCount': 2, '_maxRegionCount': 3, '_minRegionPlatformCount': 2, '_maxRegionPlatformCount': 5,
                  '_platformSetSockets': [ { '_tickets': 1, '_categoryConstraint': 'Platforms', '_slot': 'Main' } ] } } ] } ],
              'prefabs': [ { 'name': 'Meadow', 'path': 'Sockets/Meadow', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.GenerationSocket',
                  'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Pieces' } } ] } ] }").Start("Gen").Frames(3);

            // Placed pieces become the Placer's children, so their child order is the placement
            // order.
            Transform placer = SceneRun.Find("Placer").transform;
            // Each entry is the piece name followed by its position to two decimals, for example
            // "Short(0.00, -100.00, 2.00)". Rounding keeps float noise from making two equal
            // layouts compare unequal.
            return string.Join(";", Enumerable.Range(0, placer.childCount).Select(i => placer.GetChild(i))
                .Select(t => t.name + t.position.ToString("F2")));
        }

        // J52: the generator chains platforms end to start from its socket's set; the same seed builds the same level, another seed another.
        [Fact]
        public void SameSeedBuildsTheSameLevel()
        {
            // Seed 7 is fixed, so the checks below describe that seed's layout.
            string first = Build(7);
            // At least 4 pieces is the floor the generator's settings give: 2 regions times 2
            // platforms each. The message is the layout string, so a failure shows what was built.
            Assert.True(first.Split(';').Length >= 4, first);
            // Both pieces are in the set, and with seed 7 at least one Long must appear. Its
            // turned exit is then part of the compared layout.
            Assert.Contains("Long", first);
            // A second build with the same seed, in a new scene, must produce a string identical
            // in names, order and positions.
            Assert.Equal(first, Build(7));
            // Seed 8 must give a different string, so the seed actually drives the choices.
            Assert.NotEqual(first, Build(8));
        }
    

        // J52: the generator's collectables go through their GenericObjectPlacer: SpawnConstraints keep each gem on a ground
        // cell of a pad (never its slope cell, at the pad's top), its CellClaimer claims the pad's other ground cell, so a
        // pad holds one gem; gems that find no free cell are dropped.
        [Fact]
        public void ConstraintsAndClaimsKeepOneGemPerPadOnGround()
        {
            // The namespace prefix is substituted for every "LG." in the scene text, so type names
            // stay short in the JSON.
            const string Lg = "Melbetix.SuperLucky.LevelGeneration.";
            // The Pad's collider is 9 wide and 1 tall, centred 0.5 down, so its top is at y = 0.
            // Its cell grid starts at x = -4.5 with cells 3 wide, giving cell centres at x = -3
            // (Ground), 0 (Slope) and +3 (Ground). The Gem's circle claim of 6.5 is larger than
            // the 6 between the two ground centres, so claiming one ground cell claims the other.
            // Twenty gem spawns are asked for.
            new SceneRun().Scene("Gems", @"{
              'objects': [
                { 'name': 'Pieces', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Pad', 'Tickets': 1 } ] } } ] },
                { 'name': 'Gems', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Gem', 'Tickets': 1 } ] } } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'LG.PlatformSnapPlacer' } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'LG.RegionBasedLevelGenerator', 'fields': { '_seed': 5, '_socketResourceFolders': [ 'Sockets' ],
                  '_placer': '@Placer/LG.PlatformSnapPlacer', '_collectableSet': '@Gems/LG.ObjectSet', '_collectableSpawnsPerLevel': 20,
                  '_minRegionCount': 2, '_maxRegionCount': 3, '_minRegionPlatformCount': 2, '_maxRegionPlatformCount': 4,
                  '_platformSetSockets': [ { '_tickets': 1, '_categoryConstraint': 'Platforms', '_slot': 'Main' } ] } } ] } ],
              'prefabs': [
                { 'name': 'Meadow', 'path': 'Sockets/Meadow', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Pieces' } } ] },
                { 'name': 'Pad', 'components': [ { 'type': 'LG.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Pad/In', 'EndConnector': '@Pad/Out' } },
                    { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [9, 1, 3], 'center': [0, -0.5, 0] } },
                    { 'type': 'LG.PlatformCellContainer', 'fields': { '_cellSize': 3, '_localOrigin': [-4.5, 0, -1.5], '_localRotation': [0, 0, 0, 1],
                      '_rows': [ { '_columns': [ { '_cellType': 'Ground' }, { '_cellType': 'Slope' }, { '_cellType': 'Ground' } ] } ] } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -1.5] }, { 'name': 'Out', 'position': [0, 0, 1.5] } ] },
                { 'name': 'Gem', 'components': [ { 'type': 'LG.SpawnConstraints' }, { 'type': 'LG.GenericObjectPlacer' },
                    { 'type': 'LG.CellClaimer', 'fields': { '_claimType': 'Circle', '_claimRadius': 6.5 } } ] } ] }".Replace("LG.", Lg)).Start("Gems").Frames(3);

            // Placed pads are the Placer's children, one per placement.
            Transform placer = SceneRun.Find("Placer").transform;
            // Pads have connectors at z = ±1.5, so consecutive pads sit 3 apart along z, each
            // covering z ± 1.5 around its position.
            var pads = Enumerable.Range(0, placer.childCount).Select(i => placer.GetChild(i).position).ToList();
            // Gems are found by their prefab name among all live objects.
            var gems = Engine.LiveObjects().Where(go => go.name == "Gem").Select(go => go.transform.position).ToList();
            // At least 4 pads is the floor from 2 regions times 2 platforms.
            Assert.True(pads.Count >= 4, pads.Count.ToString());
            // Twenty spawns are requested but only one gem can hold each pad. The count must
            // therefore lie between 2 and the pad count, and the surplus is dropped.
            Assert.InRange(gems.Count, 2, pads.Count);
            // Each gem must be on a ground cell (|x| = 3, never the slope at x = 0) and at the
            // pad's top (y = 0).
            Assert.All(gems, gem => Assert.True(Mathf.Abs(Mathf.Abs(gem.x) - 3f) < 0.01f && Mathf.Abs(gem.y) < 0.01f, gem.ToString()));
            // Each gem is mapped to the first pad within 1.5 in z, and unmatched gems are filtered
            // out. The distinct pad count can equal the gem count only if every gem matched a pad
            // and no two gems share one.
            Assert.Equal(gems.Count, gems.Select(gem => pads.FindIndex(pad => Mathf.Abs(pad.z - gem.z) < 1.5f)).Where(pad => pad >= 0).Distinct().Count());
        }

        // J53: the crafting menu lists a tile per card socket (one without platforms is reported and left out); worked with the pad
        // (the menu lies flat: rows one behind the other), down from the World tile to the Meadow tile, submit, down past the extras
        // to Craft and submit stores a seed and reloads into DeckLevelGenerationTest, whose generator builds from them.
        [Fact]
        public void CraftingMenuStoresSeedAndTheGeneratorSceneBuildsFromIt()
        {
            // The same namespace shorthand is used in both scene texts below.
            const string Lg = "Melbetix.SuperLucky.LevelGeneration.";
            // The Craft scene is started, and DeckLevelGenerationTest is registered as the one it
            // reloads into. The menu rows sit at z = 3, 2, 1 and 0 with Craft at -1, and Craft and
            // the tiles are turned 90° about x to lie flat. Scripted pad input presses down at
            // frame 20 and submits at 30, presses down at 40 and 50, and submits at 60. Broken has
            // no _platforms, and Cave's platform Rock carries no connectors.
            var run = new SceneRun().Scene("Craft", @"{ 'scenes': ['Craft', 'DeckLevelGenerationTest'],
              'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Hook', 'components': [ { 'type': 'GameHook' } ] },
                { 'name': 'Rig', 'components': [ { 'type': 'Melbetix.SuperLucky.Camera.CameraManager', 'fields': { '_vrCamera': '@VrCam', '_flatScreenCamera': '@FlatCam',
                    '_flatScreenListener': '@Listener', '_flatScreenCameraMotor': '@Rig/Melbetix.SuperLucky.Camera.FramingCamera' } },
                    { 'type': 'Melbetix.SuperLucky.Camera.FramingCamera', 'fields': { 'CameraTransform': '@FlatCam' } } ],
                  'children': [ { 'name': 'FlatCam', 'tag': 'MainCamera', 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                    { 'name': 'VrCam', 'components': [ { 'type': 'UnityEngine.Camera' } ] }, { 'name': 'Listener' } ] },
                { 'name': 'UiCam', 'active': false, 'components': [ { 'type': 'UnityEngine.Camera' } ] },
                { 'name': 'Crafting', 'components': [ { 'type': 'UnityEngine.EventSystems.EventSystem' }, { 'type': 'InControl.InControlInputModule' },
                    { 'type': 'Melbetix.SuperLucky.Ui.UiLevelCrafting', 'fields': { '_uiCamera': '@UiCam/UnityEngine.Camera', '_rowSelectWorld': '@Crafting/World',
                      '_rowSelectPlatforms': '@Crafting/Platforms', '_rowSelectHazards': '@Crafting/Hazards', '_rowSelectExtras': '@Crafting/Extras', '_craftButton': '@Crafting/Craft',
                      '_tilePrefab': '@prefab:Tile', '_cardFolder': 'Cards', '_platformCategories': [ 'Platforms' ] } } ],
                  'children': [ { 'name': 'World', 'position': [0, 0, 3] }, { 'name': 'Platforms', 'position': [0, 0, 2] }, { 'name': 'Hazards', 'position': [0, 0, 1] }, { 'name': 'Extras' },
                    { 'name': 'Craft', 'position': [0, 0, -1], 'rotation': [90, 0, 0], 'components': [ { 'type': 'UnityEngine.UI.Button', 'fields': { 'onClick': { 'persistentCalls': [
                      { 'target': '@Crafting/Melbetix.SuperLucky.Ui.UiLevelCrafting', 'methodName': 'OnCraftButtonClicked' } ] } } } ] } ] } ],
              'prefabs': [
                { 'name': 'Setup', 'path': 'Setup', 'components': [ { 'type': 'Melbetix.SuperLucky.Global.GameConfiguration', 'fields': { 'Services': [] } } ],
                  'children': [ { 'name': 'Normal', 'components': [ { 'type': 'NormalModeController', 'fields': { '_id': 'normal' } } ] },
                    { 'name': 'UIInput', 'components': [ { 'type': 'Melbetix.SuperLucky.Input.UIInputManager' } ] } ] },
                { 'name': 'Tile', 'rotation': [90, 0, 0], 'components': [ { 'type': 'UnityEngine.UI.Button', 'fields': { 'targetGraphic': '@Tile/Image/UnityEngine.UI.RawImage',
                    'onClick': { 'persistentCalls': [ { 'target': '@Tile/Melbetix.SuperLucky.Ui.UiImageTile', 'methodName': 'OnClick' } ] } } },
                    { 'type': 'Melbetix.SuperLucky.Ui.UiImageTile', 'fields': { 'ContentImage': '@Tile/Image/UnityEngine.UI.RawImage' } } ],
                  'children': [ { 'name': 'Image', 'components': [ { 'type': 'UnityEngine.UI.RawImage' } ] }, { 'name': 'Label', 'components': [ { 'type': 'TMPro.TextMeshProUGUI' } ] } ] },
                { 'name': 'Short', 'components': [ { 'type': 'LG.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Short/In', 'EndConnector': '@Short/Out' } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -1] }, { 'name': 'Out', 'position': [0, 0, 1] } ] },
                { 'name': 'Rock' },
                { 'name': 'Meadow', 'path': 'Cards/Meadow', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@prefab:Short' } } ] },
                { 'name': 'Cave', 'path': 'Cards/Cave', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Cave', '_categoryID': 'Platforms', '_platforms': '@prefab:Rock' } } ] },
                { 'name': 'Broken', 'path': 'Cards/Broken', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Broken', '_categoryID': 'Platforms' } } ] } ],
              'input': [ { 'frame': 20, 'press': 'DPadDown' }, { 'frame': 30, 'press': 'Action1' }, { 'frame': 40, 'press': 'DPadDown' }, { 'frame': 50, 'press': 'DPadDown' }, { 'frame': 60, 'press': 'Action1' } ] }".Replace("LG.", Lg))
                .Scene("DeckLevelGenerationTest", @"{ 'objects': [
                { 'name': 'Settings', 'components': [ { 'type': 'Melbetix.SuperLucky.Config.LevelSettings' } ] },
                { 'name': 'Player', 'tag': 'Player', 'position': [0, 0.05, 0], 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } },
                    { 'type': 'UnityEngine.CapsuleCollider' }, { 'type': 'Melbetix.SuperLucky.Input.PlayerInputManager' }, { 'type': 'Melbetix.SuperLucky.Gameplay.Player.PlayerController' } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'LG.PlatformSnapPlacer' } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'LG.DeckBasedLevelGenerator', 'fields': { '_cardFolder': 'Cards',
                  '_platformCategories': [ 'Platforms' ], '_placer': '@Placer/LG.PlatformSnapPlacer' } } ] } ] }".Replace("LG.", Lg))
                .Start("Craft").Frames(10);

            // Tiles are created as children of their row object.
            Transform platforms = SceneRun.Find("Platforms").transform;
            // Two tiles, Meadow and Cave, are expected in the Platforms row. Broken is not among
            // them.
            Assert.Equal(2, platforms.childCount);
            // The left-out socket is reported by its type id in the log.
            Assert.True(SceneRun.Logged("No target object for socket: Broken"));
            // Before any input, the selected object is a tile whose parent is the World row.
            Assert.Equal("World", SceneRun.Get<UnityEngine.EventSystems.EventSystem>("Crafting").currentSelectedGameObject.transform.parent.name);
            // 51 more frames take the run past the frame-60 submit on Craft.
            run.Frames(51);
            // The craft click leaves its generation data in StaticData, where the next scene can
            // read it.
            var crafted = StaticData.Get<Melbetix.SuperLucky.LevelGeneration.DeckBasedLevelGenerator.PersistedGenerationData>();
            // Only Meadow, the tile submitted at frame 30, is in the filter list, so Cave was not
            // chosen.
            Assert.Equal(new[] { "Meadow" }, crafted.SocketFilterList);
            // 200 frames leave time for the reload into DeckLevelGenerationTest and its
            // generation.
            run.Frames(200);

            // The crafting object is gone, so the Craft scene has been replaced.
            Assert.Null(SceneRun.Find("Crafting"));
            // The Generator object here is the one in the DeckLevelGenerationTest scene.
            var generator = SceneRun.Get<Melbetix.SuperLucky.LevelGeneration.DeckBasedLevelGenerator>("Generator");
            // The generator uses the seed the menu stored, not one of its own.
            Assert.Equal(crafted.Seed, generator.Seed);
            // At least 3 platforms must have been placed from the filtered cards.
            Assert.True(generator.PlacedPlatformCount >= 3);
            // Meadow's platform is Short, so every placed platform must be a Short. Cave's Rock
            // never appears.
            Assert.All(generator.PlacedPlatforms, platform => Assert.Equal("Short", platform.name));
        }

        // J52: the generator's ThreatClusterGenerator op spreads its threat socket's spinners over the pads; each FloatyObjectPlacer
        // floats one 1 up over its pad's start-end line facing along it (so it turns off the Wonkifier's post-placement yaw), the
        // Wonkifier scales it before placement and enables one of its two parts after, its RotatingPlatformWonkifier draws the
        // only ticketed speed with a random sign; a MoveToGroundOnSpawn drops a marker to the pad below, one over nothing goes.
        [Fact]
        public void ThreatClustersFloatWonkifiedSpinnersOverThePads()
        {
            // The same namespace shorthand is used in the scene text below.
            const string Lg = "Melbetix.SuperLucky.LevelGeneration.";
            // Pads have connectors at z = ±3 and chain 6 apart along z at y = 0. Min and max scale
            // multipliers are both 2, so the scale is exact, and the 7 speed has 0 Tickets, so 90
            // is the only speed that can be drawn. Ground is a 4 × 1 × 4 box centred at y = -100
            // (top at -99.5) under Marker. Lost sits 50 away in x, with nothing under it.
            new SceneRun().Scene("Threats", @"{
              'objects': [
                { 'name': 'Pieces', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Pad', 'Tickets': 1 } ] } } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'LG.PlatformSnapPlacer' } ] },
                { 'name': 'Clusters', 'components': [ { 'type': 'LG.ThreatClusterGenerator', 'fields': { '_threatsPerLevel': 6,
                  '_threatSockets': [ { '_tickets': 1, '_categoryConstraint': 'Threats', '_slot': 'Threat' } ] } } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'LG.RegionBasedLevelGenerator', 'fields': { '_seed': 3, '_socketResourceFolders': [ 'Sockets' ],
                  '_placer': '@Placer/LG.PlatformSnapPlacer', '_generationOps': [ '@Clusters/LG.ThreatClusterGenerator' ], '_minRegionCount': 3, '_maxRegionCount': 3,
                  '_minRegionPlatformCount': 4, '_maxRegionPlatformCount': 5, '_platformSetSockets': [ { '_tickets': 1, '_categoryConstraint': 'Platforms', '_slot': 'Main' } ] } } ] },
                { 'name': 'Ground', 'position': [0, -100, 0], 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [4, 1, 4] } } ] },
                { 'name': 'Marker', 'layer': 5, 'position': [0, -98.8, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Spawners.MoveToGroundOnSpawn', 'fields': { '_maxDistance': 2 } } ] },
                { 'name': 'Lost', 'layer': 5, 'position': [50, -98.8, 0], 'components': [ { 'type': 'Melbetix.SuperLucky.Gameplay.Spawners.MoveToGroundOnSpawn' } ] } ],
              'prefabs': [
                { 'name': 'Meadow', 'path': 'Sockets/Meadow', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Pieces' } } ] },
                { 'name': 'Spikes', 'path': 'Sockets/Spikes', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Spikes', '_categoryID': 'Threats', '_placementItems': '@prefab:Spinner' } } ] },
                { 'name': 'Pad', 'components': [ { 'type': 'LG.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Pad/In', 'EndConnector': '@Pad/Out' } },
                    { 'type': 'LG.PlatformCellContainer', 'fields': { '_cellSize': 3, '_rows': [ { '_columns': [ { '_cellType': 'Ground' } ] } ] } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -3] }, { 'name': 'Out', 'position': [0, 0, 3] } ] },
                { 'name': 'Spinner', 'components': [ { 'type': 'UnityEngine.Rigidbody', 'fields': { 'isKinematic': true } }, { 'type': 'PlatformRotating', 'fields': { '_localAxis': [0, 0, 1] } },
                    { 'type': 'LG.FloatyObjectPlacer' }, { 'type': 'LG.Wonkifier', 'fields': { '_scaleWonkPhase': 'PrePlacement', '_minScaleMultiplier': [2, 2, 2],
                      '_maxScaleMultiplier': [2, 2, 2], '_rotationWonkPhase': 'PostPlacement', '_enablerWonkPhase': 'PostPlacement', '_objectsToEnable': [ '@Spinner/A', '@Spinner/B' ] } },
                    { 'type': 'LG.RotatingPlatformWonkifier', 'fields': { '_platform': '@prefab:Spinner', '_rotationSettings': [ { 'Speed': 90, 'Tickets': 1 }, { 'Speed': 7, 'Tickets': 0 } ] } } ],
                  'children': [ { 'name': 'A' }, { 'name': 'B' } ] } ] }".Replace("LG.", Lg)).Start("Threats").Frames(3);

            // Placed pads are the Placer's children.
            Transform placer = SceneRun.Find("Placer").transform;
            // Pads are kept as transforms here, though only their count is checked below.
            var pads = Enumerable.Range(0, placer.childCount).Select(i => placer.GetChild(i)).ToList();
            // Spinners are found by their PlatformRotating component, wherever they were spawned.
            var spinners = Engine.LiveObjects().Select(go => go.GetComponent<PlatformRotating>()).Where(s => s != null).ToList();
            // Twelve pads is the floor from exactly 3 regions of at least 4 platforms each.
            Assert.True(pads.Count >= 12, pads.Count.ToString());
            // On failure, the message lists each spinner's name, position and scene.
            Assert.True(spinners.Count >= 3, string.Join(" ", spinners.Select(s => s.name + s.transform.position + s.gameObject.scene.name)));
            // Every spinner turns at 90, in either direction, because 90 is the only speed with
            // Tickets.
            Assert.All(spinners, s => Assert.Equal(90f, Mathf.Abs(s.GetSpeed())));
            // With seed 3, at least one spinner drew the negative sign.
            Assert.Contains(spinners, s => s.GetSpeed() < 0);
            // The fixed multiplier of 2 makes the local scale exactly (2, 2, 2).
            Assert.All(spinners, s => Assert.Equal(Vector3.one * 2, s.transform.localScale));
            // Exactly one of the two parts, A or B, is active on each spinner.
            Assert.All(spinners, s => Assert.Single(new[] { "A", "B" }, n => s.transform.Find(n).gameObject.activeSelf));
            // Each spinner sits on the pads' line (x = 0), 1 above their top (y = 1), and faces
            // +z, the pads' start-to-end direction. A leftover post-placement yaw would fail the
            // 0.1° angle check.
            Assert.All(spinners, s => Assert.True(Mathf.Abs(s.transform.position.x) < 0.01f && Mathf.Abs(s.transform.position.y - 1f) < 0.01f
                && Vector3.Angle(s.transform.forward, Vector3.forward) < 0.1f, s.transform.position + " " + s.transform.forward));
            // Marker starts at -98.8 and ends at -99.425, a drop of 0.625. That is within its
            // _maxDistance of 2 and 0.075 above the ground's top at -99.5.
            Assert.Equal(-99.425f, SceneRun.Find("Marker").transform.position.y, 3);
            // Lost has no ground below it, so it is removed from the scene.
            Assert.Null(SceneRun.Find("Lost"));
        }

        // J52: threat sockets' sub-object placers work on a pad's cell edges (PlatformCellContainer.Edges): a SubGatePlacer finds
        // both faces of the pad's collider along one edge, stands its posts on them, centres itself between and stretches its
        // beam across; an EdgeSubObjectPlacer stands its object 0.5 out from the forward face facing the pad and claims the cell,
        // so a second one on the same pad finds no free edge (no fallback) and is dropped.
        [Fact]
        public void SubPlacersSpanGatesAndHangEdgeObjectsOnPadEdges()
        {
            // The same namespace shorthand is used in the scene text below.
            const string Lg = "Melbetix.SuperLucky.LevelGeneration.";
            // Pads chain 6 apart along z, and each has a 3 × 3 × 1 body whose top is at y = 0. Its
            // side faces are at x = ±1.5 and its forward face at z = +1.5. The threat set holds
            // one Gate and one Ledge, and twelve threats are asked for over the 4 to 6 pads.
            new SceneRun().Scene("Edges", @"{
              'objects': [
                { 'name': 'Pieces', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Pad', 'Tickets': 1 } ] } } ] },
                { 'name': 'Threats', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Gate', 'Tickets': 1 }, { 'Prefab': '@prefab:Ledge', 'Tickets': 1 } ] } } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'LG.PlatformSnapPlacer' } ] },
                { 'name': 'Clusters', 'components': [ { 'type': 'LG.ThreatClusterGenerator', 'fields': { '_threatsPerLevel': 12,
                  '_threatSockets': [ { '_tickets': 1, '_categoryConstraint': 'Threats', '_slot': 'Threat' } ] } } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'LG.RegionBasedLevelGenerator', 'fields': { '_seed': 4, '_socketResourceFolders': [ 'Sockets' ],
                  '_placer': '@Placer/LG.PlatformSnapPlacer', '_generationOps': [ '@Clusters/LG.ThreatClusterGenerator' ], '_minRegionCount': 2, '_maxRegionCount': 2,
                  '_minRegionPlatformCount': 2, '_maxRegionPlatformCount': 3, '_platformSetSockets': [ { '_tickets': 1, '_categoryConstraint': 'Platforms', '_slot': 'Main' } ] } } ] } ],
              'prefabs': [
                { 'name': 'Meadow', 'path': 'Sockets/Meadow', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Pieces' } } ] },
                { 'name': 'Spikes', 'path': 'Sockets/Spikes', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Spikes', '_categoryID': 'Threats', '_placementItems': '@Threats' } } ] },
                { 'name': 'Pad', 'components': [ { 'type': 'LG.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Pad/In', 'EndConnector': '@Pad/Out' } },
                    { 'type': 'LG.PlatformCellContainer', 'fields': { '_cellSize': 3, '_rows': [ { '_columns': [ { '_cellType': 'Ground' } ] } ] } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -3] }, { 'name': 'Out', 'position': [0, 0, 3] },
                    { 'name': 'Body', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [3, 1, 3], 'center': [0, -0.5, 0] } } ] } ] },
                { 'name': 'Gate', 'components': [ { 'type': 'LG.SubGatePlacer', 'fields': { '_firstPost': '@Gate/P1', '_secondPost': '@Gate/P2', '_scaledThreat': '@Gate/Beam' } } ],
                  'children': [ { 'name': 'P1' }, { 'name': 'P2' }, { 'name': 'Beam' } ] },
                { 'name': 'Ledge', 'components': [ { 'type': 'LG.EdgeSubObjectPlacer', 'fields': { '_minEdgeOffset': 0.5, '_maxEdgeOffset': 0.5 } } ] } ] }".Replace("LG.", Lg)).Start("Edges").Frames(3);

            // Pad positions come from the Placer's children.
            Transform placer = SceneRun.Find("Placer").transform;
            // These positions are the references the gate and ledge positions are matched against.
            var pads = Enumerable.Range(0, placer.childCount).Select(i => placer.GetChild(i).position).ToList();
            // Gates are found by their SubGatePlacer component.
            var gates = Engine.LiveObjects().Where(go => go.GetComponent<Melbetix.SuperLucky.LevelGeneration.SubGatePlacer>() != null).Select(go => go.transform).ToList();
            // Ledges are found by their EdgeSubObjectPlacer component.
            var ledges = Engine.LiveObjects().Where(go => go.GetComponent<Melbetix.SuperLucky.LevelGeneration.EdgeSubObjectPlacer>() != null).Select(go => go.transform).ToList();
            // At least two of each must survive placement, and the message adds the pad count.
            Assert.True(gates.Count >= 2 && ledges.Count >= 2, gates.Count + " " + ledges.Count + " " + pads.Count);
            // Each gate must be at a pad's position 0.25 down, with its posts 3 apart (the body's
            // width between opposite faces). The gate must be centred between its posts, with its
            // beam stretched to a z scale of 3.
            Assert.All(gates, g => Assert.True(pads.Any(p => Vector3.Distance(p + Vector3.down * 0.25f, g.position) < 0.01f)
                && Mathf.Abs(Vector3.Distance(g.Find("P1").position, g.Find("P2").position) - 3f) < 0.01f
                && Vector3.Distance((g.Find("P1").position + g.Find("P2").position) * 0.5f, g.position) < 0.01f
                && Mathf.Abs(g.Find("Beam").localScale.z - 3f) < 0.01f, g.position + " " + g.Find("P1").position + " " + g.Find("P2").position));
            // Each ledge must be 2 ahead of a pad in z (the forward face at +1.5 plus the 0.5
            // offset) and 0.25 down, facing -z back toward the pad.
            Assert.All(ledges, l => Assert.True(pads.Any(p => Vector3.Distance(p + new Vector3(0, -0.25f, 2f), l.position) < 0.01f)
                && Vector3.Angle(l.forward, Vector3.back) < 0.1f, l.position + " " + l.forward));
            // Pads are 6 apart in z, so distinct rounded ledge z values mean no pad holds two
            // ledges.
            Assert.Equal(ledges.Count, ledges.Select(l => Mathf.Round(l.position.z)).Distinct().Count());
        }

        // J52: a PlatformBlobbyPlacer piece grows its own pads from its entrance: each pad's entry edge goes onto the last
        // one's edge facing the turned direction (clamped to 90: +x), a step down off the entrance and up after; each pad
        // counts as a placement of the region; the piece's exit moves to the last pad's far face, facing on.
        [Fact]
        public void BlobbyPlacerStepsPadsFromItsEntranceAndMovesItsExit()
        {
            // The same namespace shorthand is used in the scene text below.
            const string Lg = "Melbetix.SuperLucky.LevelGeneration.";
            // A single region asks for exactly 3 placements, and its only piece is Blob. Blob
            // places 3 pads with an offset of exactly 2 each, because min and max are equal. Its
            // In connector is at the origin and its Out is at z = 1, and both carry SnapEdge. Pad
            // bodies are 3 wide with their top at y = 0.
            new SceneRun().Scene("Blob", @"{
              'objects': [
                { 'name': 'Pieces', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Blob', 'Tickets': 1 } ] } } ] },
                { 'name': 'Pads', 'components': [ { 'type': 'LG.ObjectSet', 'fields': { 'Items': [ { 'Prefab': '@prefab:Pad', 'Tickets': 1 } ] } } ] },
                { 'name': 'Placer', 'components': [ { 'type': 'LG.PlatformSnapPlacer' } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'LG.RegionBasedLevelGenerator', 'fields': { '_seed': 2, '_socketResourceFolders': [ 'Sockets' ],
                  '_placer': '@Placer/LG.PlatformSnapPlacer', '_minRegionCount': 1, '_maxRegionCount': 1, '_minRegionPlatformCount': 3, '_maxRegionPlatformCount': 3,
                  '_platformSetSockets': [ { '_tickets': 1, '_categoryConstraint': 'Platforms', '_slot': 'Main' } ] } } ] } ],
              'prefabs': [
                { 'name': 'Meadow', 'path': 'Sockets/Meadow', 'components': [ { 'type': 'LG.GenerationSocket', 'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Pieces' } } ] },
                { 'name': 'Blob', 'components': [ { 'type': 'LG.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Blob/In', 'EndConnector': '@Blob/Out' } },
                    { 'type': 'LG.PlatformBlobbyPlacer', 'fields': { '_platforms': '@Pads/LG.ObjectSet', '_placeCount': 3, '_minPlacementOffset': 2, '_maxPlacementOffset': 2 } } ],
                  'children': [ { 'name': 'In', 'components': [ { 'type': 'LG.SnapEdge' } ] }, { 'name': 'Out', 'position': [0, 0, 1], 'components': [ { 'type': 'LG.SnapEdge' } ] } ] },
                { 'name': 'Pad', 'components': [ { 'type': 'LG.PlatformCellContainer', 'fields': { '_cellSize': 3, '_rows': [ { '_columns': [ { '_cellType': 'Ground' } ] } ] } } ],
                  'children': [ { 'name': 'Body', 'components': [ { 'type': 'UnityEngine.BoxCollider', 'fields': { 'size': [3, 1, 3], 'center': [0, -0.5, 0] } } ] } ] } ] }".Replace("LG.", Lg)).Start("Blob").Frames(3);

            // The only region (both region counts are 1) lists what was spawned in placement
            // order.
            var spawned = SceneRun.Get<Melbetix.SuperLucky.LevelGeneration.PlatformSnapPlacer>("Placer").PlacementRegions[0].SpawnedPlatforms;
            // The region's list holds the three pad clones first, then the Blob itself, and no
            // second Blob follows.
            Assert.Equal(new[] { "Pad(Clone)", "Pad(Clone)", "Pad(Clone)", "Blob" }, spawned.Select(go => go.name));
            // The first pad is 2 below the entrance at y = 0, and each later pad is 2 above the
            // one before, giving -2, 0 and 2.
            Assert.Equal(new[] { -2f, 0f, 2f }, spawned.Take(3).Select(go => go.transform.position.y));
            // Blob's exit connector is read after its pads were placed.
            Transform exit = spawned[3].transform.Find("Out");
            // The exit must sit on the last pad's +x face: its centre plus 1.5 (half the 3-wide
            // body) in x, and 0.25 down. It must face +x, within 0.1°.
            Assert.True(Vector3.Distance(exit.position, spawned[2].transform.position + new Vector3(1.5f, -0.25f, 0)) < 0.01f
                && Vector3.Angle(exit.forward, Vector3.right) < 0.1f, exit.position + " " + exit.forward);
        }
    }
}
