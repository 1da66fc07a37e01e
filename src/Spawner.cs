/*
 * Places prefabs where the camera is aiming and records every object it creates, so undo can
 * remove the newest one and clear can remove them all. Aim casts a ray from the camera and skips
 * the player's own colliders. GetSpawnPoint uses the aim hit, or a point three metres ahead when
 * nothing is hit. SpawnAt picks a rotation and copies the prefab while the prefab is briefly
 * deactivated, putting embedded entries inside a wrapper. It then activates the copy, records it
 * and can push it out of the surface by its bounds. GiveItem puts an item into the inventory
 * instead. Every recording method, Undo, ClearAll and SpawnedCount share the spawned list, and
 * OnNewRun empties it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OmniConsole
{
    /// <summary>Which menu tab an entry belongs to.</summary>
    public enum Category { Denizen, Item, Prop, Entity, Object }

    public static class Spawner
    {
        // Everything spawned this run, so undo/clear can remove it.
        private static readonly List<GameObject> spawned = new List<GameObject>();

        /// <summary>
        /// Prunes destroyed entries before counting, so only live objects are counted.
        /// </summary>
        public static int SpawnedCount
        {
            get { spawned.RemoveAll(g => g == null); return spawned.Count; }
        }

        public static void OnNewRun()
        {
            // Forgets the recorded objects without destroying any of them.
            spawned.Clear();
        }

        /// <summary>
        /// The camera used for aiming: the main camera, or the player's own
        /// camera when there is none.
        /// </summary>
        public static Camera Cam
        {
            get
            {
                // Uses Camera.main, falling back to the player's own camera; returns null if
                // neither exists.
                Camera c = Camera.main;
                if (c == null)
                {
                    ENT_Player player = ENT_Player.GetPlayer();
                    if (player != null) c = player.cam;
                }
                return c;
            }
        }

        public static bool Aim(out RaycastHit hit, float maxDistance = 1000f)
        {
            hit = default(RaycastHit);
            Camera cam = Cam;
            if (cam == null) return false;

            // Sort by distance and take the first surface that isn't the player's.
            RaycastHit[] all = Physics.RaycastAll(new Ray(cam.transform.position, cam.transform.forward),
                                                  maxDistance, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll does not return hits in any set order, so they are sorted nearest first
            // before the search.
            Array.Sort(all, (a, b) => a.distance.CompareTo(b.distance));

            ENT_Player player = ENT_Player.GetPlayer();
            foreach (RaycastHit h in all)
            {
                // Skips every collider under the player's transform. Trigger colliders never
                // appear, because the query ignores them.
                if (player != null && h.collider.transform.IsChildOf(player.transform)) continue;
                hit = h;
                return true;
            }
            // False also when the ray hit only the player's colliders.
            return false;
        }

        public static void GetSpawnPoint(out Vector3 pos, out Vector3 normal, out bool hitSomething)
        {
            RaycastHit hit;
            Camera cam = Cam;
            if (Aim(out hit))
            {
                pos = hit.point;
                normal = hit.normal;
                hitSomething = true;
                return;
            }

            // Aimed at sky: drop it three metres out in front and stand it up.
            hitSomething = false;
            normal = Vector3.up;
            // With no camera at all, the spawn point falls back to the world origin.
            pos = cam != null ? cam.transform.position + cam.transform.forward * 3f : Vector3.zero;
        }

        /// <summary>
        /// Spawn at the aim point. Only when a surface was hit is the spawn
        /// pushed out along the surface normal by its own extents.
        /// </summary>
        public static GameObject SpawnAtAim(SpawnEntry e)
        {
            Vector3 pos, normal;
            bool hit;
            GetSpawnPoint(out pos, out normal, out hit);
            // The hit flag becomes pushOutOfSurface, so a spawn in the air is never pushed.
            return SpawnAt(e, pos, normal, hit);
        }

        public static GameObject SpawnAt(SpawnEntry e, Vector3 pos, Vector3 normal, bool pushOutOfSurface = true)
        {
            // A null entry or prefab spawns nothing and records nothing.
            if (e == null || e.prefab == null) return null;

            Quaternion rot;
            Camera cam = Cam;
            // normal.y > 0.7 means a surface tilted less than about 45° from level; the sky
            // fallback's up normal counts too. Flattening toPlayer limits the turn to yaw. When
            // the camera is almost straight above the point, the rotation falls back to identity.
            if (normal.y > 0.7f && Plugin.SpawnFacesPlayer.Value && cam != null)
            {
                // On flat ground, stand upright and face the player.
                Vector3 toPlayer = cam.transform.position - pos;
                toPlayer.y = 0f;
                rot = toPlayer.sqrMagnitude > 0.001f
                    ? Quaternion.LookRotation(toPlayer.normalized, Vector3.up)
                    : Quaternion.identity;
            }
            else if (e.category == Category.Item || e.category == Category.Prop)
            {
                // Items and props keep world-aligned upright rotation.
                rot = Quaternion.identity;
            }
            else
            {
                // Other spawns point their forward axis along the surface normal, e.g. straight
                // out of a wall that was hit.
                rot = Quaternion.LookRotation(normal);
            }

            GameObject wrapper = null;
            Transform inner = null;
            GameObject go;

            // Instantiate from an inactive prefab so the clone stays asleep
            // until it has been placed.
            bool wasActive = e.prefab.activeSelf;
            // The prefab is deactivated only for the copy; finally restores it even if Instantiate
            // throws.
            if (wasActive) e.prefab.SetActive(false);
            try
            {
                if (e.embedded)
                {
                    // Level-embedded objects get a wrapper that is placed and
                    // removed as one.
                    wrapper = new GameObject("OmniSpawn_" + e.key);
                    // The wrapper carries the position and rotation. The copy sits at the inner
                    // child's origin with no local rotation.
                    wrapper.transform.SetPositionAndRotation(pos, rot);
                    inner = new GameObject("OmniSpawnInner").transform;
                    inner.SetParent(wrapper.transform, false);
                    go = UnityEngine.Object.Instantiate(e.prefab, inner);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    go = UnityEngine.Object.Instantiate(e.prefab, pos, rot);
                }
            }
            finally
            {
                if (wasActive) e.prefab.SetActive(true);
            }

            // Reusing the prefab name drops the "(Clone)" suffix that Instantiate adds.
            go.name = e.prefab.name;
            // The copy is activated only now, after it has been placed.
            go.SetActive(true);

            if (wrapper != null)
            {
                // The wrapper is recorded so undo removes the whole group. The copy is recorded
                // too when activation has moved it out from under the inner child.
                spawned.Add(wrapper);
                if (go != null && go.transform.parent != inner)
                    spawned.Add(go);
            }
            else
            {
                spawned.Add(go);
            }

            if (pushOutOfSurface && go != null)
            {
                // Syncs transforms first so collider bounds reflect the new placement before they
                // are read.
                Physics.SyncTransforms();
                Bounds? b = GetBounds(go);
                if (b.HasValue)
                {
                    Vector3 ext = b.Value.extents;
                    // radius is the box's half-size along the normal, and along is how far the
                    // centre already sits out from the hit point. With extents (1, 0.5, 1), an up
                    // normal and the centre at the hit point, push = 0.5 − 0 + 0.02 = 0.52.
                    float radius = Mathf.Abs(ext.x * normal.x) + Mathf.Abs(ext.y * normal.y) + Mathf.Abs(ext.z * normal.z);
                    float along = Vector3.Dot(b.Value.center - pos, normal);

                    // Capped, so spawning against a cliff face can't shoot it into space.
                    float push = Mathf.Clamp(radius - along, 0f, 6f) + 0.02f;
                    // Moves the root, so an embedded spawn's wrapper moves with it.
                    go.transform.root.position += normal * push;
                }
            }

            return go;
        }

        /// <summary>
        /// Merges the bounds of enabled, non-trigger colliders. If there are none, it merges
        /// enabled renderers instead, and returns null when neither exists.
        /// </summary>
        private static Bounds? GetBounds(GameObject g)
        {
            Bounds? b = null;
            foreach (Collider c in g.GetComponentsInChildren<Collider>())
            {
                if (c.isTrigger || !c.enabled) continue;
                if (b == null) b = c.bounds;
                else { Bounds bb = b.Value; bb.Encapsulate(c.bounds); b = bb; }
            }
            if (b == null)
            {
                foreach (Renderer r in g.GetComponentsInChildren<Renderer>())
                {
                    if (!r.enabled) continue;
                    if (b == null) b = r.bounds;
                    else { Bounds bb = b.Value; bb.Encapsulate(r.bounds); b = bb; }
                }
            }
            return b;
        }

        /// <summary>Duplicate something already in the world.</summary>
        public static GameObject Clone(GameObject source, Vector3 pos)
        {
            // The copy keeps the source's rotation, is activated if inactive and is recorded for
            // undo.
            GameObject go = UnityEngine.Object.Instantiate(source, pos, source.transform.rotation);
            go.name = source.name;
            if (!go.activeSelf) go.SetActive(true);
            spawned.Add(go);
            return go;
        }

        /// <summary>
        /// Hand an item straight to the player, using the game's own
        /// AddItemToInventoryScreen.
        /// </summary>
        public static bool GiveItem(SpawnEntry e, bool last)
        {
            // Returns false and adds nothing when the entry lacks item data, or when there is no
            // inventory or player.
            if (e == null || e.item == null || e.item.itemData == null) return false;
            Inventory inv = Inventory.instance;
            if (inv == null || ENT_Player.GetPlayer() == null) return false;

            Item clone = e.item.itemData.GetClone(null, false);
            // Passes a fixed position with a random offset of at most 0.01. The last flag is
            // passed through unchanged.
            inv.AddItemToInventoryScreen(new Vector3(0f, 0f, 1f) + UnityEngine.Random.insideUnitSphere * 0.01f, clone, true, false, last);
            return true;
        }

        public static bool Undo(out string what)
        {
            // Walks from the newest entry and discards destroyed ones. It destroys the first live
            // object, reports its name and stops.
            for (int i = spawned.Count - 1; i >= 0; i--)
            {
                GameObject g = spawned[i];
                spawned.RemoveAt(i);
                if (g == null) continue;
                what = g.name;
                UnityEngine.Object.Destroy(g);
                return true;
            }
            what = null;
            return false;
        }

        /// <summary>
        /// Destroys every live recorded object, returns how many there were, then empties the list.
        /// </summary>
        public static int ClearAll()
        {
            int n = 0;
            foreach (GameObject g in spawned)
            {
                if (g == null) continue;
                UnityEngine.Object.Destroy(g);
                n++;
            }
            spawned.Clear();
            return n;
        }
    }
}
