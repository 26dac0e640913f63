// Stand-in for the kart game's obstacles and players, and for Unity Netcode's NetworkBehaviour,
// which can't be had here: only the members the plugin reads, set by the host.
using UnityEngine;
using UnityEngine.Events;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner { get; set; }
    }
}

namespace Obstacles
{
    public class ObstacleDescription : ScriptableObject
    {
        public string id;
        public GameObject prefab;
    }

    public class Obstacle : Unity.Netcode.NetworkBehaviour
    {
        public ObstacleDescription description;
        public UnityEvent onBeforeDestroy = new UnityEvent();

        public bool Destroyed { get; private set; }

        public void Destroy()
        {
            onBeforeDestroy.Invoke();
            Destroyed = true;
        }

        // Puts the obstacle back into play.
        public void Respawn()
        {
            Destroyed = false;
        }
    }

    public class ZoneWithMinSpeed : MonoBehaviour
    {
        public float minSpeed;
        public float delay;
    }
}

namespace Obstacles.ObstacleGameModifiers
{
    public class ObstacleGameModifierSpawnObstacleOnPlayerDash : ScriptableObject
    {
        public ObstacleDescription obstacleToSpawnOnDash;
    }
}

namespace Player
{
    public class PlayerNetworking : Unity.Netcode.NetworkBehaviour
    {
        public CarController carController;
    }

    public class CarController : MonoBehaviour
    {
        public Rigidbody sphereRigidbody;
    }
}
