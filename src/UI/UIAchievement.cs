using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Achievements, a tab of the main menu: the tree of each collection achievement
    /// (AchievementItem.Graph) on its background, a node at each position with its icon and the
    /// achievement's name and state: reached, missed (it stopped counting when its day limit
    /// passed) or its progress. A hidden achievement shows no name until it is reached. Selecting
    /// a node shows its description and reward.
    /// </summary>
    public class UIAchievement : UIForm
    {
        private const string Hidden = "???";

        [SerializeField]
        private RectTransform graph;

        [SerializeField]
        private Text description;

        private StringTableController stringTable;

        protected override void Start()
        {
            base.Start();
            stringTable = new StringTableController();
            foreach (var collection in Game.Data.Get<AchievementItem>().Values.Where(a => a.Graph != null))
            {
                var tree = new GameObject(collection.Id + "Graph", typeof(RectTransform));
                tree.layer = gameObject.layer;
                tree.transform.SetParent(graph, false);
                tree.AddComponent<Image>().overrideSprite = collection.GraphBackground;
                foreach (var node in collection.Graph)
                {
                    CreateNode(tree.transform, node);
                }
            }
        }

        private void CreateNode(Transform tree, AchievementNodeInfo node)
        {
            var item = Game.Data.Get<AchievementItem>(node.Id);
            var go = new GameObject(node.Id, typeof(RectTransform));
            go.layer = gameObject.layer;
            go.transform.SetParent(tree, false);
            go.transform.localPosition = new Vector3(node.PositionX, node.PositionY);
            var button = go.AddComponent<WgImageButton>();
            if (item == null)
            {
                return;
            }
            bool reached = Game.Achievement.IsAchieved(item.Id);
            button.SetImage(Game.Resource.Load<Sprite>("UI/Sprite/Achievement/" + node.iconName),
                (item.HideContent && !reached ? Hidden : item.Name) + ": " + State(item, reached));
            button.SelectEvent.AddListener(() => description.text = item.HideContent && !reached ? Hidden
                : item.Description + (item.RewardDescription.IsNullOrEmpty() ? string.Empty : "\n" + item.RewardDescription));
        }

        private string State(AchievementItem item, bool reached)
        {
            if (reached)
            {
                return stringTable["UIAchievementReached"];
            }
            if (!item.Condition.HasData())
            {
                return string.Empty;
            }
            if (Game.Achievement.IsDisabled(item))
            {
                return stringTable["UIAchievementMissed"];
            }
            return Game.Achievement.GetProgress(item) + "/" + item.Condition.Values.Sum();
        }
    }
}
