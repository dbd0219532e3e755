/*
 * Tracks a character's talent progress: the ids of learned nodes, unspent points, and the summed
 * property bonuses those nodes grant. In this code Values changes through AddValues, which caps
 * each property at Max. ClickedNodes and NewPoint are the members the JSON and MessagePack
 * serializers keep. AutoLearnNode loads a talent tree from resources and searches outward from its
 * start node for the nearest node not yet learned. It then learns that node, applying the bonuses
 * here and to the character and announcing it through TalentLearned.
 */
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data.Converter;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using MessagePack;
using Newtonsoft.Json;

namespace Fenratro.Data
{
    [MessagePackObject(true)]
    public class TalentData : ITalnetRadar
    {
        /// <summary>
        /// Left out of both serializers, so a deserialized instance holds only the dictionary the
        /// constructor created.
        /// </summary>
        [JsonIgnore]
        [IgnoreMember]
        private EnumDictionary<TalentProperty, int> values;

        /// <summary>
        /// 激活的天賦Id
        /// </summary>
        public List<string> ClickedNodes { get; set; } = new List<string>();

        [JsonIgnore]
        [IgnoreMember]
        public int Max { get; private set; } = 140;

        /// <summary>
        /// Unspent points. Each node AutoLearnNode finds by its search lowers this by one, while a
        /// node opened through OpenNextId costs nothing.
        /// </summary>
        public int NewPoint { get; set; } = 0;


        [JsonIgnore]
        [IgnoreMember]
        public EnumDictionary<TalentProperty, int> Values
        {
            get => values;
            private set => values = value;
        }

        [JsonIgnore]
        [IgnoreMember]
        public System.Action<string> TalentLearned;


        public TalentData()
        {
            values = new EnumDictionary<TalentProperty, int>(true);
        }

        /// <summary>
        /// Adds the given bonuses onto Values for every TalentProperty member and clamps at Max;
        /// for example, 130 held plus 20 gives 150, stored as 140. The argument is read with the
        /// dictionary indexer, so it must contain every member or a KeyNotFoundException is thrown.
        /// </summary>
        public void AddValues(Dictionary<TalentProperty, int> values)
        {
            var members = EnumCacheFor<TalentProperty>.Members;
            for (int i = 0; i < members.Count; i++)
            {
                var key = members[i].value;
                int value = values[key];
                value += this.Values[key];
                if (value > Max)
                    value = Max;
                this.Values[key] = value;
            }
        }

        /// <summary>
        /// 傳入感悟類型，判斷該感悟樹是否已經完全學習
        /// </summary>
        public bool IsTreeNodeAllLearned(TalentType type)
        {
            // Loads the tree from resources on every call and returns true only when its vertex
            // count equals the number of learned ids counted for this type.
            string path = $"Talent/{type}_TalentTree";
            var serializerSettings = new TalentTreeSerializerSettings(Game.Data);

            var Graph = GameBidirectionalTree<TalentNode>.Load(path, serializerSettings);

            int treeTotalCount = Graph.Vertices.Count();


            return GetNodeCount(type) == treeTotalCount;
        }

        /// <summary>
        /// 傳入感悟類型，判斷該感悟樹已經學習的數量
        /// </summary>
        public int GetNodeCount(TalentType type)
        {
            if (!ClickedNodes.HasData())
                return 0;

            // Counts ids whose first character equals the type's integer value, so type 3 counts
            // ids beginning with "3". A type value of 10 or more has two digits and matches no id.
            return ClickedNodes.CountIf((id => { return id.Substring(0, 1).Equals(((int)type).ToString()); }));
        }

        /// <summary>
        /// 由起點開始，自動學習該感悟樹中下一個尚未學習的節點
        /// </summary>
        public void AutoLearnNode(Character character, TalentType type)
        {
            string path = $"Talent/{type}_TalentTree";
            var serializerSettings = new TalentTreeSerializerSettings(Game.Data);

            GameBidirectionalTree<TalentNode> Graph = GameBidirectionalTree<TalentNode>.Load(path, serializerSettings);

            // Learns a node unless its id is already in ClickedNodes, and returns true only when
            // it learned one, which ends the search. Learning marks the node Clicked, records its
            // id, adds its bonuses, changes the character's properties, raises TalentLearned and
            // spends one point.
            var traceNode = new System.Func<TalentNode, bool>(talentNode =>
            {
                //如果存在，表示已被學習
                if (this.ClickedNodes.Exists(id => id == talentNode.Item.Id))
                {
                    return false;
                }

                talentNode.CurrentState = eSkillNodeType.Clicked;
                this.ClickedNodes.Add(talentNode.Item.Id);

                if (talentNode.Item.Values.HasData())
                {
                    this.AddValues(talentNode.Item.Values);
                }

                if (talentNode.Item.PropertyValues.HasData())
                {
                    character.PropertiesChange(talentNode.Item.PropertyValues, true, false);
                }

                TalentLearned?.Invoke(talentNode.Item.Id);
                this.NewPoint -= 1;

                if (!talentNode.Item.OpenNextId.IsNullOrEmpty())
                {
                    // The first character of OpenNextId selects which tree to load, so an id
                    // starting with 2 opens a node in the tree of TalentType value 2; int.Parse
                    // throws if that character is not a digit.
                    var nextTalentType = (TalentType)int.Parse(talentNode.Item.OpenNextId.Substring(0, 1));

                    string nextPath = $"Talent/{nextTalentType}_TalentTree";
                    var nextSerializerSettings = new TalentTreeSerializerSettings(Game.Data);


                    var nextNode = GameBidirectionalTree<TalentNode>.Load(nextPath,
                        nextSerializerSettings).Vertices.Where(n => n.Item.Id == talentNode.Item.OpenNextId).FirstOrDefault();

                    // A node already learned is not learned (and counted) again.
                    if (nextNode != null && !this.ClickedNodes.Contains(nextNode.Item.Id))
                    {
                        this.ClickedNodes.Add(nextNode.Item.Id);

                        if (nextNode.Item.Values.HasData())
                        {
                            this.AddValues(nextNode.Item.Values);
                        }

                        if (nextNode.Item.PropertyValues.HasData())
                        {
                            character.PropertiesChange(nextNode.Item.PropertyValues, true, false);
                        }

                        TalentLearned?.Invoke(nextNode.Item.Id);
                    }
                }

                return true;
            });

            // Returns null rather than an empty list when a node has no edges, and the search loop
            // checks for that null.
            System.Func<TalentNode, List<TalentNode>> sourceQueue = delegate (TalentNode source)
            {
                var edges = Graph.OutEdges(source).ToList();
                if (!edges.HasData())
                    return null;

                var list = new List<TalentNode>();
                foreach (var node in edges)
                {
                    list.Add(node.Target);
                }

                return list;
            };

            System.Func<TalentNode, List<TalentNode>> targetQueue = delegate (TalentNode target)
            {
                var edges = Graph.InEdges(target).ToList();
                if (!edges.HasData())
                    return null;

                var list = new List<TalentNode>();
                foreach (var node in edges)
                {
                    list.Add(node.Source);
                }

                return list;
            };

            //由起點開始
            var startNode = Graph.Vertices.Where(node => node.IsStart == true).FirstOrDefault();
            // Without a vertex flagged IsStart the search cannot begin, so an error is logged and
            // nothing is learned.
            if (startNode == null)
            {
                Logger.LogError($"{character.Id}的{type}感悟樹找不到起點");
                return;
            }

            var traceNodes = new List<string>();
            var Queue = new Queue<TalentNode>();
            Queue.Enqueue(startNode);

            bool IsReachedTarget = false;
            // Breadth-first search that follows both outgoing and incoming edges, so nodes on
            // either side of the start are tried nearest first. traceNodes holds the ids already
            // dequeued so that they are not queued again. If the queue empties, no reachable node
            // was unlearned and an error is logged.
            while (!IsReachedTarget)
            {
                if (Queue.Count <= 0)
                {
                    Logger.LogError($"{character.Id}找不到下一個感悟點了");
                    return;
                }
                    
                var sourceNode = Queue.Dequeue();
                traceNodes.Add(sourceNode.Item.Id);

                if (traceNode(sourceNode))
                {
                    IsReachedTarget = true;
                    return;
                }

                List<TalentNode> targetNodes = sourceQueue(sourceNode);
                if (targetNodes != null)
                {
                    foreach (var targetNode in targetNodes)
                    {
                        if (!traceNodes.Exists(id => id == targetNode.Item.Id))
                        {
                            Queue.Enqueue(targetNode);
                        }
                    }
                }

                List<TalentNode> sourceNodes = targetQueue(sourceNode);
                if (sourceNodes != null)
                {
                    foreach (var targetNode in sourceNodes)
                    {
                        if (!traceNodes.Exists(id => id == targetNode.Item.Id))
                        {
                            Queue.Enqueue(targetNode);
                        }
                    }
                }

            }
        }


    }
}
