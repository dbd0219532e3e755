/*
 * Builds the help browser from HelpController's callbacks: the controller hands over the catalogue
 * tree, and a button is made for each catalogue and each of its topics. The topic buttons start
 * hidden; confirming a catalogue button toggles them. Confirming a topic runs its ConfrimDown,
 * which the controller answers through ShowTopic to fill the picture, title and text. The form
 * pushes itself onto the input stack when shown, and Cancel or System closes it.
 */
using System.Collections.Generic;
using System.Linq;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The help browser, opened from the system menu: HelpController's tree of catalogues, each a
    /// button that shows or hides its topics, and the topic confirmed last with its picture, title
    /// and the texts of its help rows. It opens on the first topic. It takes the input while open;
    /// Cancel closes it.
    /// </summary>
    public class UIHelp : UIForm
    {
        [SerializeField]
        private Text title;

        [SerializeField]
        private RectTransform tree;

        [SerializeField]
        private Image topicImage;

        [SerializeField]
        private Text topicTitle;

        [SerializeField]
        private Text topicContent;

        [SerializeField]
        private Sprite catalogSprite;

        [SerializeField]
        private Sprite topicSprite;

        /// <summary>
        /// Maps each catalogue node to its topic buttons. ShowTree fills it, and ShowTopics reads
        /// it to show or hide them; a node not in it is ignored.
        /// </summary>
        private readonly Dictionary<TreeNode, List<GameObject>> topics = new Dictionary<TreeNode, List<GameObject>>();

        protected override void Start()
        {
            base.Start();
            var stringTable = new StringTableController();
            if (title != null)
            {
                title.text = stringTable["HelpCatalogType"];
            }
            // UpdateTree calls ShowTree through GenerateTreeView. ExtendTreeNode reaches
            // ShowTopics through EntendTree, so the tree must be built before any node is
            // extended.
            var controller = new HelpController(catalogSprite, topicSprite)
            {
                GenerateTreeView = ShowTree,
                OnHelpCellClick = ShowTopic,
                EntendTree = node => ShowTopics(node, true),
            };
            controller.UpdateTree();
            // Only catalogue types whose value is 100 or more count, taken in the order
            // Enum.GetValues returns them. The first is opened, and when none reaches 100 nothing
            // is opened.
            var first = ((HelpCatalogType[])System.Enum.GetValues(typeof(HelpCatalogType))).Where(type => (int)type >= 100);
            if (first.Any())
            {
                controller.ExtendTreeNode(first.First());
            }
        }

        public override void Show()
        {
            base.Show();
            // TakeInput pushes only once, however often Show runs. Close pops the form again.
            TakeInput(true);
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // System closes the browser as Cancel does, rather than reaching the input block.
            if (e.Key == Key.Cancel || e.Key == Key.System)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>A button per catalogue, its topics' buttons under it, hidden until it is confirmed.</summary>
        private void ShowTree(List<TreeNode> nodes)
        {
            foreach (var catalog in nodes)
            {
                var node = catalog;
                var buttons = new List<GameObject>();
                topics[node] = buttons;
                // The catalogue button toggles: if any of its topic buttons is active it hides
                // them all, otherwise it shows them all. For example, three hidden topics all
                // become visible, and confirming again hides all three.
                CreateButton("Catalog" + node.ID, node).Confrim.DownEvent.AddListener(() => ShowTopics(node, !buttons.Any(b => b.activeSelf)));
                foreach (var child in node.Childrens)
                {
                    var topic = child;
                    var button = CreateButton("Topic" + topic.ID, topic);
                    button.Confrim.DownEvent.AddListener(() => topic.ConfrimDown?.Invoke());
                    button.gameObject.SetActive(false);
                    buttons.Add(button.gameObject);
                }
            }
        }

        private WgButton CreateButton(string name, TreeNode node)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = gameObject.layer;
            // Without a tree container the buttons go straight under the form.
            go.transform.SetParent(tree != null ? tree : transform, false);
            go.AddComponent<Image>().sprite = node.Sprite;
            go.AddComponent<Text>().text = node.Name;
            return go.AddComponent<WgButton>();
        }

        private void ShowTopics(TreeNode catalog, bool show)
        {
            if (topics.TryGetValue(catalog, out var buttons))
            {
                buttons.ForEach(b => b.SetActive(show));
            }
        }

        private void ShowTopic(string name, Sprite image, List<HelpItem> items)
        {
            if (topicImage != null)
            {
                topicImage.sprite = image;
                topicImage.gameObject.SetActive(image != null);
            }
            if (topicTitle != null)
            {
                topicTitle.text = name;
            }
            if (topicContent != null)
            {
                // Each help row becomes its title and content on two lines, with a blank line
                // between rows. For example, rows ("A", "x") and ("B", "y") give "A\nx\n\nB\ny".
                // No rows give an empty text.
                topicContent.text = string.Join("\n\n", items.Select(item => item.Title + "\n" + item.Content));
            }
        }
    }
}
