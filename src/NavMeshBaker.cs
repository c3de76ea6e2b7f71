/*
 * Builds the nav mesh of the NavMeshSurface held in its private surface field.
 */
using NavMeshPlus.Components;
using UnityEngine;

public class NavMeshBaker : MonoBehaviour
{
    [SerializeField] private NavMeshSurface surface;

    public void BakeNavMeshSurface() => surface.BuildNavMesh();
}
