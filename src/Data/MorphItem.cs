using System.Collections.Generic;
using System.Globalization;
using FileHelpers;
using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// A face shape: blend-shape weights by name. AppearanceItem.Morph lists the choices, of which
    /// one is picked at random.
    /// </summary>
    [DelimitedRecord("\t")]
    public class MorphItem : Item, IAfterItemParse
    {
        /// <summary>
        /// Pairs of name and weight, e.g. "browUp,0.5,jaw,20".
        /// </summary>
        [FieldOrder(5), DisplayName("臉型參數")]
        public string MorphCodeDes = string.Empty;

        /// <summary>
        /// MorphCodeDes read into name to weight.
        /// </summary>
        [FieldHidden]
        public Dictionary<string, float> Params = new Dictionary<string, float>();

        /// <summary>
        /// Reads MorphCodeDes; a name without a number is logged and left out.
        /// </summary>
        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            Params = new Dictionary<string, float>();
            if (string.IsNullOrEmpty(MorphCodeDes))
            {
                MorphCodeDes = string.Empty;
                return;
            }
            var values = MorphCodeDes.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values.Length; i += 2)
            {
                float weight;
                if (i + 1 < values.Length && float.TryParse(values[i + 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                {
                    Params[values[i].Trim()] = weight;
                }
                else
                {
                    Logger.LogError($"{GetType().Name} {Id} : {values[i]} 沒有數值");
                }
            }
        }
    }
}
