/*
 * Holds a player's ID number as a networked SyncVar field; the scene and tests use 1 for the host.
 */
using Mirror;

public class PlayerObjectController : NetworkBehaviour
{
    [SyncVar] public int PlayerIDNumber;
}
