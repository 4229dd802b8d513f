using System.Linq;
using UnityEngine;
using Xunit;

namespace SuperLucky.Tests
{
    public class LevelGenerationTests
    {
        // The region generator with its snap placer, a socket loaded from resources and a platform set of two
        // pieces; returns the placed pieces (name and position) in order.
        static string Build(int seed)
        {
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

            Transform placer = SceneRun.Find("Placer").transform;
            return string.Join(";", Enumerable.Range(0, placer.childCount).Select(i => placer.GetChild(i))
                .Select(t => t.name + t.position.ToString("F2")));
        }

        // J52: the generator chains platforms end to start from its socket's set; the same seed builds the same level, another seed another.
        [Fact]
        public void SameSeedBuildsTheSameLevel()
        {
            string first = Build(7);
            Assert.True(first.Split(';').Length >= 4, first);
            Assert.Contains("Long", first);
            Assert.Equal(first, Build(7));
            Assert.NotEqual(first, Build(8));
        }
    

        // J53: the generator scene builds from the seed and the socket choice the crafting menu stored.
        [Fact]
        public void DeckGeneratorUsesTheCraftedSeedAndSockets()
        {
            var run = new SceneRun().Scene("Deck", @"{
              'objects': [
                { 'name': 'Short', 'position': [0, -100, 0], 'components': [
                  { 'type': 'Melbetix.SuperLucky.LevelGeneration.SpawnedObjectMeta', 'fields': { 'StartConnector': '@Short/In', 'EndConnector': '@Short/Out' } } ],
                  'children': [ { 'name': 'In', 'position': [0, 0, -1] }, { 'name': 'Out', 'position': [0, 0, 1] } ] },
                { 'name': 'Rock', 'position': [0, -100, 0] },
                { 'name': 'Placer', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.PlatformSnapPlacer' } ] },
                { 'name': 'Generator', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.DeckBasedLevelGenerator', 'fields': {
                  '_seed': 3, '_cardFolder': 'Cards', '_platformCategories': [ 'Platforms' ], '_placer': '@Placer/Melbetix.SuperLucky.LevelGeneration.PlatformSnapPlacer' } } ] } ],
              'prefabs': [
                { 'name': 'Meadow', 'path': 'Cards/Meadow', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.GenerationSocket',
                  'fields': { '_typeID': 'Meadow', '_categoryID': 'Platforms', '_platforms': '@Short' } } ] },
                { 'name': 'Cave', 'path': 'Cards/Cave', 'components': [ { 'type': 'Melbetix.SuperLucky.LevelGeneration.GenerationSocket',
                  'fields': { '_typeID': 'Cave', '_categoryID': 'Platforms', '_platforms': '@Rock' } } ] } ] }");
            var crafted = StaticData.Get<Melbetix.SuperLucky.LevelGeneration.DeckBasedLevelGenerator.PersistedGenerationData>();
            crafted.Seed = 11;
            crafted.SeedWasSelected = true;
            crafted.SocketFilterList = new System.Collections.Generic.List<string> { "Meadow" };
            run.Start("Deck").Frames(3);

            var generator = SceneRun.Get<Melbetix.SuperLucky.LevelGeneration.DeckBasedLevelGenerator>("Generator");
            Assert.Equal(11, generator.Seed);
            Assert.True(generator.PlacedPlatformCount >= 3);
            Assert.All(generator.PlacedPlatforms, platform => Assert.Equal("Short", platform.name));
        }
    }
}
