using System.Collections.Generic;
using Newtonsoft.Json;
using QuikGraph;

namespace Fenratro.Data.Graph
{
    /// <summary>
    /// A tree of nodes (skill or talent nodes) that can be walked both ways: OutEdges lead to the
    /// nodes that follow a node, InEdges to the nodes it follows.
    /// </summary>
    public class GameBidirectionalTree<T> : BidirectionalGraph<T, Edge<T>>
    {
        /// <summary>
        /// The file form of a tree: the nodes, and the edges as indexes into them, e.g.
        /// {"Nodes":[…],"Edges":[{"Source":0,"Target":1}]}.
        /// </summary>
        private class TreeFile
        {
            public List<T> Nodes = new List<T>();

            public List<EdgeFile> Edges = new List<EdgeFile>();
        }

        private class EdgeFile
        {
            public int Source;

            public int Target;
        }

        public GameBidirectionalTree() : base(false)
        {
        }

        /// <summary>
        /// Reads the tree in Config/{path}.json, with settings that turn the nodes' item ids into
        /// rows (SkillTreeSerializerSettings, TalentTreeSerializerSettings). A missing or broken
        /// file gives an empty tree (and is logged); null when no resources are loaded yet.
        /// </summary>
        public static GameBidirectionalTree<T> Load(string path, JsonSerializerSettings settings)
        {
            var resource = Game.Resource;
            if (resource == null)
            {
                return null;
            }
            var tree = new GameBidirectionalTree<T>();
            var file = "Config/" + path + ".json";
            var bytes = resource.LoadBytes(file);
            if (bytes == null)
            {
                Logger.LogError($"找不到樹狀圖 {file}");
                return tree;
            }
            TreeFile content;
            try
            {
                var text = System.Text.Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
                content = JsonConvert.DeserializeObject<TreeFile>(text, settings);
            }
            catch (JsonException e)
            {
                Logger.LogError($"樹狀圖 {file} 無法讀取 : {e.Message}");
                return tree;
            }
            if (content == null)
            {
                return tree;
            }
            var nodes = content.Nodes ?? new List<T>();
            tree.AddVertexRange(nodes);
            if (content.Edges != null)
            {
                foreach (var edge in content.Edges)
                {
                    if (edge.Source < 0 || edge.Source >= nodes.Count || edge.Target < 0 || edge.Target >= nodes.Count)
                    {
                        Logger.LogError($"樹狀圖 {file} 的連線 {edge.Source} -> {edge.Target} 超出節點範圍");
                        continue;
                    }
                    tree.AddEdge(new Edge<T>(nodes[edge.Source], nodes[edge.Target]));
                }
            }
            return tree;
        }
    }
}
