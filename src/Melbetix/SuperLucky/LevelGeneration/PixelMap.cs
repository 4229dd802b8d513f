/*
 * Wraps a point-filtered RGBA32 texture as a 2D grid for laying out levels. Callers set pixels,
 * draw lines and fill rotated rectangles, test areas for occupancy by alpha, and then call Apply
 * to upload the changes. Every read and write goes through IsInBounds. Coordinates outside the
 * texture, or a missing texture, are ignored on write and read as a fully transparent colour.
 * Dispose destroys the texture.
 */
using Melbetix.Unity.Debug;
using Melbetix.Unity.Extensions;
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class PixelMap : IDisposable
    {
        private Texture2D _texture;

        public PixelMap(int width, int height)
        {
            _texture = new Texture2D(width, height, TextureFormat.RGBA32, false, false);
            // Point filtering with no anisotropy keeps each cell a hard-edged square when the
            // texture is shown.
            _texture.filterMode = FilterMode.Point;
            _texture.anisoLevel = 0;
        }

        public Texture2D Texture => _texture;

        public int Width => _texture != null ? _texture.width : 0;

        public int Height => _texture != null ? _texture.height : 0;

        public bool IsValid => _texture != null;

        public void Dispose()
        {
            try
            {
                if (_texture != null)
                {
                    UnityEngine.Object.Destroy(_texture);
                }
            }
            catch (Exception e)
            {
                DebugMelbetix.LogException(e);
            }
        }

        public bool IsInBounds(int x, int y)
        {
            if (_texture == null)
            {
                return false;
            }

            if (x < 0 || y < 0 || x >= _texture.width || y >= _texture.height)
            {
                return false;
            }

            return true;
        }

        public Color32 GetPixel(int x, int y)
        {
            if (!IsInBounds(x, y))
            {
                // An out-of-range read returns the default Color32, whose alpha is 0, so
                // IsSquareEmpty counts off-map cells as empty.
                return new Color32();
            }

            return _texture.GetPixel(x, y);
        }

        public bool SetPixel(int x, int y, Color32 color)
        {
            if (!IsInBounds(x, y))
            {
                return false;
            }

            // This changes only the CPU-side copy; the GPU sees it after Apply.
            _texture.SetPixel(x, y, color);

            return true;
        }

        public void Apply()
        {
            if (_texture != null)
            {
                _texture.Apply();
            }
        }

        public void DrawLine(int startx, int starty, int endx, int endy, Color32 color)
        {
            var deltax = endx - startx;
            var deltay = endy - starty;
            var length = Mathf.Sqrt(deltax * deltax + deltay * deltay);

            // Takes one sample per unit of length plus the end point. From (0,0) to (3,4) the
            // length is 5, giving 6 samples at t = 0, 0.2, …, 1, which round to (0,0), (1,1),
            // (1,2), (2,2), (2,3), (3,4). Equal endpoints give a single sample at the start.
            var steps = Mathf.CeilToInt(length) + 1;

            for (var i = 0; i < steps; i++)
            {
                var lerp = steps > 1 ? i / (steps - 1f) : 0f;
                var x = deltax * lerp + startx;
                var y = deltay * lerp + starty;

                SetPixel(Mathf.RoundToInt(x), Mathf.RoundToInt(y), color);
            }
        }

        public bool IsSquareEmpty(int startx, int starty, int sizex, int sizey)
        {
            for (var x = startx; x < startx + sizex; x++)
            {
                for (var y = starty; y < starty + sizey; y++)
                {
                    if (GetPixel(x, y).a > 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public void FillCube(Vector3 cubeOrigin, Vector3 cubeSize, Quaternion cubeRotation, Color32 color)
        {
            var min = Vector3.zero;
            var max = Vector3.zero;

            // The four corners at plus or minus the full size, once rotated, span an axis-aligned
            // box around the origin. That box encloses the half-size footprint tested below, so no
            // covered pixel is missed.
            var test = cubeRotation * new Vector3(cubeSize.x, 0, cubeSize.z);

            min = Vector3.Min(test, min);
            max = Vector3.Max(test, max);

            test = cubeRotation * new Vector3(-cubeSize.x, 0, cubeSize.z);

            min = Vector3.Min(test, min);
            max = Vector3.Max(test, max);

            test = cubeRotation * new Vector3(cubeSize.x, 0, -cubeSize.z);

            min = Vector3.Min(test, min);
            max = Vector3.Max(test, max);

            test = cubeRotation * new Vector3(-cubeSize.x, 0, -cubeSize.z);

            min = Vector3.Min(test, min);
            max = Vector3.Max(test, max);

            var inverse = Quaternion.Inverse(cubeRotation);

            min += cubeOrigin;
            max += cubeOrigin;

            min = min.Rounded();
            max = max.Rounded();

            var halfSize = cubeSize * 0.5f;
            
            // Texture x follows world x and texture y follows world z. Each pixel in the rounded
            // box is rotated back into the rectangle's local frame and filled only when it lies
            // strictly inside the half extents on both axes.
            for (var x = (int)min.x; x <= (int)max.x; x++)
            {
                for (var y = (int)min.z; y <= (int)max.z; y++)
                {
                    var pos = cubeOrigin - new Vector3(x, 0, y);

                    pos = inverse * pos;

                    if (Mathf.Abs(pos.x) < halfSize.x && Mathf.Abs(pos.z) < halfSize.z)
                    {
                        SetPixel(x, y, color);
                    }
                }
            }
        }
    }
}
