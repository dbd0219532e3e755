/*
 * Holds a character's default skill data as a record row: description, skill book id, remaining
 * points, experience and the nodes already clicked. Each setter stores the value and raises
 * OnPropertyChanged only when it differs. FieldOrder fixes the column order in the file.
 */
using FileHelpers;
using System.Collections.Generic;
using System.ComponentModel;

namespace Fenratro.Data
{
    public class DefaultSkillItem : Item, IDefaultSkill
    {
        private string _des;
        [FieldOrder(5),
       DisplayName("說明")]
        public string Description
        {
            get { return _des; }
            set
            {
                if (string.Equals(_des, value)) return;
                _des = value;
                OnPropertyChanged("Description");
            }
        }

        private string bookId;
        [FieldOrder(10),
        DisplayName("技能書編號")]
        public string BookId
        {
            get { return bookId; }
            set
            {
                if (string.Equals(bookId, value)) return;
                bookId = value;
                OnPropertyChanged("BookId");
            }
        }

        int point;
        [FieldOrder(20),
        DisplayName("剩餘點數")]
        public int Point
        {
            get { return point; }
            set
            {
                if (point == value) return;
                point = value;
                OnPropertyChanged("Point");
            }
        }

        int curExp;
        [FieldOrder(25),
        DisplayName("經驗值")]
        public int CurrentExp
        {
            get { return curExp; }
            set
            {
                if (curExp == value)
                    return;

                curExp = value;
                OnPropertyChanged("CurrentExp");
            }
        }

        /// <summary>
        /// Setting this compares by reference, so adding to or removing from the existing list in
        /// place raises no change notification.
        /// </summary>
        private List<string> mClickedNodes = new List<string>();
        [FieldOrder(30),
        DisplayName("以點過")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> ClickedNodes
        {
            get { return mClickedNodes; }
            set
            {
                if (mClickedNodes == value)
                    return;

                mClickedNodes = value;
                OnPropertyChanged("ClickedNodes");
            }
        }
    }
}
