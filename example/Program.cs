// The start: plays the game's part, loads the plugin as BepInEx does, and hits peas.
using System;
using System.Globalization;
using System.Linq;
using BreakablePeas;
using Obstacles;
using Obstacles.ObstacleGameModifiers;
using Player;
using UnityEngine;

ZoneWithMinSpeed zone = new GameObject("BreakZone").AddComponent<ZoneWithMinSpeed>();
zone.transform.parent = new GameObject("ChocolateBar").transform;
(zone.minSpeed, zone.delay) = (10f, 0.5f);
// Neither this description nor the modifier below is kept in a variable; the stub Object
// constructor registers every new Object, so searches such as FindObjectsOfType still find them.
new ObstacleDescription { name = "ChocolateBar", prefab = zone.transform.parent.gameObject };
ObstacleDescription pea = new ObstacleDescription { name = "Pea", id = "bed8133d-50d9-43f9-a313-d5331e2727a6" };
ObstacleDescription dashPea = new ObstacleDescription { name = "DashPea" };
new ObstacleGameModifierSpawnObstacleOnPlayerDash { obstacleToSpawnOnDash = dashPea };

// Three obstacles share two descriptions and are named Pea0, Pea1 and DashPea2 from the index;
// their renderer bounds sit at x = 0, 5 and 10.
Obstacle[] peas = new[] { pea, pea, dashPea }.Select((description, i) =>
{
    Obstacle obstacle = new GameObject(description.name + i).AddComponent<Obstacle>();
    obstacle.description = description;
    obstacle.gameObject.AddComponent<Collider>();
    Renderer renderer = obstacle.gameObject.AddComponent<Renderer>();
    (renderer.sharedMaterial, renderer.bounds) = (new Material(), new Bounds(new Vector3(i * 5f, 0f, 0f), Vector3.one));
    return obstacle;
}).ToArray();

PlayerNetworking kart = new GameObject("Kart").AddComponent<PlayerNetworking>();
kart.IsOwner = true;
Rigidbody kartBody = kart.gameObject.AddComponent<Rigidbody>();

// AddComponent runs the plugin's Awake at once and schedules Start; Step(1f) then runs Start and
// whatever it schedules within the first second.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
FrameLoop.Step(1f);

foreach (string speed in args.Length > 0 ? args : new[] { "4", "15" })
{
    // Each speed goes to the first pea not yet destroyed; once all three are, the remaining speeds
    // are skipped.
    Obstacle target = peas.FirstOrDefault(p => !p.Destroyed);
    if (target == null) break;
    // Parsed with the invariant culture, so "12.5" reads the same under any locale.
    Vector3 hit = new Vector3(float.Parse(speed, CultureInfo.InvariantCulture), 0f, 0f);
    target.gameObject.SendMessage("OnCollisionEnter", new Collision { body = kartBody, relativeVelocity = hit });
    FrameLoop.Step(1f);
    int fragments = GameObject.FindObjectsOfType<GameObject>().Count(g => g.name == "PeaFragment");
    Console.WriteLine($"Hit {target.name} at {speed} m/s: {(target.Destroyed ? "broken" : "intact")}, {fragments} fragments flying.");
    // Fragments last 3 s; let them go before the next hit.
    FrameLoop.Step(3f);
}

foreach (Obstacle p in peas) p.Respawn();
Console.WriteLine("After respawn: " + string.Join(", ", peas.Select(p => p.name + (p.Destroyed ? " stays broken" : " in play"))));
