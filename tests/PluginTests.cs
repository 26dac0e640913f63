/*
 * Drives the BreakablePeas plugin through the stub engine and checks what it does to peas, config
 * and fragments. Each test starts with Load, which empties the shared static world, writes the
 * config file, builds the scene and loads the plugin. Obstacle, Kart and Hit add the pieces a hit
 * needs, and FrameLoop.Step moves the clock so delayed work runs. Results are read from Destroyed
 * flags, PeaBreakable components, fragments found by name, the config file and Plugin's static
 * BreakSpeed and BreakDelay.
 */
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
        // Destroy only schedules; Step(0f) runs those destructions, and any other actions already
        // due, before the new world is built.
        foreach (Object left in Resources.FindObjectsOfTypeAll<Object>()) Object.Destroy(left);
        FrameLoop.Step(0f);
        // Set to -1 so an assertion on these statics can't pass on a value left by a previous
        // test's plugin.
        Plugin.BreakSpeed = Plugin.BreakDelay = -1f;
        Directory.CreateDirectory("BepInEx/config");
        // Written before the plugin exists, because the stub ConfigFile reads the file in its
        // constructor; an empty text means every Bind gives its default.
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
        // AddComponent ran the plugin's Awake at once; this Step runs its Start.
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
        // Only the trigger test gives a speed here; collisions from Hit carry their own
        // relativeVelocity along z.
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
        // Blank and # lines are dropped, leaving the section header and key = value lines.
        string[] settings = File.ReadAllLines(ConfigPath).Where(l => l != "" && l[0] != '#').ToArray();
        Assert.Equal(new[] { "[Breaking]", "FallbackBreakSpeed = 6", "DebrisCount = 6" }, settings);
        Assert.NotNull(pea.GetComponent<PeaBreakable>());
        Assert.Equal(6f, Plugin.BreakSpeed);
    }

    [Fact]
    public void ScanGivesPeasOneBreakableAndReadsChocolateZone()
    {
        Obstacle pea = Load();
        ObstacleDescription dashSpawned = new ObstacleDescription();
        new ObstacleGameModifierSpawnObstacleOnPlayerDash { obstacleToSpawnOnDash = dashSpawned };
        // A pea, a dash-spawned obstacle, an unrelated one, and a second pea destroyed before the
        // clock moves; only the first two expect a PeaBreakable.
        Obstacle[] obstacles = { pea, Obstacle(dashSpawned), Obstacle(new ObstacleDescription()), Obstacle(pea.description) };
        obstacles[3].Destroy();
        FrameLoop.Step(2f);
        Assert.Equal(new[] { 1, 1, 0, 0 }, obstacles.Select(o => o.GetComponentsInChildren<PeaBreakable>(true).Length));
        Assert.Equal((10f, 0.5f), (Plugin.BreakSpeed, Plugin.BreakDelay));
    }

    [Fact]
    public void OnlyFastHitByOwnersKartBreaksPeaAfterDelay()
    {
        Obstacle pea = Load();
        // Three hits that must not break it: 9 is below the zone's minSpeed 10, the crate has no
        // PlayerNetworking, and the third kart isn't the owner.
        Hit(pea, Kart(true), 9f);
        Hit(pea, new GameObject("Crate").AddComponent<Rigidbody>(), 20f);
        Hit(pea, Kart(false), 20f);
        FrameLoop.Step(1f);
        Assert.False(pea.Destroyed);
        // With delay 0.5, the break must fall between 0.4 and 0.6 seconds after this hit.
        Hit(pea, Kart(true), 11f);
        FrameLoop.Step(0.4f);
        Assert.False(pea.Destroyed);
        FrameLoop.Step(0.2f);
        Assert.True(pea.Destroyed);
    }

    [Fact]
    public void TriggerByFastKartBreaksAtOnceWithinTinyDelay()
    {
        Obstacle pea = Load("", 0.01f);
        pea.gameObject.SendMessage("OnTriggerEnter", Kart(true, 9f).GetComponent<Collider>());
        // No Step runs between message and assert, so the 11 m/s kart must break the pea within
        // the call.
        Assert.False(pea.Destroyed);
        pea.gameObject.SendMessage("OnTriggerEnter", Kart(true, 11f).GetComponent<Collider>());
        Assert.True(pea.Destroyed);
    }

    [Fact]
    public void OneBreakSpawnsDebrisCountFragmentsGoneThreeSecondsLaterAndZeroSpawnsNone()
    {
        Obstacle pea = Load();
        Rigidbody kart = Kart(true);
        Hit(pea, kart, 11f);
        // A second hit on the same pea must still yield just one set of six fragments.
        Hit(pea, kart, 11f);
        FrameLoop.Step(1f);
        Assert.Equal(6, Fragments().Length);
        Assert.All(Fragments(), f => Assert.Same(pea.GetComponent<Renderer>().sharedMaterial, f.GetComponent<Renderer>().sharedMaterial));
        // By four seconds after the hit, every fragment must be gone.
        FrameLoop.Step(3f);
        Assert.Empty(Fragments());

        pea = Load("[Breaking]\nDebrisCount = 0", 0f);
        Hit(pea, Kart(true), 11f);
        Assert.True(pea.Destroyed);
        Assert.Empty(Fragments());
    }

    [Fact]
    public void RespawnKeepsBrokenPeaBrokenButNotOtherObstacles()
    {
        Obstacle pea = Load("", 0f);
        Obstacle rock = Obstacle(new ObstacleDescription());
        Hit(pea, Kart(true), 11f);
        rock.Destroy();
        pea.Respawn();
        rock.Respawn();
        Assert.Equal((true, false), (pea.Destroyed, rock.Destroyed));
    }
}
