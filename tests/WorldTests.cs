/*
 * Runs the world scene end to end. Each test writes a Worlds/NAME.json settings file under a
 * temporary Application.dataPath, then builds a fresh scene with WorldScene.Build and plays it.
 * xUnit creates a new instance for each test, so the constructor resets the data folder and the
 * spawned list. PlayerPrefs and the list of scene objects persist across tests, so every lookup
 * relies on Find returning the newest object. The tests cover generation and saving, loading a
 * saved world, host-only settings with a minimum size of 400, and spawn placement.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

// Una sola clase, para que los tests, que comparten el estado estático de los sustitutos, no corran en paralelo
public class WorldTests
{
    /// <summary>
    /// The five land maps plus WaterMap.
    /// </summary>
    private static readonly string[] BiomeMaps = WorldScene.TilemapNames[..6];

    public WorldTests()
    {
        // A new folder for each test, so saved .bin files from other tests are never seen.
        Application.dataPath = Directory.CreateTempSubdirectory().FullName;
        // The list is static; clearing it makes counts reflect only this test's spawns.
        NetworkServer.spawned.Clear();
    }

    // Escribe el archivo de configuración del mundo y devuelve la ruta de su mapa guardado
    private static string Settings(string name, int size, int seed)
    {
        // CreateDirectory accepts an existing folder, so Settings can be called again to rewrite
        // the same file.
        var worlds = Directory.CreateDirectory(Path.Combine(Application.dataPath, "Worlds")).FullName;
        // Settings("Mundo", 400, 7) writes {"size": 400, "seed": 7}; the doubled braces are
        // escapes in the interpolated string.
        File.WriteAllText(Path.Combine(worlds, name + ".json"), $"{{\"size\": {size}, \"seed\": {seed}}}");
        // Only the path is returned; the .bin file is written when the scene plays.
        return Path.Combine(worlds, name + ".bin");
    }

    private static LazyFloodFill Scene(string name, bool loading)
    {
        PlayerPrefs.SetString("MapName", name);
        PlayerPrefs.SetString("Loading", loading ? "true" : "false");
        return WorldScene.Build();
    }

    private static Tilemap Map(string name) => GameObject.Find(name).GetComponent<Tilemap>();

    private static int[] BiomeCounts() => BiomeMaps.Select(name => WorldScene.CountTiles(Map(name))).ToArray();

    [Fact]
    public void NewWorldIsMadeFromItsSettingsAndSaved()
    {
        var saved = Settings("Mundo", 400, 7);
        var output = new StringWriter();
        // Debug.Log writes to Console here, so the nav mesh build message is captured.
        Console.SetOut(output);
        WorldScene.Play(Scene("Mundo", false));
        var map = File.ReadAllBytes(saved);
        Assert.All(BiomeCounts(), count => Assert.True(count > 0));
        // Every cell of the 400×400 square must hold a tile on at least one biome map.
        for (var i = 0; i < 400; i++)
        for (var j = 0; j < 400; j++)
            Assert.Contains(BiomeMaps, name => Map(name).GetTile(new Vector3Int(i, j, 0)) != null);
        Assert.Contains("nav mesh built", output.ToString());

        // The same seed must give identical bytes, and seed 8 must give different ones.
        WorldScene.Play(Scene("Mundo", false));
        Assert.Equal(map, File.ReadAllBytes(saved));
        Settings("Mundo", 400, 8);
        WorldScene.Play(Scene("Mundo", false));
        Assert.NotEqual(map, File.ReadAllBytes(saved));

        // Con el índice por defecto, 1, el flood fill también rellena alrededor de los puntos al azar
        Settings("Mundo", 400, 7);
        var lazy = Scene("Mundo", false);
        WorldScene.Set(lazy, "indiceDeProb", 1);
        WorldScene.Play(lazy);
        // Only the land maps are summed; water is excluded.
        Assert.True(BiomeCounts()[..5].Sum() > 1000);
    }

    [Fact]
    public void SavedWorldIsLoadedNotMadeAgain()
    {
        var saved = Settings("Mundo", 400, 7);
        WorldScene.Play(Scene("Mundo", false));
        var map = File.ReadAllBytes(saved);
        var counts = BiomeCounts();
        Settings("Mundo", 400, 8);
        // Loading with seed 8 in the settings must keep the seed-7 counts and file bytes, showing
        // that the world was read and not regenerated.
        WorldScene.Play(Scene("Mundo", true));
        Assert.Equal(counts, BiomeCounts());
        Assert.Equal(map, File.ReadAllBytes(saved));
        // After loading, the scene is expected to reset Loading to "false".
        Assert.Equal("false", PlayerPrefs.GetString("Loading"));

        // Loading a name with no saved file must still leave Otro.bin behind.
        WorldScene.Play(Scene("Otro", true));
        Assert.True(File.Exists(Path.Combine(Application.dataPath, "Worlds", "Otro.bin")));
    }

    [Fact]
    public void SettingsAreReadByTheHostOnlyAndTheSizeIsAtLeast400()
    {
        Settings("Mundo", 100, 7);
        var lazy = Scene("Mundo", false);
        // Awake alone is enough to read the settings; a size of 100 is raised to 400.
        WorldScene.Call(lazy, "Awake");
        Assert.Equal((400, 7), (lazy.size, lazy.seed));

        Settings("Mundo", 420, 7);
        lazy = Scene("Mundo", false);
        // ID 2 makes this Build's player non-host, so size 420 and seed 7 are ignored and the
        // expected values are 400 and seed 0.
        GameObject.Find("LocalGamePlayer").GetComponent<PlayerObjectController>().PlayerIDNumber = 2;
        WorldScene.Call(lazy, "Awake");
        Assert.Equal((400, 0), (lazy.size, lazy.seed));
    }

    [Fact]
    public void ObjectsSpawnOnTheCellsOfTheirTilemaps()
    {
        var lazy = Scene("Mundo", false);
        // A tilemap with no tiles gives its spawner no cells, so no "Nothing" clone may appear.
        new GameObject("Empty").AddComponent<Tilemap>();
        WorldScene.AddSpawnManager(GameObject.Find("SpawnManager"), "Nothing", "Empty");
        WorldScene.Play(lazy);
        Assert.NotEmpty(NetworkServer.spawned);
        // La probabilidad de la escena, 0.005, vale igual en cada llamada
        var water = WorldScene.CountTiles(Map("WaterMap"));
        var fish = NetworkServer.spawned.Count(spawned => spawned.name == "Fish(Clone)");
        // A second direct round; the difference in counts is that round's fish, checked against
        // the same range.
        GameObject.Find("SpawnManager").GetComponent<SpawnManager>().SpawnObjects();
        Assert.All(new[] { fish, NetworkServer.spawned.Count(spawned => spawned.name == "Fish(Clone)") - fish },
            count => Assert.InRange(count, water * 0.0025, water * 0.01));
        Assert.DoesNotContain(NetworkServer.spawned, spawned => spawned.name == "Nothing(Clone)");
        foreach (var spawned in NetworkServer.spawned)
        {
            var position = spawned.transform.position;
            // Flooring gives the cell, and the position must be exactly its centre, at x + 0.5 and
            // y + 0.5.
            var cell = new Vector3Int((int)Math.Floor(position.x), (int)Math.Floor(position.y), 0);
            Assert.Equal(new Vector3(cell.x + 0.5f, cell.y + 0.5f, 0), position);
            // Fish must sit on WaterMap, and every other spawn on one of the five land maps.
            var tilemaps = spawned.name == "Fish(Clone)" ? new[] { "WaterMap" } : BiomeMaps[..5];
            Assert.Contains(tilemaps, name => Map(name).GetTile(cell) != null);
        }
    }
}
