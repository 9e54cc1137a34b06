/*
 * Plays a sprite-sheet animation on this object's renderer by stepping through a grid of _uvTieX
 * by _uvTieY tiles at _fps frames per second. It writes the main texture's offset and scale only
 * when the frame index changes. When _flipTime is nonzero, it can randomly mirror the tile on
 * either axis. Start caches the tile size and renderer, and disables the component if there is no
 * renderer.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class AnimatedTextureUVs : MonoBehaviour
{
    public int _uvTieX = 1;
    public int _uvTieY = 1;
    public int _fps = 15;
    public float _flipTime;
    private float timeSinceFlip;
    private int flipH = 1;
    private int flipV = 1;

    private Vector2 _size;
    private Renderer _myRenderer;

    // last tick's frame index
    private int _lastIndex = -1;

    void Start()
    {
        // Size of one tile in UV units, e.g. a 4x2 grid gives 0.25 by 0.5.
        _size = new Vector2(1.0f / _uvTieX, 1.0f / _uvTieY);
        _myRenderer = GetComponent<Renderer>();
        if (_myRenderer == null)
            enabled = false;
    }

    void Update()
    {
        // Frame from time since level load, wrapped to the tile count, e.g. 4x2 tiles at 15 fps at
        // 1.0s gives 15 % 8 = 7.
        int index = (int)(Time.timeSinceLevelLoad * _fps) % (_uvTieX * _uvTieY);
        timeSinceFlip += Time.deltaTime;

        if (index != _lastIndex)
        {
            int u = index % _uvTieX;
            int v = index / _uvTieX;

            // UV origin is bottom-left, so rows count down from the top: in a 4x2 grid, index 7
            // gives u=3, v=1 and offset (0.75, 0).
            Vector2 offset = new Vector2(u*_size.x, (1.0f - _size.y - v*_size.y));

            // A _flipTime of 0 turns flipping off, and the timer is only checked on frame changes.
            if (_flipTime != 0 && timeSinceFlip >= _flipTime)
            {
                if(UnityEngine.Random.Range(0, 2) == 0) flipH *= -1;
                if(UnityEngine.Random.Range(0, 2) == 0) flipV *= -1;
                
                timeSinceFlip = 0;
            }

            // A negative scale mirrors the tile on that axis, so the offset moves to the tile's
            // far edge to keep sampling the same cell.
            Vector2 scale = new Vector2(_size.x * flipH, _size.y * flipV);
            if (flipH < 0) offset.x += _size.x;
            if (flipV < 0) offset.y += _size.y;

            _myRenderer.material.SetTextureOffset("_MainTex", offset);
            _myRenderer.material.SetTextureScale("_MainTex", scale);

            _lastIndex = index;
        }
    }
}
