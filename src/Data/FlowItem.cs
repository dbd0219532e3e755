/*
 * Serves as an abstract base for flow records, which store a description and a JSON payload as
 * ordered columns and raise OnPropertyChanged on real changes only. ToString joins Id and
 * Description with a comma.
 */
using FileHelpers;
using System.ComponentModel;

namespace Fenratro.Data
{
    [Hidden]
    public abstract class FlowItem : Item
    {
        private string des;
        [FieldOrder(10)]
        public string Description
        {
            get { return des; }
            set
            {
                if (string.Equals(des, value)) return;
                des = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// The flow data is kept as one raw JSON string per row.
        /// </summary>
        private string json;
        [FieldOrder(20)]
        public string JsonData
        {
            get { return json; }
            set
            {
                if (string.Equals(json, value)) return;
                json = value;
                OnPropertyChanged("JsonData");
            }
        }

        public override string ToString()
        {
            return Id + "," + Description;
        }
    }
}
