using System.IO;
using System.Linq;
using BreakablePeas;
using Obstacles;
using Obstacles.ObstacleGameModifiers;
using Player;
using UnityEngine;
using Xunit;

// One class: the tests share one world, so they run one at a time.
public class PluginTests
{
    private const string ConfigPath = "BepInEx/config/galrivex.breakablepeas.cfg";

    // An empty world with the given config, a pea, the chocolate bar's zone (minSpeed 10) unless
    // its delay is null, and the plugin loaded.
    private static Obstacle Load(string config = "", float? chocolateDelay = 0.5f)
    {
        foreach (Object left in Resources.FindObjectsOfTypeAll<Object>()) Object.Destroy(left);
        FrameLoop.Step(0f);
        Plugin.BreakSpeed = Plugin.BreakDelay = -1f;
        Directory.CreateDirectory("BepInEx/config");
        File.WriteAllText(ConfigPath, config);
        if (chocolateDelay != null)
        {
            ZoneWithMinSpeed zone = new GameObject("Zone").AddComponent<ZoneWithMinSpeed>();
            zone.transform.parent = new GameObject("Bar").transform;
            (zone.minSpeed, zone.delay) = (10f, chocolateDelay.Value);
            new ObstacleDescription { name = "Chocolate Bar", prefab = zone.transform.parent.gameObject };
        }
        Obstacle pea = Obstacle(new ObstacleDescription { id = "bed8133d-50d9-43f9-a313-d5331e2727a6" });
        new GameObject("BepInEx").AddComponent<Plugin>();
        FrameLoop.Step(0f);
        return pea;
    }

    private static Obstacle Obstacle(ObstacleDescription description)
    {
        Obstacle obstacle = new GameObject("Obstacle").AddComponent<Obstacle>();
        obstacle.description = description;
        obstacle.gameObject.AddComponent<Collider>();
        obstacle.gameObject.AddComponent<Renderer>().sharedMaterial = new Material();
        return obstacle;
    }

    private static Rigidbody Kart(bool owner, float speed = 0f)
    {
        GameObject kart = new GameObject("Kart");
        kart.AddComponent<Collider>();
        PlayerNetworking player = kart.AddComponent<PlayerNetworking>();
        player.IsOwner = owner;
        player.carController = kart.AddComponent<CarController>();
        Rigidbody body = player.carController.sphereRigidbody = kart.AddComponent<Rigidbody>();
        body.velocity = new Vector3(speed, 0f, 0f);
        return body;
    }

    private static void Hit(Obstacle pea, Component body, float speed) =>
        pea.gameObject.SendMessage("OnCollisionEnter", new Collision { body = body, relativeVelocity = new Vector3(0f, 0f, speed) });

    private static GameObject[] Fragments() => Object.FindObjectsOfType<GameObject>().Where(g => g.name == "PeaFragment").ToArray();

    [Fact]
    public void LoadWritesDefaultsAndStartsScanWhichFallsBackWithoutChocolateBar()
    {
        Obstacle pea = Load("", null);
        string[] settings = File.ReadAllLines(ConfigPath).Where(l => l != "" && l[0] != '#').ToArray();
        Assert.Equal(new[] { "[Breaking]", "FallbackBreakSpeed = 6", "DebrisCount = 6" }, settings);
        Assert.NotNull(pea.GetComponent<PeaBreakable>());
        Assert.Equal(6f, Plugin.BreakSpeed);
    }
}
