/*
 * Draws a translucent copy of an entity's captured sprites at a world position as a placement
 * preview. Show looks up the snapshot by resource path, rebuilds the GameObject hierarchy only
 * when the snapshot instance changes, then moves it and tints each renderer by whether placement
 * is allowed. Rebuild recreates the nodes in snapshot order and adds one SpriteRenderer per part,
 * using material copies cached per source material. Destroy removes the hierarchy and those
 * copies, and a snapshot that once threw is refused until the next Destroy clears the record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

internal sealed class UeiEntityGhost
{
    private GameObject _root;
    private SpriteRenderer[] _renderers = Array.Empty<SpriteRenderer>();
    /// <summary>
    /// Maps each source material to the preview copy made from it, so parts sharing one material
    /// also share one copy.
    /// </summary>
    private readonly Dictionary<Material, Material> _materials = new Dictionary<Material, Material>();
    private UeiEntityVisuals.Snapshot _snapshot;
    /// <summary>
    /// Snapshot whose build or update threw; compared by reference so Show refuses it cheaply
    /// instead of throwing again every frame.
    /// </summary>
    private UeiEntityVisuals.Snapshot _failedSnapshot;

    internal bool Show(string resourcePath, Vector2 position, bool canPlace)
    {
        UeiEntityVisuals.Snapshot snapshot;
        if (!UeiWorldSpawning.IsFinite(position.x) || !UeiWorldSpawning.IsFinite(position.y) ||
            !UeiEntities.TryGetVisuals(resourcePath, out snapshot))
        {
            Hide();
            return false;
        }
        if (ReferenceEquals(_failedSnapshot, snapshot))
        {
            Hide();
            return false;
        }

        try
        {
            // Snapshots are compared by reference, so a different snapshot instance forces a
            // rebuild even if its contents match.
            if (_root == null || !ReferenceEquals(_snapshot, snapshot))
            {
                Rebuild(snapshot);
            }

            _root.transform.position = new Vector3(position.x, position.y, 0f);
            for (int index = 0; index < _renderers.Length; index++)
            {
                // Renderer i belongs to part i because Rebuild fills _renderers in part order.
                // Example: a part with alpha 1 shows at 0.45 when placeable and at 0.2 when not.
                Color color = snapshot.Parts[index].Color;
                color.a *= canPlace ? 0.45f : 0.2f;
                _renderers[index].color = color;
            }

            _root.SetActive(true);
            return true;
        }
        catch (Exception exception)
        {
            // Destroy also clears _failedSnapshot, so it has to run before the failed snapshot is
            // recorded.
            Destroy();
            _failedSnapshot = snapshot;
            UeiPlugin.LogWarning("UEI visual preview unavailable: " + resourcePath + ": " + exception.Message);
            return false;
        }
    }

    internal void Hide()
    {
        if (_root != null)
        {
            _root.SetActive(false);
        }
    }

    internal void Destroy()
    {
        Hide();
        if (_root != null)
        {
            UnityEngine.Object.Destroy(_root);
        }
        // Only the preview copies are destroyed; the shared materials stay untouched.
        foreach (Material material in _materials.Values)
        {
            if (material != null)
            {
                UnityEngine.Object.Destroy(material);
            }
        }
        _materials.Clear();
        _root = null;
        _snapshot = null;
        _failedSnapshot = null;
        _renderers = Array.Empty<SpriteRenderer>();
    }

    private void Rebuild(UeiEntityVisuals.Snapshot snapshot)
    {
        // Removes any previous ghost, its material copies and the failed marker before building
        // the new one.
        Destroy();

        _root = new GameObject("UEI.EntityGhost");
        // Kept inactive while it is built; Show activates it only after positioning and tinting.
        _root.SetActive(false);
        SortingGroup rootSorting = _root.AddComponent<SortingGroup>();
        int overlaySortingLayer = 0;
        // Picks the layer with the greatest sorting value, which renders on top, and pairs it with
        // the highest order so the ghost draws over the scene.
        int highestSortingLayer = int.MinValue;
        // Use the top sorting layer at preview time.
        foreach (SortingLayer layer in SortingLayer.layers)
        {
            if (layer.value > highestSortingLayer)
            {
                highestSortingLayer = layer.value;
                overlaySortingLayer = layer.id;
            }
        }
        rootSorting.sortingLayerID = overlaySortingLayer;
        rootSorting.sortingOrder = short.MaxValue;
        // Relies on every node's Parent index being lower than its own, which AddNode in
        // UeiEntityVisuals ensures by adding parents first; -1 means the node hangs off the ghost
        // root.
        Transform[] nodeTransforms = new Transform[snapshot.Nodes.Length];
        for (int index = 0; index < nodeTransforms.Length; index++)
        {
            UeiEntityVisuals.Node node = snapshot.Nodes[index];
            GameObject child = new GameObject("Visual." + index);
            child.layer = node.Layer;
            // worldPositionStays is false so the local position, rotation and scale set next are
            // taken as captured.
            child.transform.SetParent(node.Parent < 0 ? _root.transform : nodeTransforms[node.Parent], false);
            child.transform.localPosition = node.Position;
            child.transform.localRotation = node.Rotation;
            child.transform.localScale = node.Scale;
            if (node.SortingGroup)
            {
                SortingGroup sorting = child.AddComponent<SortingGroup>();
                sorting.sortingLayerID = node.SortingLayer;
                sorting.sortingOrder = node.SortingOrder;
                sorting.sortAtRoot = false;
            }
            nodeTransforms[index] = child.transform;
        }

        _renderers = new SpriteRenderer[snapshot.Parts.Length];
        for (int index = 0; index < _renderers.Length; index++)
        {
            UeiEntityVisuals.Part part = snapshot.Parts[index];
            // Part.Node indexes nodeTransforms, so the renderer lands on the node rebuilt from the
            // transform it was captured from.
            SpriteRenderer renderer = nodeTransforms[part.Node].gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = part.Sprite;
            renderer.flipX = part.FlipX;
            renderer.flipY = part.FlipY;
            renderer.drawMode = part.DrawMode;
            renderer.size = part.Size;
            renderer.tileMode = part.TileMode;
            renderer.adaptiveModeThreshold = part.AdaptiveThreshold;
            renderer.spriteSortPoint = part.SortPoint;
            // Sprite mask interaction is turned off so the ghost is not clipped by masks in the
            // scene.
            renderer.maskInteraction = SpriteMaskInteraction.None;
            renderer.sortingLayerID = part.SortingLayer;
            renderer.sortingOrder = part.SortingOrder;

            if (part.Material != null)
            {
                Material preview;
                if (!_materials.TryGetValue(part.Material, out preview))
                {
                    // The preview renders with a copy, so tinting or destroying it never touches
                    // the source material; Destroy frees these copies.
                    preview = new Material(part.Material);
                    _materials.Add(part.Material, preview);
                }
                renderer.sharedMaterial = preview;
            }
            _renderers[index] = renderer;
        }

        // Recorded only after a full build; Show compares against it to decide whether to rebuild.
        _snapshot = snapshot;
    }
}
