using System;
using STC = System.Text.Encoding;

#if Unix
    using RkSDT = SeldaDor.Text.SharpDevText;
    using DiffType = SeldaDor.Diff.Old.DiffType;
    using TextDiff = SeldaDor.Diff.Old.TextDiff;
#else
    using DiffType = SeldaDor.Diff.DiffType;
    using TextDiff = SeldaDor.Diff.TextDiff;
#endif

namespace SeldaDor.TextLayout
{
	public partial class DiffData_Double
	{
		#region ItemType
		public DiffData_Double.ItemType[] items = null;

		public DiffData_Double(int count)
		{
			items = new DiffData_Double.ItemType[count+1];
			isPixel = false;
		}
		public int Count
		{
			get
			{
				return items.Length -1;
			}
		}
		public DiffData_Double.ItemType this[int n]
		{
			get
			{
				return items[n];
			}
		}

		public bool isPixel = false;
		public bool IsPixel
		{
			get
			{
				return isPixel;
			}
			set
			{
				isPixel = value;
			}
		}

		#region public ItemType

		#region public class ItemType : ItemType

		public struct ItemType
		{
			public int pos;
			public SeldaDor.Diff.DiffType type;
			public ItemType(int pos, SeldaDor.Diff.DiffType type)
			{
				this.pos = pos;
				this.type = type;
			}
		}

		#endregion public class ItemType : ItemType

		#endregion public ItemType

		#endregion ItemType

		public static DiffData_Double[] Convert(DiffData_Single[] items, DiffType type)
		{
			var ret = new DiffData_Double[items.Length];
			for (int i=0; i < items.Length; ++i)
			{
				ret[i] = DiffData_Double.Convert(items[i], type);
			}
			return ret;
		}
		public static DiffData_Double[] Merge(DiffData_Single[] left, DiffData_Single[] right)
		{
			var ret = new DiffData_Double[left.Length];
			for (int i=0; i < left.Length; ++i)
			{
				ret[i] = DiffData_Double.Merge(left[i], right[i]);
			}
			return ret;
		}
	}
}
