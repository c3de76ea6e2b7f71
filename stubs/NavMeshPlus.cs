// Stand-in for NavMeshPlus, the 2D nav mesh package: building a surface only logs that it was built.
using UnityEngine;

namespace NavMeshPlus.Components
{
    public class NavMeshSurface : MonoBehaviour
    {
        public void BuildNavMesh() => Debug.Log("NavMeshSurface: nav mesh built");
    }
}
