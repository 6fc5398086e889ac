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
	public class DiffData_Single
	{
		#region ItemType
		public DiffData_Single.ItemType[] items = null;

		public DiffData_Single(int count)
		{
			items = new DiffData_Single.ItemType[count+1];
		}
		public int Count
		{
			get
			{
				return items.Length -1;
			}
		}
		public DiffData_Single.ItemType this[int n]
		{
			get
			{
				return items[n];
			}
		}

		#region public ItemType

		#region public class ItemType : ItemType

		public struct ItemType
		{
			public ItemType(int pos, int sameCount)
			{
				this.pos = pos;
				this.sameCount = sameCount;
			}
			public int pos, sameCount;
			public int diffPos
			{
				get
				{
					return pos + sameCount;
				}
			}
		}

		#endregion public class ItemType : ItemType

		#endregion public ItemType

		#endregion ItemType
	}
}
