using System.Collections.Generic;
using System.Linq;
using FileHelpers;
using Fenratro.Features.Wearing;
using Fenratro.Resource;

namespace Fenratro.Data
{
    /// <summary>
    /// Things an appearance wears: beards and a model per attach point. AppearanceItem.Wearing
    /// lists the choices, of which one is picked at random.
    /// </summary>
    [DelimitedRecord("\t")]
    public class WearItem : Item, IAfterItemParse
    {
        /// <summary>
        /// Beard meshes shown, e.g. "beard01,beard03".
        /// </summary>
        [FieldOrder(5), DisplayName("鬍子")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Beard = new List<string>();

        /// <summary>
        /// A model per attach point, e.g. "(ha_Hand_R,wp_fan01)(ha_Head,ac_hat02)"; points not
        /// named hold an empty string, which the avatar skips.
        /// </summary>
        [FieldOrder(10), DisplayName("配件")]
        [FieldConverter(typeof(EnumStringDictionaryConverter<AttachPointType>))]
        public Dictionary<AttachPointType, string> WearParams = new Dictionary<AttachPointType, string>();

        public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            if (Beard == null)
            {
                Beard = new List<string>();
            }
            if (WearParams == null)
            {
                WearParams = new Dictionary<AttachPointType, string>();
            }
            foreach (var key in WearParams.Keys.ToArray())
            {
                if (WearParams[key] == null)
                {
                    WearParams[key] = string.Empty;
                }
            }
        }
    }
}
