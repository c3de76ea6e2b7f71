// Sustituto (stand-in) de Mirror, la red: solo los miembros que usan los scripts del juego, el inicio y los tests.
// Spawn guarda lo que el servidor spawneó en una lista en vez de enviarlo a los clientes.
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

        /// <summary>
        /// Needs no active server or NetworkIdentity here, unlike Mirror's Spawn.
        /// </summary>
        public static void Spawn(GameObject obj) => spawned.Add(obj);
    }
}
