/*
 * Collects command-line settings into fields: sort groups, view count, caret, filters and window
 * placement. File items gather in itemGroups until AddSortGroup closes them into a SortGroup under
 * the current sortType. SetSortType closes any pending items under the old type before it
 * switches. Every invalid value raises an Exception with a message for the user, and the OpenInfo
 * property packages the collected groups.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using SeldaDor.Text;

namespace SeldaDor
{
	public partial class ArgumentParser
	{
		/// <summary>
		/// These sentinels sit at the very bottom of the int range. ParsePoint only accepts
		/// unsigned digits for coordinates, so a sentinel in X can never clash with a parsed
		/// coordinate.
		/// </summary>
		public const int Value_NoConfig = -2147483648;
		public const int Value_LastExit = -2147483647;
		public const int Value_Auto = -2147483646;

		private OpenInfo.SortType sortType;
		private string[] encodingList;
		private ArrayList sortGroups;
		private ArrayList itemGroups;
		private int viewCount;
		private string activeFileId;
		private TextPos caretPos;
		private string inputFilterName;
		private string compareFilterName;
		private string nextTitle;
		private InputFilter[] filterList;

		public Point windowPosition;
		public Size windowSize;


		public OpenInfo OpenInfo
		{
			get
			{
				// A new OpenInfo is built on each get. Items still pending in itemGroups are left
				// out until AddSortGroup has been called.
				OpenInfo info = new OpenInfo();
				info.ActiveFileId = activeFileId;
				info.Groups = (OpenInfo.SortGroup[])sortGroups.ToArray(typeof(OpenInfo.SortGroup));
				info.ViewCount = viewCount;
				info.CaretPos = caretPos;
				return info;
			}
		}


		private void ParseArg(string arg)
		{
			ParseArg(arg, false);
		}

		// 入力フィルタが存在するかどうかを確認します。
		private string FindInputFilter(string filterName)
		{
			if (InputFilter.FindFilter(filterList, filterName) == null)
				throw new Exception("入力フィルタ \"" + filterName + "\" は存在しません。");

			return filterName;
		}

		private void SetSortType(string str)
		{
			OpenInfo.SortType type = String_to_SortType(str);

			// Pending items belong to the type that was in force when they were collected, so they
			// are grouped before sortType changes.
			if (itemGroups.Count != 0)
				AddSortGroup();

			if (type == OpenInfo.SortType.Unknown)
				throw new Exception("未知のソート方法 \"" + str + "\" が指定されました。");

			sortType = type;
		}

		private void AddSortGroup()
		{
			if (itemGroups.Count != 0)
			{
				sortGroups.Add(new OpenInfo.SortGroup((OpenInfo.ItemGroup[])itemGroups.ToArray(typeof(OpenInfo.ItemGroup)), sortType));
				itemGroups.Clear();
			}
		}

		private void SetViewCount(string str)
		{
			int count;
			try
			{
				// A non-numeric or overflowing string throws here. A null string converts to 0 and
				// is then rejected by the 1 to 64 range check.
				count = Convert.ToInt32(str);
			}
			catch (Exception)
			{
				throw new Exception("-ViewCountに指定された値が不正です。");
			}

			if (count <= 0 || 64 < count)
				throw new Exception("-ViewCountには1～64までの値を設定する必要があります。");

			viewCount = count;
		}

		private static OpenInfo.SortType String_to_SortType(string type)
		{
			// Only enum values 1 to 5 are tried, and each is matched case-sensitively by its
			// member name. Anything else yields Unknown.
			for (int i = 1; i < 6; ++i)
			{
				OpenInfo.SortType sort = (OpenInfo.SortType)i;
				if (type == sort.ToString())
					return sort;
			}

			return OpenInfo.SortType.Unknown;
		}

		private static Point ParsePoint(string name, string str)
		{
			if (str == "Auto")
				return new Point(Value_Auto, 0);

			if (str == "LastExit")
				return new Point(Value_LastExit, 0);

			// Only the exact form "(x,y)" is accepted, with unsigned digits and no spaces, for
			// example "(10,20)" gives Point(10,20). Digits that overflow int fail in Convert and
			// fall through to the error.
			Regex regex = new Regex("^\\(([0-9]+),([0-9]+)\\)$", RegexOptions.None);
			Match match = regex.Match(str);
			if (match.Success)
			{
				Point point = new Point(0, 0);
				try
				{
					point.X = Convert.ToInt32(match.Groups[1].ToString());
					point.Y = Convert.ToInt32(match.Groups[2].ToString());
					return point;
				}
				catch (Exception)
				{
				}
			}

			throw new Exception(name + " に指定された値が不正です。");
		}
	}
}
