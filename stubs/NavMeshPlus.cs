// Sustituto (stand-in) de NavMeshPlus, el paquete de nav mesh 2D: construir una superficie solo lo registra en el log.
using UnityEngine;

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : MonoBehaviour
    {
        public void BuildNavMesh() => Debug.Log("NavMeshSurface: nav mesh built");
    }
}
