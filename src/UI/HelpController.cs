/*
 * Builds a two-level help catalog tree from the HelpCatalogType values and sends it to the view
 * through GenerateTreeView. Values below 100 become top nodes, and every larger value becomes a
 * child of the node whose ID is the value divided by 100; for example, 203 goes under 2. Leaf
 * nodes carry a ConfrimDown callback that loads the catalog image and the matching help items and
 * reports them through OnHelpCellClick. ExtendTreeNode opens a parent through EntendTree and runs
 * that callback, so it finds nothing until UpdateTree has built the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class HelpController : MonoBehaviour
    {
        public Action<List<TreeNode>> GenerateTreeView;
        public Action<string, Sprite, List<HelpItem>> OnHelpCellClick;
        public Action<TreeNode> EntendTree;

        Sprite CatalogSprite1;
        Sprite CatalogSprite2;
        StringTableController StringTable;
        List<HelpItem> helpList = new List<HelpItem>();

        private List<TreeNode> helpTreeNodes = new List<TreeNode>();

        public HelpController(Sprite s1, Sprite s2)
        {
            StringTable = new StringTableController();
            CatalogSprite1 = s1;
            CatalogSprite2 = s2;
            GetHelpItm();
        }

        void GetHelpItm()
        {
            // Help items are copied once when the controller is built; later data changes are not
            // seen.
            helpList = new List<HelpItem>();
            foreach (var HelpItem in Game.Data.Get<HelpItem>())
            {
                helpList.Add(HelpItem.Value);
            }
        }


        public void UpdateTree()
        {
            helpTreeNodes = new List<TreeNode>();
            foreach (HelpCatalogType type in Enum.GetValues(typeof(HelpCatalogType)))
            {
                int typeInt = (int)type;
                string catalogName = StringTable["HelpCatalogType" + typeInt];

                // Enum.GetValues returns the values sorted by value, so every parent node is
                // already in the list when its children arrive. A child whose parent value is
                // missing is dropped by the null-conditional add.
                if (typeInt < 100)
                {
                    TreeNode nodeData = new TreeNode()
                    {
                        ID = typeInt.ToString(),
                        Rank = 0,
                        Sprite = CatalogSprite1,
                        Name = catalogName,
                    };
                    // The node list is rebuilt on every call, so calling UpdateTree twice does not
                    // duplicate the tree.
                    helpTreeNodes.Add(nodeData);
                }
                else
                {
                    TreeNode nodeData = new TreeNode()
                    {
                        ID = typeInt.ToString(),
                        Rank = 1,
                        Sprite = CatalogSprite2,
                        Name = catalogName,
                        ConfrimDown = () =>
                        {
                            // This runs only on click. The image is loaded and the items are
                            // filtered on every click, using the typeInt, type and catalogName
                            // captured in this loop pass.
                            string imagePath = string.Format(GameConfig.HelpImagePath, typeInt);
                            Sprite topImage = Game.Resource.Load<Sprite>(imagePath);

                            List<HelpItem> sub = helpList.Where(x => x.CatalogType == type).ToList<HelpItem>();
                            OnHelpCellClick?.Invoke(catalogName, topImage, sub);
                        }
                    };

                    TreeNode parentNode = helpTreeNodes.Find(n => n.ID == (typeInt / 100).ToString());
                    parentNode?.Childrens.Add(nodeData);
                }

            }


            GenerateTreeView?.Invoke(helpTreeNodes);
        }

        public void ExtendTreeNode(HelpCatalogType type)
        {
            int parentType = (int)type / 100;

            TreeNode parentData = helpTreeNodes.Find(n =>
            {
                return n.ID == parentType.ToString();

            }
            );
            if (parentData == null) return;
            EntendTree?.Invoke(parentData);
            TreeNode data = parentData.Childrens.Find(n =>
            {
                return n.ID == ((int)type).ToString();
            }
            );

            if (data == null) return;
            data.ConfrimDown?.Invoke();
        }
    }
}
