/*
 * Defines the shapes tile-map JSON is read into: a map with its size, layers of tile numbers,
 * tileset references and level properties; separate tileset files holding per-tile properties
 * keyed by string; tile data entries; and layout rows and placed objects with a row and column.
 */
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Data
{
    // --------------------------------------------
    // TILED TILE PROPERTIES
    // -------------------------------------------- 
    public class TiledTileProperties
    {
        public int castleLevel;
        public string objectId;
        public string tileId;
        public bool isFiller;
        public int slot;
    }

    // --------------------------------------------
    // TILESET - DEFINED AS ITS OWN SEPARATE FILE
    // CANNOT HAVE THE "LOCATIONS" ROOT
    // -------------------------------------------- 
    public class TileSetTileData
    {

    }

    public class TiledTileSetData
    {

        public string name;
        public int tilecount;
        /// <summary>
        /// TileSetTileData has no fields, so reading tiles keeps only the keys, and per-tile values
        /// are held in tileproperties.
        /// </summary>
        public Dictionary<string, TileSetTileData> tiles;
        public Dictionary<string, TiledTileProperties> tileproperties;
    }

    // --------------------------------------------
    // TILED TILE LAYER
    // -------------------------------------------- 
    public class TiledLayer
    {
        /// <summary>
        /// A flat list, with width and height stored next to it. Nothing here checks that the count
        /// equals width times height.
        /// </summary>
        public List<int> data;
        public int width;
        public int height;
        public string name;
    }

    // --------------------------------------------
    // TILEMAP TILESET
    // -------------------------------------------- 
    public class TileMapTileSet
    {
        public int firstgid;
        public string source;
    }

    // --------------------------------------------
    // TILEMAP PROPERTIES
    // -------------------------------------------- 
    public class TileMapProperties
    {
        public int levelNum;
        public string abTestVariantKey;
    }

    // --------------------------------------------
    // TILED TILEMAP
    // -------------------------------------------- 
    public class TiledTileMap
    {
        public int width;
        public int height;
        public List<TiledLayer> layers;
        public List<TileMapTileSet> tilesets;
        public TileMapProperties properties;
    }

    // --------------------------------------------
    // TILESET DATA
    // -------------------------------------------- 
    public class TileDataVO
    {
        public int id;
        public int deadLevel;
        public float deadHP;
        public string prefabPath;
        public string landHealFX;
        public string onHealAudioAction;
        public List<string> stateVariant;
    }

    public class TilesetDataRoot
    {
        public List<TileDataVO> root;
    }

    // --------------------------------------------
    // LAYOUT DATA
    // -------------------------------------------- 
    public class LayoutRow
    {
        /// <summary>
        /// Wrapping the list in an object means each layout row is read from an object with a "row"
        /// array.
        /// </summary>
        public List<int> row;
    }

    public class MapObject
    {
        public string id;
        public int row;
        public int col;
    }


}
