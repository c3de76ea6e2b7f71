/*
 * Builds a square tile world from a seed, either by generating a grid of biome indices or by
 * reusing a saved grid with the same world name. Generation scatters random non-zero cells, then
 * runs repeated passes that copy a neighbour's value into empty (zero) cells. The grid is stored
 * as comma-separated text, gzip-compressed under the Worlds folder, and always read back from disk
 * before use. MapLoad then paints each biome onto its own tilemap and places trees, plants and
 * houses on overlay tilemaps. Awake must run before Start: it fixes size, Iter, the world name and
 * the loading flag that Start relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Tilemaps;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class LazyFloodFill : NetworkBehaviour
{
    [SerializeField] private Tilemap SwampMap;
    [SerializeField] private Tilemap PlainMap;
    [SerializeField] private Tilemap DesertMap;
    [SerializeField] private Tilemap DarkPlainsMap;
    [SerializeField] private Tilemap SnowMap;
    [SerializeField] private Tilemap WaterMap;
    [SerializeField] private Tilemap Nature;
    [SerializeField] private Tilemap NatureNotCollider;
    [SerializeField] private Tilemap NatureNotColliderUp;
    [SerializeField] public TileBase[] bordes;
    [SerializeField] public TileBase[] nature;
    [SerializeField] public TileBase[] snowTreeAndRocks;
    [SerializeField] public TileBase[] plainTreeAndRocks;
    [SerializeField] public TileBase[] driedTreeAndRocks;
    /// <summary>
    /// Each decoration roll is Random.Range(0, natureProb) with an exclusive upper bound, so 50
    /// gives each check a 1 in 50 chance. A roll compared against 2 can only succeed when the range
    /// is above 2.
    /// </summary>
    [SerializeField] public int natureProb = 50; // Probabilidad de izquierda a derecha [0 máximo, probabilidad infinita 100 mínimo] 
    [SerializeField] private int indiceDeProb = 1; // Probabilidad de izquierda a derecha [0 máximo, probabilidad infinita 100 mínimo] 
    /// <summary>
    /// Awake overwrites this from size, so the inspector value is not used.
    /// </summary>
    [SerializeField] private int Iter = 10; // Máxima cantidad de iteraciones


    /// <summary>
    /// Used for the compressed map file; the settings file found by JsonReader uses ".json" in the
    /// same folder.
    /// </summary>
    private readonly string extension = ".bin";
    
    [SyncVar] public int size;
    [SyncVar] private string worldName;
    [SyncVar] public int seed;
    [SyncVar] public bool LoadMap;


    /// <summary>
    /// Rows are separated by line breaks and values within a row by commas; see ArrayToString.
    /// </summary>
    private string mapString;


    [SyncVar] private string filePath;
    public NavMeshBaker[] meshBakers;
    /// <summary>
    /// Number of characters written per BinaryWriter.Write call in WriteToFile.
    /// </summary>
    private const int ChunkSize = 1024;

    private void Awake()
    {
        Debug.Log("Lazy is now Awake!");
        worldName = PlayerPrefs.GetString("MapName", "newWorld");
        // Only the player whose PlayerIDNumber is 1 reads the settings file; other peers keep the
        // values they already hold.
        if (GameObject.Find("LocalGamePlayer").GetComponent<PlayerObjectController>().PlayerIDNumber == 1)
            JsonReader();
        // This existence check only affects logging.
        if (!ChequearExistencia(Path.Combine(Application.dataPath, "Worlds"), ".json"))
            Debug.Log($"var en awake: seed: {seed}, world name: {worldName}, size: {size}");
        LoadMap = bool.Parse(PlayerPrefs.GetString("Loading", "false"));
        // Enforces a minimum side of 400 cells, including after the settings file has set a
        // smaller value.
        if (size < 400) size = 400;
        // For example, a size of 400 gives 50 flood passes and a size of 1000 gives 125.
        Iter = Mathf.RoundToInt(size * 0.125f); //cada 8 tiles => iter = 1
    }

    private void Start()
    {
        Debug.Log("Starting lazy");
        // Seeding here makes GenerateMap's scatter and flood rolls reproducible from seed.
        Random.InitState(seed);
        // Loading is requested but there is no saved map under this world name, so the map is
        // generated instead.
        if (!ChequearExistencia(Path.Combine(Application.dataPath, "Worlds"), extension) && LoadMap)
            LoadMap = false;
        if (!LoadMap)
        {
            filePath = CrearCarpeta(extension);
            WriteToFile(filePath, GenerateMap());
            Debug.Log($"Archivo creado en: {filePath}");
        }
        // On load only the path is computed; the existing file is read below.
        if (LoadMap) filePath = CrearCarpeta(extension);

        Debug.Log("variables: n = " + size + Environment.NewLine +
                  " worldName = " + worldName + Environment.NewLine +
                  " seed = " + seed + Environment.NewLine +
                  " LoadMap = " + LoadMap + Environment.NewLine +
                  " loadMapEnRegistro = " + bool.Parse(PlayerPrefs.GetString("Loading", "false")) + Environment.NewLine +
                  " MapMatrix = " + PlayerPrefs.GetString("MapMatrix") + " filepath = " + filePath);

        // Both branches decode the grid from the file, so a freshly generated map goes through the
        // same read path as a loaded one.
        mapString = ReadFromFile(filePath);
        MapLoad(mapString);
        var spawnManager = GameObject.Find("SpawnManager");
        // Clears the loading request so the next start generates unless the flag is set again.
        PlayerPrefs.SetString("Loading", "false");
        PlayerPrefs.Save();
        // Navmeshes are baked only after MapLoad has painted the tilemaps, and spawning runs after
        // the bake.
        foreach (var meshBaker in meshBakers) meshBaker.BakeNavMeshSurface();
        foreach (var spawn in spawnManager.GetComponents<SpawnManager>()) spawn.SpawnObjects();
    }

    /// <summary>
    /// The settings file is a flat JSON object of string values. Each of "size", "wrldName" and
    /// "seed" is optional, and a non-numeric size or seed makes int.Parse throw.
    /// </summary>
    public void JsonReader()
    {
        string ruta = CrearCarpeta(".json");
        Debug.Log("leo = " + ruta + "y la existencia es = " + File.Exists(ruta)) ;
        if (File.Exists(ruta))
        {
            var jsonData = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(ruta));
            if (jsonData.ContainsKey("size"))
            { 
                size = int.Parse(jsonData["size"]);
            }
            if (jsonData.ContainsKey("wrldName"))
                worldName = jsonData["wrldName"];
            if (jsonData.ContainsKey("seed"))
                seed = int.Parse(jsonData["seed"]);
            Debug.Log($"Se leyó el Json correctamente con los valores: size={size}, worldname={worldName}, seed={seed}");
        }
    }

    /// <summary>
    /// Returns true only when the folder exists, holds at least one file, and contains worldName
    /// plus ext.
    /// </summary>
    private bool ChequearExistencia(string filepath, string ext)
    {
        if (Directory.Exists(filepath))
        {
            var files = Directory.GetFiles(filepath);

            Debug.Log("World count = " + files.Length);
            if (files.Length != 0)
            {
                // Luego verificamos si el archivo específico existe
                if (File.Exists(Path.Combine(filepath, worldName + ext))) return true; //Para cargar mapa
                return false; //Para cargar mapa
            }
            return false; //no hay archivos en la carpeta
        }
        // Si la carpeta no existe, no hacemos nada
        return false; //no hay carpeta
    }

    /// <summary>
    /// Creates the Worlds folder if it is missing and returns the path for worldName plus ext. It
    /// does not create the file.
    /// </summary>
    private string CrearCarpeta(string ext)
    {
        var rutaCarpeta = Path.Combine(Application.dataPath, "Worlds");

        if (!Directory.Exists(rutaCarpeta))
        {
            Directory.CreateDirectory(rutaCarpeta);
            Debug.Log("Carpeta creada exitosamente.");
        }

        // Ruta completa del archivo dentro de la carpeta
        var rutaArchivo = Path.Combine(rutaCarpeta, worldName + ext);

        Debug.Log("Ruta completa del archivo: " + rutaArchivo);
        return rutaArchivo;
    }

    /// <summary>
    /// Each BinaryWriter.Write(string) writes a length-prefixed string, so ReadFromFile can read
    /// the pieces back with ReadString. A 2500-character map is written as pieces of 1024, 1024 and
    /// 452 characters. The using declarations dispose the writer, then the gzip stream, then the
    /// file, which flushes the compressed data.
    /// </summary>
    private void WriteToFile(string filePath, string data)
    {
        try
        {
            using var fs = File.Create(filePath);
            using var gzip = new GZipStream(fs, CompressionMode.Compress);
            using var bw = new BinaryWriter(gzip);
            for (var i = 0; i < data.Length; i += ChunkSize)
            {
                var length = Math.Min(ChunkSize, data.Length - i);
                var chunk = data.Substring(i, length);
                bw.Write(chunk);
            }
        }
        catch (Exception ex)
        {
            // The error is only logged, so Start goes on to read whatever was written.
            Debug.LogError("Error al comprimir y escribir en el archivo: " + ex.Message);
        }
    }

    private string ReadFromFile(string filePath)
    {
        var result = "";
        try
        {
            using var fs = File.OpenRead(filePath);
            using var gzip = new GZipStream(fs, CompressionMode.Decompress);
            using var br = new BinaryReader(gzip);
            // The gzip stream has no known length, so reading continues until ReadString runs out
            // of data.
            while (true)
                try
                {
                    result += br.ReadString();
                }
                catch (EndOfStreamException)
                {
                    // Se alcanzó el final del archivo
                    break;
                }
        }
        catch (Exception ex)
        {
            // On any other error, the text read so far is returned, and that can be empty.
            Debug.LogError("Error al descomprimir y leer desde el archivo: " + ex.Message);
        }

        return result;
    }

    // Método para generar el mapa y guardarlo en un archivo
    private string GenerateMap()
    {
        // Cells start as 0. Here 0 means empty for the flood passes, and in MapLoad it is also
        // painted as water.
        var array = new int[size, size];

        // Genero Al azar 7 puntos de tipo de terreno
        for (var i = 0; i < size; i++)
        for (var j = 0; j < size; j++)
            if (LazyBoolFill(i, j))
                array[i, j] = Random.Range(0, bordes.Length);
            else
                array[i, j] = 0;

        // Método de FloodFill
        for (var k = 0; k < Iter; k++)
        for (var i = 0; i < size; i++)
        for (var j = 0; j < size; j++)
            if (i - 1 >= 0 && i + 1 < size && j - 1 >= 0 && j + 1 < size)
                array[i, j] = FloodFill(array[i, j], array[i - 1, j], array[i + 1, j], array[i, j + 1], array[i, j - 1]);
        return ArrayToString(array);
    }

    // Método para cargar el mapa desde un archivo
    private void MapLoad(string mapString)
    {
        // StringToArray uses the current size, so the saved map must have been written with the
        // same size.
        var array = StringToArray(mapString);
        // Reseeding here makes decorations depend only on seed and not on how many random draws
        // generation used.
        Random.InitState(seed);
        Debug.Log($"la seed de los arboles es: {seed}");
        for (var i = 0; i < size; i++)
        for (var j = 0; j < size; j++)
        {
            // Any grid value must be a valid index into bordes. Values 0 and 1 share the water
            // tilemap, 2 to 6 each have a biome branch, and higher values get no branch.
            var bordeSeleccionado = bordes[array[i, j]];
            if (array[i, j] == 0 || array[i, j] == 1) SeteadoBordes(WaterMap, bordeSeleccionado, i, j);

            if (array[i, j] == 2) //Plains
            {
                SeteadoBordes(PlainMap, bordeSeleccionado, i, j);
                var treeLog = plainTreeAndRocks[0];
                var treeShadow = plainTreeAndRocks[1];
                var treeBush = plainTreeAndRocks[2];
                // Each TreeSet call makes its own roll against a different target value, so the
                // two tree variants are placed independently.
                TreeSet(3, i, j, treeLog, treeShadow, treeBush);
                var treeLog2 = plainTreeAndRocks[3];
                TreeSet(4, i, j, treeLog, treeShadow, treeLog2);
                var verdeBlanco = nature[0];
                var plantaNoColider = nature[1];
                var verdeguita = nature[5];
                if (Random.Range(0, natureProb) == 0)
                    Nature.SetTile(new Vector3Int(i, j, 0), verdeBlanco);
                if (1 == Random.Range(0, natureProb))
                    NatureNotCollider.SetTile(new Vector3Int(i, j, 0), plantaNoColider);
                // SetTile replaces the tile already in that cell, so this plant overwrites one
                // placed by the first check.
                if (2 == Random.Range(0, natureProb))
                    Nature.SetTile(new Vector3Int(i, j, 0), verdeguita);
            }

            if (array[i, j] == 3) //Desert
            {
                SeteadoBordes(DesertMap, bordeSeleccionado, i, j);
                var desertCactus = nature[3];
                var desertVeneno = nature[4];
                var desertCactusTall = driedTreeAndRocks[3];
                var desertCactusMid = driedTreeAndRocks[4];
                var desertPiedra = driedTreeAndRocks[5];
                var desertPalo = driedTreeAndRocks[6];
                if (Random.Range(0, natureProb) == 0)
                    Nature.SetTile(new Vector3Int(i, j, 0), desertCactus);
                if (1 == Random.Range(0, natureProb))
                    Nature.SetTile(new Vector3Int(i, j, 0), desertVeneno);
                // The wider range makes this rarer: with natureProb 50, the chance is 1 in 150.
                if (2 == Random.Range(0, natureProb * 3))
                {
                    Nature.SetTile(new Vector3Int(i, j, 0), desertCactusTall);
                    NatureNotColliderUp.SetTile(new Vector3Int(i, j + 1, 0), desertCactusMid);
                }
                if (3 == Random.Range(0, natureProb * 3))
                {
                    Nature.SetTile(new Vector3Int(i, j, 0), desertPiedra);
                    NatureNotColliderUp.SetTile(new Vector3Int(i, j + 1, 0), desertPalo);
                }
            }

            if (array[i, j] == 4) //Snow
            {
                SeteadoBordes(SnowMap, bordeSeleccionado, i, j);
                var snowNieve = nature[2];
                var snowPata = nature[6];
                var snowTreeLog = snowTreeAndRocks[0];
                var snowTreeShadow = snowTreeAndRocks[1];
                var snowTreeBush = snowTreeAndRocks[2];
                var snowTreeLog2 = snowTreeAndRocks[3];
                var snowTreeShadow2 = snowTreeAndRocks[4];
                var snowTreeBush2 = snowTreeAndRocks[5];
                var snowHouseShadow = snowTreeAndRocks[6];
                var snowHouse = snowTreeAndRocks[7];
                if (Random.Range(0, natureProb) == 0)
                    Nature.SetTile(new Vector3Int(i, j, 0), snowNieve);
                if (1 == Random.Range(0, natureProb))
                    Nature.SetTile(new Vector3Int(i, j, 0), snowPata);
                TreeSet(2, i, j, snowTreeLog, snowTreeShadow, snowTreeBush);
                TreeSet(3, i, j, snowTreeLog2, snowTreeShadow2, snowTreeBush2);
                // A house is two cells wide, with shadows on Nature and roofs one row up. It is
                // placed with a 1 in natureProb*2 chance, and only where the cells to the left and
                // below have no Nature tile and two rows up has no overlay.
                if (4 == Random.Range(0, natureProb * 2)
                    && !Nature.GetTile(new Vector3Int(i - 2, j, 0))
                    && !Nature.GetTile(new Vector3Int(i - 1, j, 0))
                    && !NatureNotColliderUp.GetTile(new Vector3Int(i, j + 2, 0))
                    && !Nature.GetTile(new Vector3Int(i, j - 1, 0)))
                {
                    Nature.SetTile(new Vector3Int(i, j, 0), snowHouseShadow);
                    Nature.SetTile(new Vector3Int(i + 1, j, 0), snowHouseShadow);
                    NatureNotColliderUp.SetTile(new Vector3Int(i, j + 1, 0), snowHouse);
                    NatureNotColliderUp.SetTile(new Vector3Int(i + 1, j + 1, 0), snowHouse);
                }
            }

            if (array[i, j] == 5) //DarkPlains
            {
                SeteadoBordes(DarkPlainsMap, bordeSeleccionado, i, j);
                var treeLogDarkPlains = plainTreeAndRocks[0];
                var treeShadowDarkPlains = plainTreeAndRocks[1];
                var treeBushDarkPlains = plainTreeAndRocks[2];
                TreeSet(3, i, j, treeLogDarkPlains, treeShadowDarkPlains, treeBushDarkPlains);
                var treeLog2DarkPlains = plainTreeAndRocks[4];
                // Uses target 5 where plains use 4, so both branches need natureProb*3 above that
                // target.
                TreeSet(5, i, j, treeLogDarkPlains, treeShadowDarkPlains, treeLog2DarkPlains);
                var verdeBlancoDarkPlains = nature[0];
                var verdeguitaDarkPlains = nature[5];
                if (Random.Range(0, natureProb) == 0)
                    Nature.SetTile(new Vector3Int(i, j, 0), verdeBlancoDarkPlains);
                if (1 == Random.Range(0, natureProb))
                    NatureNotCollider.SetTile(new Vector3Int(i, j, 0), nature[1]);
                if (2 == Random.Range(0, natureProb))
                    Nature.SetTile(new Vector3Int(i, j, 0), verdeguitaDarkPlains);
            }

            if (array[i, j] == 6) //Swamp
            {
                SeteadoBordes(SwampMap, bordeSeleccionado, i, j);
                var swampPata = nature[0];
                var swampWater = nature[7];
                var swampTreeLog = driedTreeAndRocks[0];
                var swampTreeShadow = driedTreeAndRocks[1];
                var swampTreeBush = driedTreeAndRocks[2];
                TreeSet(2, i, j, swampTreeLog, swampTreeShadow, swampTreeBush);
                if (Random.Range(0, natureProb) == 0)
                    Nature.SetTile(new Vector3Int(i, j, 0), swampPata);
                if (1 == Random.Range(0, natureProb))
                    Nature.SetTile(new Vector3Int(i, j, 0), swampWater);
            }
        }
    }

    /// <summary>
    /// Index is the roll value that triggers placement, with a 1 in natureProb*3 chance. The tree
    /// puts its trunk at (i, j), a shadow at (i + 1, j), and a canopy two cells wide and three rows
    /// tall above them. The GetTile checks stop it overlapping earlier trees to the left or a
    /// canopy above. A missing tile converts to false.
    /// </summary>
    private void TreeSet(int index, int i, int j, TileBase treeLog, TileBase treeShadow, TileBase treeBush)
    {
        if (index == Random.Range(0, natureProb * 3)
            && !Nature.GetTile(new Vector3Int(i - 2, j, 0))
            && !Nature.GetTile(new Vector3Int(i - 1, j, 0))
            && !NatureNotColliderUp.GetTile(new Vector3Int(i, j + 3, 0)))
        {
            Nature.SetTile(new Vector3Int(i, j, 0), treeLog);
            NatureNotCollider.SetTile(new Vector3Int(i + 1, j, 0), treeShadow);
            NatureNotColliderUp.SetTile(new Vector3Int(i, j + 1, 0), treeBush);
            NatureNotColliderUp.SetTile(new Vector3Int(i + 1, j + 1, 0), treeBush);
            NatureNotColliderUp.SetTile(new Vector3Int(i, j + 2, 0), treeBush);
            NatureNotColliderUp.SetTile(new Vector3Int(i + 1, j + 2, 0), treeBush);
            NatureNotColliderUp.SetTile(new Vector3Int(i, j + 3, 0), treeBush);
            NatureNotColliderUp.SetTile(new Vector3Int(i + 1, j + 3, 0), treeBush);
        }
    }

    /// <summary>
    /// Each grid cell paints a 3×3 block around itself, so neighbouring cells overlap. Where two
    /// biomes meet, their separate tilemaps can both hold tiles at the same position. The painted
    /// area also extends one cell past each edge of the grid.
    /// </summary>
    private void SeteadoBordes(Tilemap tilemap, TileBase tile, int i, int j)
    {
        tilemap.SetTile(new Vector3Int(i, j, 0), tile);
        tilemap.SetTile(new Vector3Int(i + 1, j, 0), tile);
        tilemap.SetTile(new Vector3Int(i + 1, j + 1, 0), tile);
        tilemap.SetTile(new Vector3Int(i, j + 1, 0), tile);
        tilemap.SetTile(new Vector3Int(i - 1, j, 0), tile);
        tilemap.SetTile(new Vector3Int(i - 1, j - 1, 0), tile);
        tilemap.SetTile(new Vector3Int(i, j - 1, 0), tile);
        tilemap.SetTile(new Vector3Int(i - 1, j + 1, 0), tile);
        tilemap.SetTile(new Vector3Int(i + 1, j - 1, 0), tile);
    }

    // Método para convertir un array en una cadena de caracteres
    private string ArrayToString(int[,] array)
    {
        var stringBuilder = new System.Text.StringBuilder();
        for (var i = 0; i < size; i++)
        {
            for (var j = 0; j < size; j++)
            {
                stringBuilder.Append(array[i, j]);
                if (j < size - 1) stringBuilder.Append(",");
            }

            if (i < size - 1) stringBuilder.AppendLine();
        }

        return stringBuilder.ToString();
    }

    // Método para convertir una cadena de caracteres en un array
    private int[,] StringToArray(string mapString)
    {
        // Splitting on '\n' leaves a '\r' at the end of each row when the line break is "\r\n".
        // int.Parse accepts that as trailing whitespace. Fewer rows or values than size throws.
        var rows = mapString.Split('\n');
        var array = new int[size, size];
        for (var i = 0; i < size; i++)
        {
            var elements = rows[i].Split(',');
            for (var j = 0; j < size; j++) array[i, j] = int.Parse(elements[j]);
        }

        return array;
    }

    // Método para rellenar un punto y sus vecinos con un tipo de terreno
    private bool LazyBoolFill(int x, int y)
    {
        var xAlAzar = Random.Range(0, size); // Punto x sobre el cual realizar el flood fill.
        var yAlAzar = Random.Range(0, size); // Punto y sobre el cual realizar el flood fill.
        for (var i = 0; i < indiceDeProb; i++)
            if (x == xAlAzar && y == yAlAzar || x == xAlAzar - i && y == yAlAzar - i || x == xAlAzar + i && y == yAlAzar + i || x == xAlAzar + i && y == yAlAzar - i || x == xAlAzar - i && y == yAlAzar + i)
                return true;
        return false;
    }

    // Método para realizar el flood fill
    private int FloodFill(int actual, int izq, int der, int arr, int abj)
    {
        // Integer division sets the threshold. With indiceDeProb 1, the roll is 0 or 1 and must
        // beat 0, a 50% chance. With 4, the roll must be 3 or 4 out of 0 to 4, a 40% chance. The
        // roll is drawn even for non-empty cells.
        var floodFillCondition = Random.Range(0, indiceDeProb + 1) > indiceDeProb / 2;
        // Only empty cells change, so a region stops where it meets another non-zero value. The
        // left neighbour has priority, then below, above and right.
        if (actual == 0 && floodFillCondition)
        {
            if (izq != 0) return izq; // Se rellena de izquierda a derecha.
            if (abj != 0) return abj; // Se rellena de abajo hacia arriba.
            if (arr != 0) return arr; // Se rellena de arriba hacia abajo.
            if (der != 0) return der; // Se rellena de derecha a izquierda.
        }

        return actual; // Si no se cumple ninguna condición, no se rellena y solo se devuelve una copia de la matriz actual.
    }
}
