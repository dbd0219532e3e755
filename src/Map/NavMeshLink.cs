/*
 * Streams Unity NavMesh tiles and their off-mesh links on a grid of 64-unit cells. NavMeshManager
 * decodes a NavMeshLinkCollection from bytes. That collection files link segments by cell index
 * and direction. CreateEntity then walks a fixed range of cells, requests an entity per cell and
 * caches a NavMeshBlock under each cell-center key. LoadTile and UnloadTile register or remove a
 * cached block with NavMesh and track it in the loaded table. Suspend, Restore and Dispose act on
 * loaded blocks only. Navmesh assets come from NavMeshResourceProvider, which reads NavMeshData
 * from one asset bundle.
 */
using UnityEngine;
using Fenratro.Resource;
using UnityEngine.SceneManagement;
using MessagePack;
using System;
using System.Collections.Generic;
using Fenratro.Data.Converter;
using Fenratro.Utility;
using UnityEngine.AI;
using System.Threading.Tasks;
using System.Collections;
using UniRx.Async;

namespace Fenratro.Map
{
    /// <summary>
    /// Grid constants: a block is 64 units square, half of that (32) offsets a cell index to its
    /// center, and GroundHeight (64) is the fallback height wherever no link data exists.
    /// </summary>
    public static class NavMeshSettings
    {
        public static readonly Vector3 NavMeshHalfBlockSize = new Vector3(64, 1024f, 64);

        public static readonly int BlockSize = 64;

        public static readonly int HalfBlockSize = BlockSize >> 1;

        public static readonly int GroundHeight = 64;
    }

    /// <summary>
    /// One grid cell's navmesh: position is the cell-center key it is stored under, data is null
    /// when no asset was found, and each link pairs its build data with the instance handle from
    /// the last registration.
    /// </summary>
    class NavMeshBlock
    {
        internal Vector2Int position;
        internal NavMeshData data;
        internal NavMeshDataInstance handle;
        internal List<(NavMeshLinkData, NavMeshLinkInstance)> links;

        /// <summary>
        /// Unregisters the navmesh and every link from NavMesh; data and link definitions stay in
        /// the block so Restore can register them again.
        /// </summary>
        internal void Suspend()
        {
            NavMesh.RemoveNavMeshData(handle);
            if (links.HasData())
            {
                for (int i = 0; i < links.Count; i++)
                {
                    NavMesh.RemoveLink(links[i].Item2);
                }
            }
        }

        internal void Restore()
        {
            // A block whose asset was missing is skipped entirely, links included.
            if (data == null) return;

            handle = NavMesh.AddNavMeshData(data);
            if (links.HasData())
            {
                for (int i = 0; i < links.Count; i++)
                {
                    // Tuples are values, so the new NavMeshLinkInstance must be written back into
                    // the list; otherwise the next Suspend would remove the old handle.
                    links[i] = (links[i].Item1, NavMesh.AddLink(links[i].Item1));
                }
            }
        }
    }

    /// <summary>
    /// Compares Vector2Int by components so it can key the tile dictionaries.
    /// </summary>
    public class Vector2IntComparer : IEqualityComparer<Vector2Int>
    {
        public bool Equals(Vector2Int a, Vector2Int b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public int GetHashCode(Vector2Int obj)
        {
            return obj.GetHashCode();
        }
    }

    /// <summary>
    /// Keeps every block ever created in createdBlocks, and in loaded the subset currently
    /// registered with NavMesh; a block enters loaded only through LoadTile and leaves through
    /// UnloadTile or Dispose.
    /// </summary>
    public class NavMeshManager : IDisposable
    {
        private IResourceProvider resource;
        private NavMeshLinkCollection collection;

        /// <summary>
        /// The given provider only supplies the link bytes; tiles are then read through a new
        /// NavMeshResourceProvider.
        /// </summary>
        public NavMeshManager(IResourceProvider resource, string path = "Config/NavMeshLink.json") : this(resource.LoadBytes(path))
        {
            this.resource = new NavMeshResourceProvider();
        }

        /// <summary>
        /// Keys are cell centers in world units, e.g. cell (1, -2) is stored at (96, -96).
        /// </summary>
        Dictionary<Vector2Int, NavMeshBlock> createdBlocks = new Dictionary<Vector2Int, NavMeshBlock>(new Vector2IntComparer());
        Dictionary<Vector2Int, NavMeshBlock> loaded = new Dictionary<Vector2Int, NavMeshBlock>(new Vector2IntComparer());
        
        private NavMeshLinkCollection.Key[] queryKeys = new NavMeshLinkCollection.Key[4];

        /// <summary>
        /// The bytes are UTF-8 text holding Base64, which decodes to LZ4-compressed MessagePack
        /// read with private members allowed. Without data the collection is empty, so tiles get no
        /// links.
        /// </summary>
        public NavMeshManager(byte[] data)
        {
            if (data.HasData())
            {
                data = Convert.FromBase64String(System.Text.Encoding.UTF8.GetString(data));
                collection = LZ4MessagePackSerializer.Deserialize<NavMeshLinkCollection>(data, MessagePack.Resolvers.StandardResolverAllowPrivate.Instance);
            }
            else
            {
                collection = new NavMeshLinkCollection();
            }
        }

        /// <summary>
        /// Visits x from -32 to 32 inclusive and y from -32 to 31, 65 × 64 = 4160 cells. Each gets
        /// a NAVMESH entity at its center and average link height unless that id exists, plus a
        /// cached block; nothing is registered with NavMesh here.
        /// </summary>
        public void CreateEntity(Features.IEntityManager manager)
        {
            Features.NavMeshCreateEventArgs navmeshCreateEventArgs = new Features.NavMeshCreateEventArgs();
            Vector2Int key = default;
            for (int x = -32; x <= 32; x++)
            {
                for (int y = -32; y < 32; y++)
                {
                    // init
                    float averageHeight = NavMeshSettings.GroundHeight;
                    using (Utility.Extensions.Sample("GetLinksAverageHeight"))
                    {
                        averageHeight = GetLinksAverageHeight(x, y);
                    }
                    // One args instance is mutated and passed for every cell.
                    navmeshCreateEventArgs.NavMeshManager = this;
                    navmeshCreateEventArgs.Position = new Vector3(x * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize, averageHeight, y * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize);
                    // create
                    string id = $"navmesh_x{x}_z{y}";
                    if(manager.GetEntity(id) == null)
                        manager.CreateEntity(Features.EntityType.NAVMESH, id, navmeshCreateEventArgs);

                    key.x = x * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize;
                    key.y = y * NavMeshSettings.BlockSize + NavMeshSettings.HalfBlockSize;
                    if(!createdBlocks.ContainsKey(key))
                    {
                        var block = CreateTile(key);
                        createdBlocks.Add(key, block);
                    }
                }
            }
        }

        /// <summary>
        /// Averages four edge heights: Down and Right links of cell (x, y), Right links of (x-1,
        /// y), Down links of (x, y-1). A missing edge copies the previous value, starting at
        /// GroundHeight; e.g. only the own Right edge, averaging 70, gives (64 + 70 + 70 + 70) / 4
        /// = 68.5.
        /// </summary>
        private float GetLinksAverageHeight(int x, int y)
        {
            float bottom = NavMeshSettings.GroundHeight;
            var key = new NavMeshLinkCollection.Key()
            {
                x = x,
                y = y,
                direction = Direction.Down
            };
            if (collection.ContainsKey(key))
            {
                bottom = GetLinksAverageHeight(collection[key]);
            }

            float right = bottom;
            key.direction = Direction.Right;
            if (collection.ContainsKey(key))
            {
                right = GetLinksAverageHeight(collection[key]);
            }

            float left = right;
            key.x -= 1;
            if (collection.ContainsKey(key))
            {
                left = GetLinksAverageHeight(collection[key]);
            }

            float top = left;
            key.x += 1;
            key.y -= 1;
            key.direction = Direction.Down;
            if (collection.ContainsKey(key))
            {
                top = GetLinksAverageHeight(collection[key]);
            }

            return (bottom + right + top + left) / 4f;
        }

        /// <summary>
        /// Mean of start and end heights over all links; e.g. y 60→70 and 62→68 give 260 / 4 = 65.
        /// An empty list returns GroundHeight rather than dividing by zero.
        /// </summary>
        private float GetLinksAverageHeight(List<NavMeshLinkCollection.Link> list)
        {
            if(list.Count == 0)
            {
                return NavMeshSettings.GroundHeight;
            }
            float sum = 0f;
            for (int i = 0; i < list.Count; i++)
            {
                sum += list[i].start.y;
                sum += list[i].end.y;
            }
            return sum / (2 * list.Count);
        }
        
        /// <summary>
        /// Floors world x and z straight into the key, so the position must floor to a cell-center
        /// key like those CreateEntity uses, e.g. (32.4, y, 96.9) gives (32, 96); other values
        /// create and cache a separate block under that key.
        /// </summary>
        public void LoadTile(Vector3 position)
        {
            var x = Mathf.FloorToInt(position.x);
            var y = Mathf.FloorToInt(position.z);
            Vector2Int key = new Vector2Int(x, y);
            LoadTile(key);
        }

        /// <summary>
        /// Already-loaded keys are ignored; otherwise the cached block is reused or created and
        /// cached, then registered.
        /// </summary>
        private void LoadTile( Vector2Int pos)
        {
            if (loaded.ContainsKey(pos))
                return;

            NavMeshBlock instance = null;
            if (createdBlocks.ContainsKey(pos))
            {
                instance = createdBlocks[pos];
            }
            else
            {
                instance = CreateTile(pos);
                createdBlocks.Add(pos, instance);
            }

            instance.Restore();
            loaded.Add(pos, instance);
        }

        /// <summary>
        /// Same flooring as LoadTile, so the same position unloads what it loaded.
        /// </summary>
        public void UnloadTile(Vector3 position)
        {
            var x = Mathf.FloorToInt(position.x);
            var y = Mathf.FloorToInt(position.z);
            Vector2Int key = new Vector2Int(x, y);
            UnloadTile(key);
        }

        /// <summary>
        /// Unknown or already unloaded keys are ignored; the block stays cached for a later
        /// LoadTile.
        /// </summary>
        private void UnloadTile(Vector2Int pos)
        {
            if (!loaded.ContainsKey(pos))
                return;

            loaded[pos].Suspend();
            loaded.Remove(pos);
        }

        private NavMeshBlock CreateTile(Vector2Int pos)
        {            
            NavMeshBlock block = new NavMeshBlock();
            block.position = pos;

            block.links = new List<(NavMeshLinkData, NavMeshLinkInstance)>(256);
            // Truncating integer division turns the center back into a cell index: 96 gives (96 -
            // 32) / 64 = 1 and -96 gives -128 / 64 = -2. Only that cell's Down and Right lists are
            // collected.
            var key = new NavMeshLinkCollection.Key()
            {
                x = (pos.x - NavMeshSettings.HalfBlockSize) / NavMeshSettings.BlockSize,
                y = (pos.y - NavMeshSettings.HalfBlockSize) / NavMeshSettings.BlockSize,
                direction =  Direction.Down
            };
            AddLink(key, block.links);
            key.direction = Direction.Right;
            AddLink(key, block.links);
            
            // The asset path fills GameConfig.NavMeshPathFormat with the center key; the provider
            // is created here when the byte-array constructor left it null.
            var path = string.Format(GameConfig.NavMeshPathFormat, pos.x, pos.y);
            if (resource == null)
            {
                resource = new NavMeshResourceProvider();
            }
            var navmesh = resource.Load<NavMeshData>(path);
            // Unity's object test is false for null, so a missing asset leaves data null and
            // Restore registers nothing.
            if (navmesh)
            {
                block.data = navmesh;
            }            

            return block;
        }

        /// <summary>
        /// Each stored segment becomes a bidirectional link for agent type 0, cost modifier 1, area
        /// from mask; the instance half is a default placeholder until Restore.
        /// </summary>
        private void AddLink(NavMeshLinkCollection.Key key, List<(NavMeshLinkData, NavMeshLinkInstance)> list)
        {
            if (!collection.ContainsKey(key))
                return;

            var tmp = collection[key];
            for (int i = 0; i < tmp.Count; i++)
            {
                NavMeshLinkCollection.Link v = tmp[i];
                var data = new NavMeshLinkData()
                {
                    startPosition = v.start,
                    endPosition = v.end,
                    area = v.mask,
                    width = v.width,
                    costModifier = 1f,
                    agentTypeID = 0,
                    bidirectional = true
                };
                list.Add((data, new NavMeshLinkInstance()));
            }
        }

        /// <summary>
        /// Suspend and Restore leave the loaded table unchanged, so one call undoes the other.
        /// </summary>
        public void Suspend()
        {
            foreach (var item in loaded)
            {
                item.Value.Suspend();
            }
        }

        public void Restore()
        {
            foreach (var item in loaded)
            {
                item.Value.Restore();
            }
        }

        /// <summary>
        /// Only loaded tiles are removed and destroyed; cached unloaded tiles keep their data. The
        /// navmesh bundle this manager opened is unloaded.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in loaded)
            {
                item.Value.Suspend();
                item.Value.data.Destroy();
            }
            loaded.Clear();
            (resource as NavMeshResourceProvider)?.Unload();
        }
    }

    /// <summary>
    /// Link segments grouped by cell index and direction, serialized by MessagePack with member
    /// names as keys.
    /// </summary>
    [MessagePack.MessagePackObject(true)]
    public class NavMeshLinkCollection : InheritableDictionary< NavMeshLinkCollection.Key, List<NavMeshLinkCollection.Link>>
    {
        private static readonly int BlockSize = NavMeshSettings.BlockSize;
        private const float degreeLimit = 45f;
        
        public NavMeshLinkCollection() : base(new KeyComparer())
        {}

        /// <summary>
        /// Orders the ends first: Down links get start.z &gt;= end.z, Right links start.x &lt;=
        /// end.x; the cell then comes from start. The 0.1 nudge moves a start just below a boundary
        /// into the next cell, e.g. x 63.95 gives floor(64.05 / 64) = 1.
        /// </summary>
        public void Add(Link link)
        {
            Direction direction = GetDirection(link.start, link.end);
            if (direction == Direction.Down)
            {
                if (link.end.z > link.start.z)
                {
                    Utilities.Swap(ref link.start, ref link.end);
                }
            }
            else if (direction == Direction.Right)
            {
                if (link.start.x > link.end.x)
                {
                    Utilities.Swap(ref link.start, ref link.end);
                }
            }

            var key = new Key()
            {
                x = Mathf.FloorToInt((link.start.x + 0.1f) / BlockSize),
                y = Mathf.FloorToInt((link.start.z + 0.1f) / BlockSize),
                direction = direction
            };

            if (!ContainsKey(key))
            {
                Add(key, new List<Link>());
            }
            this[key].Add(link);
        }

        private const float nearDistanceLimit = 1f;
        /// <summary>
        /// Sorts each list by start.x + start.z, then drops any link whose start and end are both
        /// within distanceLimit of the last kept link. With starts at x 0, 0.5 and 1.2, matching
        /// ends and limit 1, 0.5 is dropped but 1.2 kept, being 1.2 from 0.
        /// </summary>
        public void Reduce(float distanceLimit = nearDistanceLimit)
        {
            Comparison<Link> sort = (Link a, Link b) =>
            {
                return (a.start.x + a.start.z).CompareTo(b.start.x + b.start.z);
            };
            foreach (List<Link> list in Values)
            {
                list.Sort(sort);

                if (list.Count == 0)
                    continue;

                Link last = list[0];
                for (int i = 1; i < list.Count; i++)
                {
                    var startDistance = Vector3.Distance(list[i].start, last.start);
                    var endDistance = Vector3.Distance(list[i].end, last.end);
                    var nearStart = startDistance < distanceLimit;
                    var nearEnd = endDistance < distanceLimit;
                    if (nearStart && nearEnd)//remove
                    {
                        list.RemoveAt(i);
                        // Steps back so the element shifted into slot i is checked next.
                        i--;
                    }
                    else
                        last = list[i];
                }
            }
        }

        /// <summary>
        /// Vector3.Angle gives an unsigned angle from +z of 0 to 180 degrees, so a link within 45°
        /// of the z axis in either sense is Down and one nearer the x axis is Right, whichever end
        /// comes first. Up is returned only when no range matches.
        /// </summary>
        private Direction GetDirection(Vector3 start, Vector3 end)
        {
            float angle = Vector3.Angle(Vector3.forward, end - start);
            
            if (angle.Between(0f, degreeLimit) || angle.Between(135f, 225f) || angle.Between(315f, 360f))
            {
                return Direction.Down;
            }
            if (angle.Between(degreeLimit, 135f) || angle.Between(225f, 315f))
            {
                return Direction.Right;
            }
            return Direction.Up;
        }

        /// <summary>
        /// 連接點的座標
        /// </summary>
        [Serializable, MessagePack.MessagePackObject(true)]
        public struct Key : IEquatable<Key>
        {
            public int x;
            public int y;
            public Direction direction;

            public bool Equals(Key other)
            {
                return x == other.x && y == other.y && direction == other.direction;
            }

            public override bool Equals(object obj)
            {

                return obj is Key && Equals((Key)obj);
            }

            public override string ToString()
            {
                return $"({x}, {y}, {direction})";
            }

            public override int GetHashCode()
            {
                // Mixes x, y and direction, the same fields Equals and KeyComparer compare, so
                // equal keys hash alike.
                int hash = unchecked(17 * 23 + x.GetHashCode());
                hash = hash * 23 + y.GetHashCode();
                hash = hash * 23 + direction.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// 連接點
        /// </summary>
        [Serializable, MessagePack.MessagePackObject(true)]
        public struct Link
        {
            [MessagePackFormatter(typeof(Vector3Formatter))]
            public Vector3 start;
            [MessagePackFormatter(typeof(Vector3Formatter))]
            public Vector3 end;
            /// <summary>
            /// mask becomes the NavMeshLinkData area and width its width.
            /// </summary>
            public int mask;
            public float width;

            public override string ToString()
            {
                return $"{start} -> {end}";
            }
        }

        /// <summary>
        /// Given to the base dictionary so lookups compare x, y and direction.
        /// </summary>
        private class KeyComparer : IEqualityComparer<Key>
        {
            public bool Equals(Key a, Key b)
            {
                return a.x == b.x && a.y == b.y && a.direction == b.direction;
            }

            public int GetHashCode(Key obj)
            {
                return obj.GetHashCode();
            }
        }
    }
    
    /// <summary>
    /// Serves NavMeshData from the single navmesh bundle under GameConfig.AssetBundlePath, opened
    /// at construction; a failed open is logged.
    /// </summary>
    public class NavMeshResourceProvider: IResourceProvider
    {
        private const string prefix = "Assets/";
        private AssetBundle assetBundle;

        public NavMeshResourceProvider() : this(GameConfig.AssetBundlePath + "navmesh")
        {        }

        public NavMeshResourceProvider(string path)
        {
            assetBundle = AssetBundle.LoadFromFile(path);
            if (assetBundle == null)
            {
                Logger.LogError($"Navmesh 未載入 !!");
            }
        }

        public string[] GetAllBundleReferenceCount()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Accepts only NavMeshData and prepends "Assets/" when missing, so "Maps/a.asset" becomes
        /// "Assets/Maps/a.asset".
        /// </summary>
        public T Load<T>(string path) where T : UnityEngine.Object
        {
            if (typeof(T) != typeof(NavMeshData))
            {
                throw new NotImplementedException();
            }

            if (!path.StartsWith(prefix))
            {
                path = prefix + path;
            }
            return assetBundle.LoadAsset<T>(path);
        }

        /// <summary>
        /// Same path rule as Load, but awaits the bundle's async request and casts its asset.
        /// </summary>
        public async Task<T> LoadAsync<T>(string path) where T : UnityEngine.Object
        {
            if (typeof(T) != typeof(NavMeshData))
            {
                throw new NotImplementedException();
            }

            if (!path.StartsWith(prefix))
            {
                path = prefix + path;
            }
            var request = assetBundle.LoadAssetAsync<T>(path);
            await request;

            return request.asset as T;
        }

        public byte[] LoadBytes(string path)
        {
            throw new NotImplementedException();
        }

        public Task<bool> LoadSceneAsync(string path)
        {
            throw new NotImplementedException();
        }
        
        public void Reset(ICoroutineRunner runner, Mod.IModManager modManager, params Type[] dontCatchType)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ignores the path; reports only whether the bundle opened.
        /// </summary>
        public bool CheckHasResource(string path)
        {
            if (assetBundle == null)
                return false;
            return true;
        }

        /// <summary>
        /// Passing true also destroys every asset already loaded from the bundle.
        /// </summary>
        public void Unload()
        {
            assetBundle.Unload(true);
        }

        public void Unload(string assetPath)
        {
            throw new NotImplementedException();
        }
    }
}
