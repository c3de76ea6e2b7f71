// Stand-in for Mirror, the networking: only the members that the game's scripts, the start and the tests call.
// Spawn keeps what the server spawned in a list instead of sending it to clients.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    public class NetworkBehaviour : MonoBehaviour
    {
    }

    public class SyncVarAttribute : Attribute
    {
    }

    public static class NetworkServer
    {
        public static readonly List<GameObject> spawned = new();

        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }
}
