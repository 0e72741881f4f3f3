/*
 * Lazily builds one shared 16x16 placeholder sprite, a checkerboard of four 8-pixel dark and
 * magenta squares, and keeps it until Release destroys the sprite and its texture.
 */
using UnityEngine;

internal static class UeiMissingIcon
{
    private static Sprite _sprite;
    private static Texture2D _texture;

    internal static Sprite Sprite
    {
        get
        {
            if (_sprite != null)
            {
                return _sprite;
            }

            _texture = new Texture2D(16, 16, TextureFormat.RGBA32, false)
            {
                name = "UEI.MissingIcon",
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                hideFlags = HideFlags.HideAndDontSave
            };

            Color dark = new Color(0f, 0f, 0f, 1f);
            Color magenta = new Color(0.97f, 0f, 0.97f, 1f);
            Color[] pixels = new Color[16 * 16];
            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    // Quadrant parity picks the colour: x=3,y=3 gives 0 (dark), x=10,y=3 gives 1
                    // (magenta).
                    pixels[(y * 16) + x] = (((x / 8) + (y / 8)) & 1) == 0
                        ? dark
                        : magenta;
                }
            }
            _texture.SetPixels(pixels);
            // makeNoLongerReadable true frees the CPU copy after upload, so pixels cannot be read
            // back.
            _texture.Apply(false, true);

            // 16 pixels per unit makes the sprite one world unit wide, pivoted at its center.
            _sprite = Sprite.Create(
                _texture,
                new Rect(0f, 0f, 16f, 16f),
                new Vector2(0.5f, 0.5f),
                16f,
                0u,
                SpriteMeshType.FullRect
            );
            _sprite.name = "UEI.MissingIcon";
            _sprite.hideFlags = HideFlags.HideAndDontSave;
            return _sprite;
        }
    }

    internal static void Release()
    {
        if (_sprite != null)
        {
            Object.Destroy(_sprite);
        }
        if (_texture != null)
        {
            Object.Destroy(_texture);
        }
        // Nulling lets the next Sprite access rebuild.
        _sprite = null;
        _texture = null;
    }
}
