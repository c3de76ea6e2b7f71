/*
 * Places networked prefab instances on painted tilemap cells. For each listed tilemap, it scans
 * every cell in cellBounds and, where a tile exists, spawns a randomly chosen prefab at the cell
 * centre with probability spawnProbability.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SpawnManager : NetworkBehaviour
{
    [SerializeField] private List<Tilemap> tilemaps = new();
    [SerializeField] private List<GameObject> prefabsToSpawn = new();
    [SyncVar] [SerializeField] [Range(0f, 1f)] private float spawnProbability = 0.5f;

    public void SpawnObjects()
    {
        if (prefabsToSpawn != null && tilemaps != null)
        {
            foreach (var tilemap in tilemaps)
            {
                var bounds = tilemap.cellBounds;
                for (var x = bounds.x; x < bounds.x + bounds.size.x; x++)
                for (var y = bounds.y; y < bounds.y + bounds.size.y; y++)
                {
                    var cellPosition = new Vector3Int(x, y, 0);
                    var cellWorldPosition = tilemap.GetCellCenterWorld(cellPosition);

                    // A spawnProbability of 0 spawns nothing, and 0.5 spawns on about half the
                    // occupied cells.
                    if (tilemap.GetTile(cellPosition) != null && Random.value < spawnProbability)
                        NetworkServer.Spawn(
                            Instantiate(prefabsToSpawn[Random.Range(0, prefabsToSpawn.Count)], cellWorldPosition,
                                Quaternion.identity));
                }
            }
        }
    }
}
