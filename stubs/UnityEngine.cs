// Sustituto (stand-in) del motor Unity (UnityEngine y UnityEngine.Tilemaps): solo los miembros que usan los scripts
// del juego, el inicio y los tests. Las escenas viven en memoria; no se dibuja nada.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only a null reference gives false here; in Unity a destroyed object also gives false.
        /// </summary>
        public static implicit operator bool(Object exists) => exists is not null;

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            new(original.name + "(Clone)") { transform = { position = position } };
    }

    public class Component : Object
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    public class GameObject : Object
    {
        private static readonly List<GameObject> scene = new();
        private readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
        }

        public Transform transform { get; } = new();

        // El objeto más nuevo con ese nombre, para que cada escena nueva encuentre los suyos
        public static GameObject Find(string name) => scene.FindLast(gameObject => gameObject.name == name);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Unity runs a MonoBehaviour's Awake as it is added to an active object; here the
        /// component is only created, so callers invoke Awake and Start themselves.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> values = new();

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => values.GetValueOrDefault(key, defaultValue);

        public static void SetString(string key, string value) => values[key] = value;

        public static void Save()
        {
        }
    }

    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Random
    {
        private static System.Random generator = new();

        public static float value => (float)generator.NextDouble();

        public static void InitState(int seed) => generator = new System.Random(seed);

        public static int Range(int minInclusive, int maxExclusive) => generator.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public record struct Vector3Int(int x, int y, int z);

    public record struct Vector3(float x, float y, float z);

    public record struct BoundsInt(int x, int y, Vector3Int size);

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }
}

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tilemap : Component
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new();

        // Los límites de las celdas que tienen un tile
        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0) return default;
                int minX = tiles.Keys.Min(cell => cell.x), minY = tiles.Keys.Min(cell => cell.y);
                return new BoundsInt(minX, minY, new Vector3Int(tiles.Keys.Max(cell => cell.x) - minX + 1,
                    tiles.Keys.Max(cell => cell.y) - minY + 1, 1));
            }
        }

        /// <summary>
        /// A null tile is stored and still widens cellBounds; in Unity, SetTile with null removes
        /// the tile.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile) => tiles[position] = tile;

        public TileBase GetTile(Vector3Int position) => tiles.GetValueOrDefault(position);

        // El centro de la celda en una grilla de celdas de 1×1
        public Vector3 GetCellCenterWorld(Vector3Int position) => new(position.x + 0.5f, position.y + 0.5f, position.z);
    }
}
