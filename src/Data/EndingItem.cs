/*
 * Describes an ending as a record: its prefab name, its background music name and a Condition flow
 * graph. The graph is stored through BaseFlowGraphConverter. The two string setters raise
 * OnPropertyChanged only on an actual change.
 */
using System.ComponentModel;
using Fenratro.Flow;

namespace Fenratro.Data
{
    public class EndingItem : Item
    {
        string mPrefabName;
        [FileHelpers.FieldOrder(5), DisplayName("結局 Prefab 名稱")]
        public string PrefabName
        {
            get { return mPrefabName; }
            set
            {
                if (string.Equals(mPrefabName, value))
                    return;

                mPrefabName = value;
                OnPropertyChanged("PrefabName");
            }
        }

        string mBgmName;
        [FileHelpers.FieldOrder(10), DisplayName("背景音樂名稱")]
        public string BgmName
        {
            get { return mBgmName; }
            set
            {
                if (string.Equals(mBgmName, value))
                    return;

                mBgmName = value;
                OnPropertyChanged("BgmName");
            }
        }

        /// <summary>
        /// A public field rather than a property, so assigning it raises no change notification.
        /// </summary>
        [FileHelpers.FieldConverter(typeof(BaseFlowGraphConverter))]
        [FileHelpers.FieldOrder(20), DisplayName("條件")]
        public BaseFlowGraph Condition;
    }
}
