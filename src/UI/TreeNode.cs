using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A node of a tree view (the help catalogue): its id, its depth (Rank, 0 at the top), its
    /// icon and name, what confirming it does, and its children.
    /// </summary>
    public class TreeNode
    {
        public string ID { get; set; }

        public int Rank { get; set; }

        public Sprite Sprite { get; set; }

        public string Name { get; set; }

        public Action ConfrimDown { get; set; }

        public List<TreeNode> Childrens { get; } = new List<TreeNode>();
    }
}
