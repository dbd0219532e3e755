/*
 * Holds default talent data. The Point value read from the file is kept as a baseline that Reset
 * restores. OnAfterItemParse must run before Reset; otherwise Reset sets Point to 0. TalentNodes
 * is hidden from the file.
 */
using System;
using System.Collections.Generic;
using FileHelpers;
using Fenratro.Resource;
using System.ComponentModel;

namespace Fenratro.Data
{
	public class DefaultTalentItem : Item, IResettable, IAfterItemParse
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

		/// <summary>
		/// Not written to the file. It holds the Point value captured after parsing.
		/// </summary>
		[FieldHidden]
		int originalPoint;

		[FieldOrder(25),
		 LinkTo("TalentNodes"),
         DisplayName("預設天賦")]
		public string NodeId;

		/// <summary>
		/// <para> 例如 JB,KIL </para>
		/// <para> 此參數用來記錄DefaultTalent的TalentNodes的內容 </para>
		/// </summary>
		[FieldHidden]
		public System.Collections.Generic.List<TalentItem> TalentNodes;

		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			// Captures the freshly parsed Point as the value Reset returns to.
			originalPoint = Point;
		}

		public void Reset()
		{
			// Goes through the Point setter, so listeners are notified only if the points have
			// changed since parsing.
			Point = originalPoint;
		}
	}
}
