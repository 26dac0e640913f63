using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.Mono;
using BepInEx.Configuration;
using HarmonyLib;
using Obstacles;
using Obstacles.ObstacleGameModifiers;
using Player;
using Unity.Netcode;
using UnityEngine;

namespace BreakablePeas
{
    [BepInPlugin("galrivex.breakablepeas", "BreakablePeas", "0.4.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        internal static ConfigEntry<float> FallbackBreakSpeed;
        internal static ConfigEntry<int> DebrisCount;

        // Hit velocity threshold (m/s) needed to break a pea.
        internal static float BreakSpeed;
        // Delay (seconds) between the pea being hit and it being destroyed.
        internal static float BreakDelay;

        // ID of the Pea obstacle.
        private const string PeaId = "bed8133d-50d9-43f9-a313-d5331e2727a6";

        private void Awake()
        {
            Log = Logger;
            FallbackBreakSpeed = Config.Bind("Breaking", "FallbackBreakSpeed", 6f,
                "Impact speed (m/s) used only if the chocolate bar's own break speed can't be found.");
            DebrisCount = Config.Bind("Breaking", "DebrisCount", 6,
                "Number of little fragments spawned when a pea breaks (0 = none).");
            Harmony.CreateAndPatchAll(typeof(Plugin));
            StartCoroutine(ScanLoop());
            Log.LogInfo("BreakablePeas loaded.");
        }

        // Stop respawning a pea we already broke, which would otherwise put it
        // straight back into play.
        [HarmonyPatch(typeof(Obstacle), nameof(Obstacle.Respawn))]
        [HarmonyPrefix]
        private static bool SkipRespawnIfBroken(Obstacle __instance)
        {
            PeaBreakable breakable = __instance.GetComponent<PeaBreakable>();
            // Returning false skips the original Respawn; peas without PeaBreakable, or not yet
            // broken, respawn as usual.
            return breakable == null || !breakable.Broken;
        }

        // Reads how the chocolate bar breaks (its ZoneWithMinSpeed's configured
        // speed/delay) so peas break the same way, without hardcoding. Called once
        // the pea definition is available.
        private static void ReadChocolateSettings()
        {
            // The fallback is assigned first so BreakSpeed has a value even when no chocolate zone
            // exists; BreakDelay is left unchanged in that case.
            BreakSpeed = FallbackBreakSpeed.Value;

            // Takes the first ZoneWithMinSpeed under any description whose name contains
            // "chocolate", including inactive children; if several match, the choice depends on
            // enumeration order.
            ZoneWithMinSpeed choc = Resources.FindObjectsOfTypeAll<ObstacleDescription>()
                .Where(d => d.name.ToLowerInvariant().Contains("chocolate") && d.prefab != null)
                .SelectMany(d => d.prefab.GetComponentsInChildren<ZoneWithMinSpeed>(true))
                .FirstOrDefault();

            if (choc == null)
            {
                Log.LogWarning($"Chocolate break zone not found, using FallbackBreakSpeed {BreakSpeed}.");
                return;
            }
            BreakSpeed = choc.minSpeed;
            BreakDelay = choc.delay;
            Log.LogInfo($"Using chocolate break settings from '{choc.name}': minSpeed {BreakSpeed}, delay {BreakDelay}.");
        }

        /// <summary>All Pea obstacle descriptions (by ID, or spawned on player dash).</summary>
        private static HashSet<ObstacleDescription> PeaDescriptions()
        {
            HashSet<ObstacleDescription> set = new HashSet<ObstacleDescription>(
                Resources.FindObjectsOfTypeAll<ObstacleDescription>()
                    .Where(d => d.id != null && d.id.ToString() == PeaId));

            // Dash-spawned obstacles are included even when their ID differs from PeaId, so every
            // description a dash modifier spawns is treated as a pea.
            set.UnionWith(Resources.FindObjectsOfTypeAll<ObstacleGameModifierSpawnObstacleOnPlayerDash>()
                .Select(m => m.obstacleToSpawnOnDash)
                .Where(d => d != null));
            return set;
        }

        // Poll so peas spawned later get picked up too.
        private IEnumerator ScanLoop()
        {
            WaitForSeconds wait = new WaitForSeconds(1f);
            bool settingsRead = false;
            while (true)
            {
                HashSet<ObstacleDescription> peaDescriptions = PeaDescriptions();

                // Read chocolate's break settings once, when the pea is available.
                if (peaDescriptions.Count > 0 && !settingsRead)
                {
                    ReadChocolateSettings();
                    Log.LogInfo("Pea obstacles: " + string.Join(", ", peaDescriptions.Select(d => d.name)));
                    settingsRead = true;
                }

                foreach (Obstacle obstacle in FindObjectsOfType<Obstacle>())
                {
                    if (obstacle.Destroyed) continue;
                    if (!peaDescriptions.Contains(obstacle.description)) continue;
                    // The component check keeps each poll from adding a second PeaBreakable and
                    // duplicating detectors.
                    if (obstacle.GetComponent<PeaBreakable>() != null) continue;
                    obstacle.gameObject.AddComponent<PeaBreakable>();
                }
                yield return wait;
            }
        }
    }

    /// <summary>
    /// Fast pea obstacles shatter like a chocolate bar, visibly, into little fragments.
    /// Hit the pea and it disappears the same way the chocolate does (same
    /// minimum speed and delay), so you see it breaking instead of it
    /// silently vanishing.
    /// </summary>
    public class PeaBreakable : MonoBehaviour
    {
        // Set once the pea actually breaks; used to stop it being put back into play.
        public bool Broken;

        private void Start()
        {
            Obstacle obstacle = GetComponent<Obstacle>();
            // Broken is set inside onBeforeDestroy, so it is already true by the time any later
            // Respawn call reaches the prefix.
            obstacle.onBeforeDestroy.AddListener(() => Broken = true);
            obstacle.onBeforeDestroy.AddListener(SpawnDebris);

            // Detect impacts with the pea's own colliders directly.
            foreach (Collider collider in GetComponentsInChildren<Collider>(true))
            {
                // A detector is added to every collider, inactive ones included, and each detector
                // keeps its own _hit flag.
                PeaHitDetector detector = collider.gameObject.AddComponent<PeaHitDetector>();
                detector.obstacle = obstacle;
            }
        }

        private void SpawnDebris()
        {
            int count = Plugin.DebrisCount.Value;
            if (count <= 0) return;

            Renderer peaRenderer = GetComponentInChildren<Renderer>();
            Material mat = peaRenderer != null ? peaRenderer.sharedMaterial : null;
            Bounds b = peaRenderer != null
                ? peaRenderer.bounds
                : new Bounds(transform.position, Vector3.one * 0.2f);
            // Fragments sit at 30% of the largest bounds side from the centre; with the 0.2
            // fallback box, half is 0.06 and cubes are 0.036 to 0.072 wide.
            float half = Mathf.Max(b.size.x, b.size.y, b.size.z) * 0.3f;

            for (int i = 0; i < count; i++)
            {
                GameObject frag = GameObject.CreatePrimitive(PrimitiveType.Cube);
                frag.name = "PeaFragment";
                // The y range starts at 0 so fragments always fly sideways or upward, never down
                // into the ground.
                Vector3 dir = new Vector3(Random.Range(-1f, 1f), Random.Range(0f, 1f), Random.Range(-1f, 1f)).normalized;
                frag.transform.position = b.center + dir * half;
                frag.transform.localScale = Vector3.one * half * Random.Range(0.6f, 1.2f);
                if (mat != null) frag.GetComponent<Renderer>().sharedMaterial = mat;
                Rigidbody rb = frag.AddComponent<Rigidbody>();
                rb.velocity = dir * 3f;
                // Each fragment removes itself after 3 seconds, so debris never builds up.
                Destroy(frag, 3f);
            }
        }
    }

    /// <summary>
    /// Watches the pea's colliders and breaks the pea when your kart hits it
    /// fast enough, comparing the kart's velocity magnitude against the
    /// chocolate's configured speed.
    /// </summary>
    public class PeaHitDetector : MonoBehaviour
    {
        public Obstacle obstacle;
        private bool _hit;

        private void OnCollisionEnter(Collision collision)
        {
            // collision.body: the body that collided; only players break the pea.
            if (collision.body == null) return;
            PlayerNetworking player = collision.body.GetComponentInParent<PlayerNetworking>();
            // Squared magnitudes are compared so no square root is taken; BreakSpeed is only ever
            // set from a config value or minSpeed, so squaring keeps the threshold meaning for
            // non-negative values.
            if (player != null && collision.relativeVelocity.sqrMagnitude > Plugin.BreakSpeed * Plugin.BreakSpeed)
            {
                Break(player);
            }
        }

        // A hit may also arrive as a trigger overlap with the player's collider, so
        // handle that too. Check the kart's current speed directly, since a trigger
        // overlap carries no impact velocity.
        private void OnTriggerEnter(Collider other)
        {
            PlayerNetworking player = other.GetComponentInParent<PlayerNetworking>();
            if (player != null && player.carController != null
                && player.carController.sphereRigidbody.velocity.sqrMagnitude > Plugin.BreakSpeed * Plugin.BreakSpeed)
            {
                Break(player);
            }
        }

        private void Break(PlayerNetworking player)
        {
            // Only the owning client of the hitting player breaks the pea, so one collision does
            // not trigger a destroy from every client; _hit stops the collision and trigger paths
            // from both firing.
            if (_hit || !player.IsOwner || obstacle == null || obstacle.Destroyed) return;
            _hit = true;
            // Delays of 0.01 s or less are treated as zero and destroy at once, without starting a
            // coroutine.
            if (Plugin.BreakDelay > 0.01f)
            {
                // The coroutine runs on the obstacle rather than on this detector, so the wait is
                // tied to the obstacle's own lifetime instead of the collider object's.
                obstacle.StartCoroutine(DelayedDestroy());
                return;
            }
            obstacle.Destroy();
        }

        private IEnumerator DelayedDestroy()
        {
            yield return new WaitForSeconds(Plugin.BreakDelay);
            // Unity's overloaded null check skips an obstacle object destroyed during the delay,
            // and Destroyed a pea that another detector's delay already broke.
            if (obstacle != null && !obstacle.Destroyed)
            {
                obstacle.Destroy();
            }
        }
    }
}
