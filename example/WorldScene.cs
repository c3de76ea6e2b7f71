// Hace la parte del motor para la escena del mundo: arma la escena y llama a Awake y Start de LazyFloodFill.
// dotnet run --project example -- NAME [load]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mirror;
using NavMeshPlus.Components;
using UnityEngine;
using UnityEngine.Tilemaps;

public static class WorldScene
{
    /// <summary>
    /// Order matters: Build gives index 5 (WaterMap) to the fish spawner and indices 0 to 4 to the
    /// animal spawner, and the tests take the first six as biome maps.
    /// </summary>
    public static readonly string[] TilemapNames =
    {
        "SwampMap", "PlainMap", "DesertMap", "DarkPlainsMap", "SnowMap", "WaterMap", "Nature", "NatureNotCollider",
        "NatureNotColliderUp"
    };

    /// <summary>
    /// First argument is the map name; a second argument of exactly "load" reads the saved world
    /// instead of making one. Prints each tilemap's tile count and the number of spawned objects.
    /// </summary>
    public static void Main(string[] args)
    {
        // Lo que el menú guarda antes de esta escena
        if (args.Length > 0) PlayerPrefs.SetString("MapName", args[0]);
        PlayerPrefs.SetString("Loading", args.Length > 1 && args[1] == "load" ? "true" : "false");
        // Build must come before Play, and the counts below are only read after Awake and Start
        // have run.
        Play(Build());
        // Find returns the newest object with each name, so these are the tilemaps Build just
        // created.
        foreach (var name in TilemapNames)
            Console.WriteLine($"{name}: {CountTiles(GameObject.Find(name).GetComponent<Tilemap>())}");
        Console.WriteLine($"Spawned: {NetworkServer.spawned.Count}");
    }

    public static LazyFloodFill Build()
    {
        // ID 1 marks the local player as host; one test sets it to 2 to take the non-host path.
        new GameObject("LocalGamePlayer").AddComponent<PlayerObjectController>().PlayerIDNumber = 1; // el host
        var lazy = new GameObject("World").AddComponent<LazyFloodFill>();
        // Each tilemap is a separate GameObject injected into the private field of the same name,
        // so LazyFloodFill's field names must match TilemapNames; for a missing field GetField
        // gives null and Set throws.
        foreach (var name in TilemapNames) Set(lazy, name, new GameObject(name).AddComponent<Tilemap>());
        lazy.bordes = Tiles(7);
        lazy.nature = Tiles(8);
        lazy.snowTreeAndRocks = Tiles(8);
        lazy.plainTreeAndRocks = Tiles(5);
        lazy.driedTreeAndRocks = Tiles(7);
        // One test overrides this with 1 after Build and before Play.
        Set(lazy, "indiceDeProb", 100);
        var navMesh = new GameObject("NavMesh");
        var meshBaker = navMesh.AddComponent<NavMeshBaker>();
        // The baker's private surface is a NavMeshSurface on the same object, so
        // BakeNavMeshSurface has something to build.
        Set(meshBaker, "surface", navMesh.AddComponent<NavMeshSurface>());
        lazy.meshBakers = new[] { meshBaker };
        var spawnManager = new GameObject("SpawnManager");
        // Must run after the tilemaps exist, because AddSpawnManager looks them up by name.
        AddSpawnManager(spawnManager, "Fish", TilemapNames[5]);
        AddSpawnManager(spawnManager, "Animal", TilemapNames[..5]);
        return lazy;
    }

    /// <summary>
    /// Each call adds another SpawnManager component, so one GameObject can hold several. An
    /// unknown tilemap name makes Find return null, and GetComponent then throws.
    /// </summary>
    public static void AddSpawnManager(GameObject spawnManager, string prefab, params string[] tilemaps)
    {
        var spawn = spawnManager.AddComponent<SpawnManager>();
        Set(spawn, "tilemaps", tilemaps.Select(name => GameObject.Find(name).GetComponent<Tilemap>()).ToList());
        // The prefab is a bare GameObject; its name only shapes the clone names, such as
        // "Fish(Clone)".
        Set(spawn, "prefabsToSpawn", new List<GameObject> { new(prefab) });
        Set(spawn, "spawnProbability", 0.005f);
    }

    /// <summary>
    /// Awake must run before Start, as in the engine; adding the component here does not call
    /// either.
    /// </summary>
    public static void Play(LazyFloodFill lazy)
    {
        Call(lazy, "Awake");
        Call(lazy, "Start");
    }

    /// <summary>
    /// Only non-public instance methods are found; a public Awake or Start would give null and the
    /// call would throw.
    /// </summary>
    public static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);

    /// <summary>
    /// Counts non-null tiles in the cellBounds rectangle at z = 0. An empty map has size 0, so the
    /// loops never run and the count is 0. For example, tiles at (0,0) and (2,1) give a 3×2
    /// rectangle: six cells are checked and the count is 2.
    /// </summary>
    public static int CountTiles(Tilemap tilemap)
    {
        var bounds = tilemap.cellBounds;
        var count = 0;
        for (var x = bounds.x; x < bounds.x + bounds.size.x; x++)
        for (var y = bounds.y; y < bounds.y + bounds.size.y; y++)
            if (tilemap.GetTile(new Vector3Int(x, y, 0)) != null) count++;
        return count;
    }

    // Asigna un campo serializado por su nombre, como el motor al cargar una escena
    public static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Each element is a distinct new instance.
    /// </summary>
    private static TileBase[] Tiles(int count) => Enumerable.Range(0, count).Select(_ => new TileBase()).ToArray();
}
