/*
 * Holds one tab-separated record of colors for a character's painted parts. The three garment
 * colors are stored as JSON text, hair as a color column and skin as a plain number.
 */
using Fenratro.Data;
using FileHelpers;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 角色立繪的部件資訊
	/// </summary>
	[DelimitedRecord("\t")]
	public class PartColorItem : Item
	{
		PartColor m_BodyColor;
		[FieldOrder(10)]
		[FieldConverter(typeof(JsonConverter<PartColor>))]
		[DisplayName("衣服顏色")]
		public PartColor BodyColor
		{
			get => m_BodyColor;
			set
			{
				// An assignment equal under the type's == operator is ignored, so no notification
				// is raised.
				if (m_BodyColor == value)
					return;
				m_BodyColor = value;
				OnPropertyChanged(nameof(BodyColor));
			}
		}

		PartColor m_FootColor;
		[FieldOrder(20)]
		[FieldConverter(typeof(JsonConverter<PartColor>))]
		[DisplayName("褲子顏色")]
		public PartColor FootColor
		{
			get => m_FootColor;
			set
			{
				if (m_FootColor == value)
					return;
				m_FootColor = value;
				OnPropertyChanged(nameof(FootColor));
			}
		}

		PartColor m_FeetColor;
		[FieldOrder(30)]
		[FieldConverter(typeof(JsonConverter<PartColor>))]
		[DisplayName("鞋子顏色")]
		public PartColor FeetColor
		{
			get => m_FeetColor;
			set
			{
				if (m_FeetColor == value)
					return;
				m_FeetColor = value;
				OnPropertyChanged(nameof(FeetColor));
			}
		}

		Color m_HairColor;
		[FieldOrder(40)]
		[FieldConverter(typeof(ColorConverter))]
		[DisplayName("頭髮顏色")]
		public Color HairColor
		{
			get => m_HairColor;
			set
			{
				if (m_HairColor == value)
					return;
				m_HairColor = value;
				OnPropertyChanged(nameof(HairColor));
			}
		}

		/// <summary>
		/// A plain field, so unlike the colors above, setting it raises no change notification.
		/// </summary>
		[FieldOrder(50)]
		[DisplayName("膚色")]
		public float SkinColor;
	}
}
