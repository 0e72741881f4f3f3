/*
 * Captures a prefab's visible sprites as plain data: a flat list of transform nodes with parent
 * indices, and a list of parts, one per enabled SpriteRenderer that is locally active and has a
 * sprite. Capture walks every renderer, swaps trader head and eye sprites for the first entry of
 * their sprite arrays, and registers each renderer's transform through AddNode, which adds
 * ancestors up to the prefab root first. The result is Snapshot.Empty when no part qualifies, and
 * UeiEntityGhost rebuilds a hierarchy from the returned node and part arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
internal static class UeiEntityVisuals
{
    /// <summary>
    /// Shared scratch list, emptied before and after each capture, so two captures must not
    /// overlap.
    /// </summary>
    private static readonly List<SpriteRenderer> Renderers = new List<SpriteRenderer>();

    internal static Snapshot Capture(GameObject prefab, TraderScript trader)
    {
        Renderers.Clear();
        try
        {
            prefab.GetComponentsInChildren(true, Renderers);
            NodeState state;
            state.nodes = new List<Node>();
            List<Part> parts = new List<Part>();
            state.indices = new Dictionary<Transform, int>();
            state.root = prefab.transform;
            foreach (SpriteRenderer renderer in Renderers)
            {
                if (renderer == null || !renderer.enabled)
                {
                    continue;
                }
                bool active = true;
                // Checks activeSelf from the renderer up to but not including the root, so the
                // prefab root's own active flag is ignored.
                for (Transform transform = renderer.transform; transform != state.root && transform != null;
                     transform = transform.parent)
                {
                    if (!transform.gameObject.activeSelf)
                    {
                        active = false;
                        break;
                    }
                }
                Sprite sprite = renderer.sprite;
                // The head override is applied before the eye override, so a renderer that is both
                // ends up with the eye sprite.
                if (trader != null && ReferenceEquals(renderer, trader.headRender) &&
                    trader.headSprites != null && trader.headSprites.Length > 0)
                {
                    sprite = trader.headSprites[0];
                }
                if (trader != null && ReferenceEquals(renderer, trader.eyes) &&
                    trader.eyeSprites != null && trader.eyeSprites.Length > 0)
                {
                    sprite = trader.eyeSprites[0];
                }
                // These checks run after the overrides, so a renderer with no sprite of its own is
                // kept when a trader override supplies one.
                if (!active || sprite == null)
                {
                    continue;
                }
                parts.Add(new Part
                {
                    Node = AddNode(renderer.transform, ref state),
                    Sprite = sprite,
                    Material = renderer.sharedMaterial,
                    Color = renderer.color,
                    FlipX = renderer.flipX,
                    FlipY = renderer.flipY,
                    DrawMode = renderer.drawMode,
                    Size = renderer.size,
                    TileMode = renderer.tileMode,
                    AdaptiveThreshold = renderer.adaptiveModeThreshold,
                    SortPoint = renderer.spriteSortPoint,
                    SortingLayer = renderer.sortingLayerID,
                    SortingOrder = renderer.sortingOrder
                });
            }
            // Nodes exist only for transforms that carry a part or are ancestors of one.
            return parts.Count == 0 ? Snapshot.Empty : new Snapshot(state.nodes.ToArray(), parts.ToArray());
        }
        finally
        {
            Renderers.Clear();
        }
    }

    private static int AddNode(Transform transform, ref NodeState state)
    {
        int result;
        if (state.indices.TryGetValue(transform, out result))
        {
            return result;
        }
        // Never assume sibling order. A parent may be discovered later, so
        // resolve it recursively before this node gets its local transform.
        Transform root = state.root;
        // Parents are added first, so each Parent index is lower than the node's own. Example: the
        // first renderer on Root/Body/Head gives Root 0 with parent -1, Body 1 with parent 0, Head
        // 2 with parent 1. A non-root transform with no parent is attached to the root.
        int parent = transform == root
            ? -1
            : AddNode(transform.parent != null ? transform.parent : root, ref state);
        SortingGroup sorting = transform.GetComponent<SortingGroup>();
        result = state.nodes.Count;
        state.indices.Add(transform, result);
        // The root's own position and rotation are replaced by zero and identity so the ghost sits
        // exactly on the placement point, while its scale is kept.
        state.nodes.Add(new Node
        {
            Parent = parent,
            Position = transform == root ? Vector3.zero : transform.localPosition,
            Rotation = transform == root ? Quaternion.identity : transform.localRotation,
            Scale = transform.localScale,
            Layer = transform.gameObject.layer,
            SortingGroup = sorting != null && sorting.enabled,
            SortingLayer = sorting != null ? sorting.sortingLayerID : 0,
            SortingOrder = sorting != null ? sorting.sortingOrder : 0,
            SortAtRoot = sorting != null && sorting.sortAtRoot
        });
        return result;
    }

    /// <summary>
    /// Parent indexes Snapshot.Nodes, with -1 for the root; the sorting fields are meaningful only
    /// when SortingGroup is true.
    /// </summary>
    internal sealed class Node
    {
        internal int Parent;
        internal Vector3 Position;
        internal Quaternion Rotation;
        internal Vector3 Scale;
        internal int Layer;
        internal bool SortingGroup, SortAtRoot;
        internal int SortingLayer, SortingOrder;
    }

    /// <summary>
    /// Node indexes Snapshot.Nodes, and Material is the renderer's shared material as found, not a
    /// copy.
    /// </summary>
    internal sealed class Part
    {
        internal int Node;
        internal Sprite Sprite;
        internal Material Material;
        internal Color Color;
        internal bool FlipX, FlipY;
        internal SpriteDrawMode DrawMode;
        internal Vector2 Size;
        internal SpriteTileMode TileMode;
        internal float AdaptiveThreshold;
        internal SpriteSortPoint SortPoint;
        internal int SortingLayer, SortingOrder;
    }

    /// <summary>
    /// Empty is one shared instance; callers test Parts.Length rather than comparing against it.
    /// </summary>
    internal sealed class Snapshot
    {
        internal static readonly Snapshot Empty = new Snapshot(Array.Empty<Node>(), Array.Empty<Part>());
        internal readonly Node[] Nodes;
        internal readonly Part[] Parts;

        internal Snapshot(Node[] nodes, Part[] parts)
        {
            Nodes = nodes;
            Parts = parts;
        }
    }

    /// <summary>
    /// Its fields are references, so the recursion in AddNode fills the same lookup and node list.
    /// </summary>
    private struct NodeState
    {
        public Dictionary<Transform, int> indices;
        public Transform root;
        public List<Node> nodes;
    }
}
