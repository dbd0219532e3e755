/*
 * An inventory item that carries a skill tree. The tree is loaded from the path
 * "SkillTree/{SkillTreeId}" into a GameBidirectionalTree. Loading also records a root node as
 * FirstSkill, points each node item's Parent back to this object, and files the items into
 * per-type lists without repeating an Id. The tree is built during OnAfterItemParse when the
 * application is playing. Otherwise it is built on first access to SkillTree or FirstSkill, using
 * the global Game.Data. Changing SkillTreeId clears the cached tree so that it loads again.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using FileHelpers;
using Fenratro.Data.Graph;
using Fenratro.Data.Converter;
using Fenratro.Utility;
using UnityEngine;
using Fenratro.Resource;

namespace Fenratro.Data
{
    public class SkillTreeItem : InventoryItem, ISkillTree, IBaseData
    {
        private int maxExp;
        [FieldOrder(70)]
        public int MaxExp
        {
            get { return maxExp; }
            set
            {
                if(maxExp == value)
                {
                    return;
                }
                maxExp = value;
                OnPropertyChanged("MaxExp");
            }
        }

        private string skillTreeId;
        [FieldOrder(80)]
        public string SkillTreeId
        {
            get { return skillTreeId; }
            set
            {
                if (skillTreeId == value)
                {
                    return;
                }
                skillTreeId = value;
                // Clearing these forces the next SkillTree or FirstSkill access to reload. _skills
                // is left as it is; CreateSkillTree only adds items whose Id is not already in
                // their type's list.
                _tree = null;
                _firstSkill = null;
                OnPropertyChanged(nameof(FirstSkill));
                OnPropertyChanged(nameof(SkillTree));
                OnPropertyChanged(nameof(SkillTreeId));
            }
        }

        private HurtType attackType;
        [FieldOrder(90)]
        public HurtType AttackType
        {
            get { return attackType; }
            set
            {
                if(attackType == value)
                {
                    return;
                }
                attackType = value;
                OnPropertyChanged("AttackType");
            }
        }

        private float yinAndYang;
        [FieldOrder(120)]
        public float YinAndYang
        {
            get { return yinAndYang; }
            set
            {
                if(yinAndYang == value)
                {
                    return;
                }
                yinAndYang = value;
                // Also raises a notification for "YinYangColor", so anything bound to that name
                // refreshes along with YinAndYang.
                OnPropertyChanged("YinYangColor");
                OnPropertyChanged(nameof(YinAndYang));
            }
        }

        private List<string> characterOnlyList;
        [FieldOrder(150)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> CharacterOnlyList
        {
            get { return characterOnlyList; }
            set
            {
                if(characterOnlyList == value)
                {
                    return;
                }
                characterOnlyList = value;
                OnPropertyChanged(nameof(CharacterOnlyList));
            }
        }

        /// <summary>
        /// One list per node type. The constructor creates lists for exactly four types, so the
        /// indexer below throws for any key not in the dictionary. The lists stay empty until a
        /// tree is loaded.
        /// </summary>
        [FieldHidden]
        private readonly Dictionary<SkillNodeType, List<SkillNodeItem>> _skills;

        [FieldHidden]
        public List<SkillNodeItem> this[SkillNodeType index] => _skills[index];

        [FieldHidden]
        private SkillNodeItem _firstSkill;

        [FieldHidden]
        public SkillNodeItem FirstSkill
        {
            get
            {
                // If Load returns null, _tree stays null: each later access tries again, and
                // FirstSkill returns null.
                if (_tree == null)
                {
                    CreateSkillTree(Game.Data);
                }
                return _firstSkill;
            }
        }

        [FieldHidden]
        private GameBidirectionalTree<SkillNode> _tree;

        [FieldHidden]
        public GameBidirectionalTree<SkillNode> SkillTree
        {
            get
            {
                if (_tree == null)
                {
                    CreateSkillTree(Game.Data);
                }
                    
                return _tree;
            }
        }

        /// <summary>
        /// Enumerates through SkillTree, so calling it triggers loading. A yielded item can be
        /// null, because CreateSkillTree allows vertices with no item.
        /// </summary>
        public IEnumerable<SkillNodeItem> GetNodes()
        {
            foreach (var node in SkillTree.Vertices)
            {
                yield return node.Item;
            }
        }

        private void CreateSkillTree(IDataProvider data)
        {
            var settings = new SkillTreeSerializerSettings(data);
            _tree = GameBidirectionalTree<SkillNode>.Load($@"SkillTree/{SkillTreeId}",
                settings);
            if (_tree != null)
            {
                foreach (var node in _tree.Vertices)
                {
                    // A vertex with no incoming edges counts as the first skill. If there are
                    // several, the last one visited is kept.
                    if(_tree.InDegree(node) == 0)
                    {
                        _firstSkill = node.Item;
                    }
                    if(node.Item != null)
                    {
                        node.Item.Parent = this;
                        // Matches by Id, so reloading the same tree does not add the same item
                        // twice.
                        if(!_skills[node.Item.Type].Exists(s => s.Id.Equals(node.Item.Id)))
                        {
                            _skills[node.Item.Type].Add(node.Item);
                        }
                    }
                }
            }
        }

        public override void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // When the application is not playing, both the base parse step and the tree build are
            // skipped; the tree then loads on first access.
            if(!Application.isPlaying)
            {
                return;
            }
            base.OnAfterItemParse(res, data);
            CreateSkillTree(data);
        }

        public SkillTreeItem()
        {
            // The four node-type lists exist from construction on, so the indexer and
            // CreateSkillTree can use them before any tree is loaded.
            _skills = new Dictionary<SkillNodeType, List<SkillNodeItem>> 
            {
                {SkillNodeType.Active,      new List<SkillNodeItem>()},
                {SkillNodeType.Passive,     new List<SkillNodeItem>()},
                {SkillNodeType.Operative,   new List<SkillNodeItem>()},
                {SkillNodeType.PropertyAdd, new List<SkillNodeItem>()}
            };
        }
    }
}
