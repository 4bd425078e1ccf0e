/*
 * Loads Tiled level maps and the tilesets they reference through a shared DataProvider, then
 * answers grid queries about them: tile IDs, object IDs, castle levels, slot numbers and their
 * positions. Awake picks the level directory, which may be an A/B test variant folder, and then
 * calls InitTileMapData. That method loads every map and fills a firstgid-keyed tileset cache.
 * Every query method finds the map by level number, turns a row and column into an index into a
 * layer's flat data array, and resolves the global tile ID to per-tile properties through the
 * cached tilesets.
 */
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Helpers;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using BrataRen.Framework.Services;

namespace BrataRen.MergeKingdom.Managers
{
    public class TiledDataManager : IService
    {
        /// <summary>
        /// Backing field for the lazy dataProvider property; because it is public, it can be
        /// assigned before first use instead of being looked up through the ServiceLocator.
        /// </summary>
        public DataProvider _dataProvider;
        public const string TILESET_DATA_DIR = "Tilesets";
        /// <summary>
        /// Directory key under which maps are loaded and later read back; Awake may rewrite it, so
        /// it must not change after loading or lookups will read a different key.
        /// </summary>
        public string TILEMAP_DATA_DIR = "Data/Levels";       

        /// <summary>
        /// Tilesets keyed only by firstgid and shared across all maps, so two maps that give
        /// different tilesets the same firstgid both resolve to whichever was added first.
        /// </summary>
        Dictionary<int, TiledTileSetData> tileSetData = new Dictionary<int, TiledTileSetData>();

        private string abTestVariantKey;

        #region CONSTRUCTORS

        public TiledDataManager()
        {

        }

        #endregion // CONSTRUCTORS

        #region PROPERTIES

        private DataProvider dataProvider
        {
            get
            {
                if (_dataProvider == null)
                {
                    _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
                }
                return _dataProvider;
            }
        }

        #endregion // PROPERTIES

        #region METHODS

        /// <summary>
        /// The maps must be loaded before tileset loading, because LoadAllTileSetsFromTileMaps
        /// reads them back from the provider by the same directory key.
        /// </summary>
        public void InitTileMapData()
        {
            dataProvider.LoadMultipleData<TiledTileMap>(TILEMAP_DATA_DIR);
            LoadAllTileSetsFromTileMaps();
        }

        public void Awake()
        {
            // The variant folder must be chosen here, before InitTileMapData, because loading and
            // every later lookup use TILEMAP_DATA_DIR.
            abTestVariantKey = ABTestHelpers.GetABTestResourcesDataPath();
            string variant_data_key = ABTestHelpers.GetABTestVariantDataKey();
            if (!string.IsNullOrEmpty(variant_data_key))
            {
                TILEMAP_DATA_DIR = "Data/" + ABTestHelpers.GetABTestVariantDataKey() + "/Levels";
            }
            InitTileMapData();
        }

        public void Start()
        {
        }

        public void Destroy()
        {

        }

        void LoadAllTileSetsFromTileMaps()
        {
            TiledTileMap[] tiledTileMaps = dataProvider.GetDataArray<TiledTileMap>(TILEMAP_DATA_DIR);
            foreach (TiledTileMap tileMap in tiledTileMaps)
            {
                foreach (TileMapTileSet tileSet in tileMap.tilesets)
                {
                    string tilesetPath = GetTileSetPathFromSourcePath(tileSet.source);
                    // A firstgid already cached is skipped, so a tileset shared by several maps is
                    // stored once.
                    if (!tileSetData.ContainsKey(tileSet.firstgid))
                    {
                        // Loads the tileset only when the provider does not already hold it,
                        // otherwise reuses the held instance.
                        if (!dataProvider.HasData(tilesetPath))
                        {
                            tileSetData.Add(tileSet.firstgid, dataProvider.LoadData<TiledTileSetData>(tilesetPath));
                        }
                        else
                        {
                            tileSetData.Add(tileSet.firstgid, dataProvider.GetData<TiledTileSetData>(tilesetPath));
                        }
                    }
                }
            }
        }

        public bool HasTiledTileMap(int levelNum)
        {
            return GetTiledTileMap(levelNum) != null;
        }

        /// <summary>
        /// Linear scan for the map whose levelNum matches. When none matches, it falls back to the
        /// first loaded map, so HasTiledTileMap is true whenever any map is loaded. Returns null
        /// only when there are no maps.
        /// </summary>
        public TiledTileMap GetTiledTileMap(int levelNum)
        {
            TiledTileMap[] tiledTileMaps = dataProvider.GetDataArray<TiledTileMap>(TILEMAP_DATA_DIR);
            foreach (TiledTileMap tileMap in tiledTileMaps)
            {
                if (tileMap.properties.levelNum == levelNum)
                {
                    return tileMap;
                }
            }

            if (tiledTileMaps.Length > 0) {
                return tiledTileMaps[0];
            }
            return null;
        }

        public TiledTileSetData GetTileMapTileSetForTileID(int tileId, int firstgid)
        {
            // The indexer throws KeyNotFoundException if no cached tileset has this firstgid.
            TiledTileSetData tTileSet = tileSetData[firstgid];
            int relativeTileID = tileId - firstgid;

            // Example: with firstgid 1 and tilecount 10, tileId 5 gives relative ID 4; 5 >= 1 and
            // 4 <= 11, so the tileset is returned.
            if (tileId >= firstgid && relativeTileID <= firstgid + tTileSet.tilecount)
            {
                return tTileSet;
            }

            return null;
        }    

        string GetTileSetPathFromSourcePath(string source)
        {
            // For example, a source of "../tiles/ground.tsx" becomes Tilesets/ground, so the same
            // file name in different folders maps to one key.
            return Path.Combine(TiledDataManager.TILESET_DATA_DIR, Path.GetFileNameWithoutExtension(source));
        }

        /// <summary>
        /// Layer data is column-major with columns reversed. With width 4 and height 3, row 1 col 0
        /// gives tempCol 3 and index 3*3+1 = 10.
        /// </summary>
        int GetTileLayerIndexFromCart(TiledTileMap tileMap, int row, int col)
        {
            int tempCol = tileMap.width - 1 - col;
            return tempCol * tileMap.height + row;
        }

        /// <summary>
        /// Tries the map's tilesets in order and returns the first one whose range accepts the ID
        /// and which defines properties for the local ID, keyed by its decimal string.
        /// </summary>
        public TiledTileProperties GetTiledTileProperties(TiledTileMap tileMap, int tileId)
        {
            foreach (TileMapTileSet tileSet in tileMap.tilesets)
            {
                TiledTileSetData tTileSetData = GetTileMapTileSetForTileID(tileId, tileSet.firstgid);
                if (tTileSetData != null)
                {
                    int localTileID = tileId - tileSet.firstgid;
                    if (tTileSetData.tileproperties.ContainsKey("" + localTileID))
                    {
                        return tTileSetData.tileproperties["" + localTileID];
                    }
                }
            }
            return null;
        }

        public int GetTileIDFromTileMap(int levelNum, int layer, int row, int col)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, row, col)];

            // Zero or negative raw values mean no tile, reported as -1.
            if (localTileID <= 0)
            {
                return -1;
            }
            TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
            // int.Parse throws if the tileId property is not a plain integer string.
            return tileProp != null ? int.Parse(tileProp.tileId) : -1;
        }
        
        public string GetObjectIDFromObjectLayer(int levelNum, int layer, int row, int col)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);

            // Only an index past the end is rejected here. A negative layer still reaches the list
            // indexer.
            if (layer >= tileMap.layers.Count)
            {
                return null;
            }

            int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, row, col)];            
            TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
            return tileProp != null ? tileProp.objectId : null;
        }

        public int GetCastleLevelFromObjectLayer(int levelNum, int layer, int row, int col)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, row, col)];            
            TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
            // Tiles without properties report castle level 0.
            return tileProp != null ? tileProp.castleLevel : 0;
        }

        /// <summary>
        /// Scans rows, then columns, and returns the first non-empty cell whose castleLevel
        /// matches. If none matches, it returns a default-constructed IntVector2.
        /// </summary>
        public IntVector2 FindCloudUIPosAtLayer(int levelNum, int layer, int castleLevel)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);

            for (int i = 0; i < tileMap.height; i++)
            {
                for (int j = 0; j < tileMap.width; j++)
                {
                    int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, i, j)];
                    if (localTileID != 0)
                    {
                        TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
                        if (tileProp.castleLevel == castleLevel)
                        {
                            return new IntVector2(i, j);
                        }
                    }
                }
            }

            return new IntVector2();
        }

        public int GetMapLayerNumRows(int levelNum, int layer)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            TiledLayer tiledLayer = tileMap.layers[layer];
            return tiledLayer.height;
        }

        public int GetMapLayerNumCols(int levelNum, int layer)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            TiledLayer tiledLayer = tileMap.layers[layer];
            return tiledLayer.width;
        }

        /// <summary>
        /// Rows and columns come from the layer's own size, while the index comes from the map's
        /// size. The slot numbers above zero are returned in row-major order, and duplicates are
        /// kept.
        /// </summary>
        public List<int> GetSlotsId(int levelNum, int layer)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            TiledLayer tiledLayer = tileMap.layers[layer];
            int rows = GetMapLayerNumRows(levelNum, layer);
            int cols = GetMapLayerNumCols(levelNum, layer);
            
            List<int> outList = new List<int>();
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, i, j)];
                    if (localTileID > 0)
                    {
                        TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
                        if (tileProp.slot > 0)
                        {
                            outList.Add(tileProp.slot);
                        }
                    }
                }
            }
            
            return outList;
        }

        /// <summary>
        /// Returns the row and column of the first tile in row-major order whose slot equals the
        /// argument, or a default-constructed IntVector2 if there is none.
        /// </summary>
        public IntVector2 GetSlotPosAtLayer(int slot, int levelNum, int layer)
        {
            TiledTileMap tileMap = GetTiledTileMap(levelNum);
            TiledLayer tiledLayer = tileMap.layers[layer];
            int rows = GetMapLayerNumRows(levelNum, layer);
            int cols = GetMapLayerNumCols(levelNum, layer);

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < cols; j++)
                {
                    int localTileID = tileMap.layers[layer].data[GetTileLayerIndexFromCart(tileMap, i, j)];
                    if (localTileID > 0)
                    {
                        TiledTileProperties tileProp = GetTiledTileProperties(tileMap, localTileID);
                        if (tileProp.slot == slot)
                        {
                            return new IntVector2(i, j);
                        }
                    }
                }
            }

            return new IntVector2();
        }
        #endregion // METHODS

    }
}
