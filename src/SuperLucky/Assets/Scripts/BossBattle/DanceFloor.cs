/*
 * Builds a grid of floor tiles for the dance party minigame and drives their colours, flashes and
 * damage. Start spawns the tiles once, centred under this object, and keeps them in a flat array
 * that every other method reaches through GetTile. Randomize picks a random origin for the safe
 * rectangle and clears all danger. Later calls then work from that shared state: PlaceSafeZone
 * nudges the origin and marks every tile outside the rectangle dangerous, PlaceDiscoballSpace
 * marks one tile, and FlashWarning and DoDamagePulse act on whatever IsDangerous flags the last
 * placement left.
 */
using Melbetix.SuperLucky.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace MelbeTix.Superlucky.Gameplay.BossBattle
{
    // For the dance party minigame, do all the provisioning of floor tiles
    public class DanceFloor : MonoBehaviour
    {
        private const int _maxSafeZoneOffsetX = 5;
        private const int _maxSafeZoneOffsetY = 5;

        private const int _minSafeZoneOffsetX = 3;
        private const int _minSafeZoneOffsetY = 3;

        /// <summary>
        /// Grid coordinate pair used for safe-zone origins; Contains compares these by value, so
        /// matching X and Y is enough.
        /// </summary>
        [Serializable]
        private struct Tile
        {
            public int X;
            public int Y;
        }

        [SerializeField]
        private Vector2 _tileSpacing = Vector2.one;
        [SerializeField]
        private EffectData _splodeEffect;
        [SerializeField]
        private EffectData _safeEffect;
        [SerializeField]
        private Color _safeColor = Color.blue;
        [SerializeField]
        private Color _damageColor = Color.red;
        [SerializeField]
        private Color _warningColor = Color.red;
        [SerializeField]
        private GameObject _tilePrefab;
        [SerializeField]
        private int _floorWidth = 5;
        [SerializeField]
        private int _floorHeight = 4;
        [SerializeField]
        private Vector2 _discoBallCoordinates;
        [SerializeField]
        private List<Color> _randomizeColors = new List<Color>();

        /// <summary>
        /// Size of the safe rectangle in tiles; SetSafeWidth and SetSafeHeight can change it at
        /// runtime, and the new size applies from the next Randomize or PlaceSafeZone.
        /// </summary>
        [SerializeField]
        private int _safeWidth = 2;
        [SerializeField]
        private int _safeHeight = 2;
        [SerializeField]
        [Tooltip("Optionally, disable these tiles as safe tiles if our safe zone is one single tile (e.g. enemy spawn destinations)")]
        private Tile[] _disableSingleSafeTiles;

        
        /// <summary>
        /// Lower-left grid corner of the safe rectangle; Randomize sets it and PlaceSafeZone shifts
        /// it from its last value.
        /// </summary>
        private int _safeX;
        private int _safeY;
        /// <summary>
        /// Grid size captured in Start when the array is built, so indexing keeps matching the
        /// array even if the serialized size changes later.
        /// </summary>
        private int _width;
        private int _height;

        /// <summary>
        /// Row-major tile storage, null until Start succeeds; every public method tolerates null by
        /// doing nothing.
        /// </summary>
        private DanceFloorTile[] _tiles;

        private DanceFloorTile GetTile(int x, int y)
        {
            // Out-of-range coordinates or an unbuilt grid give null instead of an index error,
            // which is why callers skip null tiles.
            if (_tiles == null ||
                x < 0 || y < 0 ||
                x >= _width || y >= _height)
            {
                return null;
            }

            // Row-major index, e.g. width 5 and (2,3) gives 3*5+2 = 17.
            return _tiles[y * _width + x];
        }

        private void SetTile(int x, int y, DanceFloorTile tile)
        {
            if (_tiles == null ||
                x < 0 || y < 0 ||
                x >= _width || y >= _height)
            {
                return;
            }

            _tiles[y * _width + x] = tile;
        }

        void Start()
        {
            _width = _floorWidth;
            _height = _floorHeight;
            // Returning early leaves _tiles null, which turns every later call into a no-op.
            if (_tilePrefab == null)
            {
                DebugMelbetix.LogErrorFormat("NULL dance floor tile prefab on {0}!", name);
                return;
            }
            if (_tilePrefab.GetComponent<DanceFloorTile>() == null)
            {
                DebugMelbetix.LogErrorFormat("NULL DanceFloorTile component on tile prefab {0} for {1}!",
                    _tilePrefab.name,
                    name);
                return;
            }

            _tiles = new DanceFloorTile[_width * _height];
            for(int i = 0; i < _width; ++i)
            {
                for(int j = 0; j < _height; ++j)
                {
                    var tileObj = Instantiate(_tilePrefab, Vector3.zero, Quaternion.identity);
                    tileObj.transform.SetParent(transform, false);
                    // Centres the grid on this object: with width 5 column 0 sits at -2 and column
                    // 4 at +2 spacings, and with width 4 column 0 sits at -1.5.
                    tileObj.transform.localPosition =
                        new Vector3((i - _width * 0.5f + 0.5f) * _tileSpacing.x,
                        0f,
                        (j - _height * 0.5f + 0.5f) * _tileSpacing.y);
                    var tile = tileObj.GetComponent<DanceFloorTile>();
                    SetTile(i, j, tile);
                }
            }
            // Gives the fresh grid a starting safe origin and colours before any placement call.
            Randomize();
        }

        void OnDrawGizmos()
        {
            // Draws the layout from the serialized size so the grid shows in the editor before
            // Start has run.
            Gizmos.matrix = transform.localToWorldMatrix;
            var tileSize = new Vector3(_tileSpacing.x, 0f, _tileSpacing.y);
            for (int x = 0; x < _floorWidth; ++x)
            {
                for (int y = 0; y < _floorHeight; ++y)
                {
                    Gizmos.DrawWireCube(
                        new Vector3((x - _floorWidth * 0.5f + 0.5f) * _tileSpacing.x,
                        0f,
                        (y - _floorHeight * 0.5f + 0.5f) * _tileSpacing.y),
                        tileSize);
                }
            }
        }


        //
        // ANIMATION AESTHETIC TOOLS
        //
        public void Randomize()
        {
            // The safe origin is only stored; tiles are not marked safe or dangerous here apart
            // from the reset below.
            if(_tiles == null)
            {
                return;
            }

            // If we have disallowed safe tiles, and our safe zone is 1x1, loop until
            // we find an allowed safe tile.
            var rndTile = GetRandomSafeTile(0, _width - _safeWidth, 0, _height - _safeHeight);
            _safeX = rndTile.X;
            _safeY = rndTile.Y;
            for (int i = 0; i < _tiles.Length; ++i)
            {
                var tile = _tiles[i];
                if(tile == null)
                {
                    continue;
                }
                // Clears any danger left from an earlier round, so nothing hurts until a Place
                // call runs.
                tile.SetDangerous(false);
                if(_randomizeColors.Count > 0)
                {
                    tile.SetColor(_randomizeColors[UnityEngine.Random.Range(0, _randomizeColors.Count)]);
                }
            }
        }

        /// <summary>
        /// The disabled-tile list only applies to a 1x1 safe zone; any larger zone accepts every
        /// origin.
        /// </summary>
        private bool IsAllowedSafeTile(Tile tile)
        {
            return _safeWidth != 1 || _safeHeight != 1 || !_disableSingleSafeTiles.Contains(tile);
        }

        private Tile GetRandomSafeTile(int minX, int maxX, int minY, int maxY)
        {
            int retryCount = 0;
            var ret = new Tile();
            do
            {
                ret.X = UnityEngine.Random.Range(minX, maxX);
                ret.Y = UnityEngine.Random.Range(minY, maxY);

                retryCount++;
                // Stops after 100 draws so a list that blocks every candidate cannot hang the
                // game; the last rejected draw is returned anyway.
                if (retryCount >= 100)
                {
                    DebugMelbetix.LogError("_disableSingleSafeTiles misconfigured, detected infinite loop.  Choosing unsafe tile");
                    break;
                }

            } while (!IsAllowedSafeTile(ret));
            return ret;
        }

        public void Flash()
        {
            if(_tiles == null)
            {
                return;
            }
            for (int i = 0; i < _tiles.Length; ++i)
            {
                var tile = _tiles[i];
                if(tile == null)
                {
                    continue;
                }
                tile.Flash();
            }
        }

        public void FlashWarning()
        {
            if (_tiles == null)
            {
                return;
            }
            for (int i = 0; i < _tiles.Length; ++i)
            {
                var tile = _tiles[i];
                if (tile == null)
                {
                    continue;
                }
                // Depends on IsDangerous from the last PlaceSafeZone or PlaceDiscoballSpace; after
                // Randomize every tile shows the safe colour.
                tile.SetColor(tile.IsDangerous ? _warningColor : _safeColor);
                tile.Flash();
                tile.SetWarning(tile.IsDangerous);
            }
        }

        public void PlaceDiscoballSpace()
        {
            for (int x = 0; x < _width; ++x)
            {
                for (int y = 0; y < _height; ++y)
                {
                    var tile = GetTile(x, y);
                    if(tile == null)
                    {
                        continue;
                    }
                    // Rounds the serialized coordinates to a tile; if they fall outside the grid,
                    // no tile is marked dangerous.
                    var isDiscoBallSpace = x == Mathf.RoundToInt(_discoBallCoordinates.x) && y == Mathf.RoundToInt(_discoBallCoordinates.y);
                    tile.SetDangerous(isDiscoBallSpace);
                    tile.SetColor(isDiscoBallSpace ? _damageColor : _safeColor);
                }
            }
        }

        public void SetSafeWidth(int width)
        {
            _safeWidth = width;
        }

        public void SetSafeHeight(int height)
        {
            _safeHeight = height;
        }

        public void PlaceSafeZone()
        {
            // shift the safe zone +/- 1x and/or +/- 1y
            int retryCount = 0;
            // Declared outside the loop, so an axis skipped on one pass keeps whatever value an
            // earlier pass gave it.
            var shiftedSafeTile = new Tile() { X = _safeX, Y = _safeY };
            do
            {
                var canChangeX = true;
                var canChangeY = true;

                // A 1x1 zone moves along only one axis, chosen at random; larger zones try to move
                // on both.
                if (_safeWidth == 1 && _safeHeight == 1)
                {
                    if (UnityEngine.Random.value > 0.5f)
                    {
                        canChangeX = false;
                    }
                    else
                    {
                        canChangeY = false;
                    }
                }

                if (canChangeX)
                {
                    // Steps +1 only when the coin flip allows it and there is room to the right;
                    // otherwise steps -1.
                    shiftedSafeTile.X = _safeX + (UnityEngine.Random.value > 0.5f && _safeX < _width - _safeWidth ? 1 : -1);
                    if (shiftedSafeTile.X < 0)
                    {
                        // A -1 step from 0 lands on 1 instead, e.g. width 5 and safe width 2 gives
                        // Clamp(1,0,3) = 1, or 0 when the zone spans the whole width.
                        shiftedSafeTile.X = Mathf.Clamp(1, 0, _width - _safeWidth);
                    }
                }

                if (canChangeY)
                {
                    shiftedSafeTile.Y = _safeY + (UnityEngine.Random.value > 0.5f && _safeY < _height - _safeHeight ? 1 : -1);
                    if (shiftedSafeTile.Y < 0)
                    {
                        shiftedSafeTile.Y = Mathf.Clamp(1, 0, _height - _safeHeight);
                    }
                }

                retryCount++;
                // Same 100-try limit as GetRandomSafeTile; on giving up, the last shifted origin
                // is used even if it is disallowed.
                if (retryCount >= 100)
                {
                    DebugMelbetix.LogError("shiftedSafeTile could not be selected, please check _disableSingleSafeTiles congiuration.  Choosing unsafe tile");
                    break;
                }

            } while (!IsAllowedSafeTile(shiftedSafeTile));

            _safeX = shiftedSafeTile.X;
            _safeY = shiftedSafeTile.Y;

            // prefer the safe space not collide with the disco ball space
            var overflowsDiscoball = _discoBallCoordinates.x >= _safeX &&
                _discoBallCoordinates.x < _safeX + _safeWidth &&
                _discoBallCoordinates.y >= _safeY &&
                _discoBallCoordinates.y < _safeY + _safeHeight;
            if(overflowsDiscoball)
            {
                // Moves only X, to either side of the ball, e.g. ball x 2 with safe width 2 gives
                // 3, or round(2-2-1) = -1, which the clamp raises to 0.
                _safeX = UnityEngine.Random.value >= 0.5f ?
                    Mathf.RoundToInt(_discoBallCoordinates.x) + 1 :
                    Mathf.RoundToInt(_discoBallCoordinates.x - _safeWidth - 1);
                // Keeps the whole rectangle on the grid; with width 5 and safe width 2 the origin
                // stays within 0..3.
                _safeX = Mathf.Clamp(_safeX, 0, _width - _safeWidth);
            }

            for (int x = 0; x < _width; ++x)
            {
                for (int y = 0; y < _height; ++y)
                {
                    var tile = GetTile(x, y);
                    if (tile == null) continue;
                    // Every tile outside the rectangle becomes dangerous, so this replaces any
                    // disco ball marking from before.
                    var safe = x >= _safeX && x < _safeX + _safeWidth && y >= _safeY && y < _safeY + _safeHeight;
                    tile.SetDangerous(!safe);
                    tile.SetColor(safe ? _safeColor : _damageColor);
                }
            }
        }

        public void DoDamagePulse()
        {
            if(_tiles == null)
            {
                return;
            }
            for (int x = 0; x < _width; ++x)
            {
                for (int y = 0; y < _height; ++y)
                {
                    var tile = GetTile(x, y);
                    if(tile == null)
                    {
                        continue;
                    }
                    // Only tiles flagged by the last placement call get a damage volume; nothing
                    // here turns volumes off again.
                    if (tile.IsDangerous)
                    {
                        tile.EnableDamageVolume();
                    }
                }
            }
        }
    }
}
