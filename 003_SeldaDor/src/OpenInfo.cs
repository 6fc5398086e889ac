/*
 * Describes which files to open and how, expands that description into text items, and inserts
 * those items into a ViewManager. The data is nested: Groups holds SortGroups, and each SortGroup
 * holds ItemGroups. An ItemGroup path takes one of three forms: a plain file, a path whose
 * segments beginning with '?' are regular expressions matched against directory and file names, or
 * a Subversion spec that expands into revision items. Open asks each SortGroup for its items,
 * which are collected and sorted, then inserts them at the active view and activates a file by id.
 * The Text_EqualTo methods compare paths only.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using SeldaDor.Text;
using SeldaDor.Svn;
using SeldaDor.Utility;

namespace SeldaDor
{
	/// <summary>
	/// ファイルのOpen情報を格納したクラス．
	/// </summary>
	public class OpenInfo
	{
		#region 変数や型の定義
		/// <summary>Open情報のグループの配列</summary>
		public SortGroup[] Groups;
		/// <summary>表示可能にするファイルの数(大きな数値の場合OpenInfo中のファイル数になる)</summary>
		public int ViewCount;
		/// <summary>Openに成功した時にActiveViewとなっているファイルのID</summary>
		public string ActiveFileId;
		/// <summary>キャレットの位置</summary>
		public TextPos CaretPos;

		/// <summary>Openテキスト アイテムのソートの種類</summary>
		public enum SortType {Unknown, None, ModifyTime, ModifyTime_Reverse, Title, Title_Reverse};

		#region ソート時のIComparerの定義
		/// <summary>
		/// These comparers are used by ArrayList.Sort in SortGroup.GetTextItems. Each one casts
		/// both arguments to TextItem, so the list must hold only TextItem objects. The _Reverse
		/// variants negate the result to give descending order.
		/// </summary>
		private class CompTextItem_By_ModifyTime : IComparer
		{
			public int Compare(Object x, Object y)
			{
				return ((TextItem)x).ModifyTime.CompareTo(((TextItem)y).ModifyTime);
			}
        }
        #endregion
		#region ソート時のIComparerの定義
		private class CompTextItem_By_ModifyTime_Reverse : IComparer
		{
			public int Compare(Object x, Object y)
			{
				return -((TextItem)x).ModifyTime.CompareTo(((TextItem)y).ModifyTime);
			}
        }
        #endregion
		#region ソート時のIComparerの定義
		private class CompTextItem_By_Title : IComparer
		{
			public int Compare(Object x, Object y)
			{
				return ((TextItem)x).Title.CompareTo(((TextItem)y).Title);
			}
        }
        #endregion
		#region ソート時のIComparerの定義
		private class CompTextItem_By_Title_Reverse : IComparer
		{
			public int Compare(Object x, Object y)
			{
				return -((TextItem)x).Title.CompareTo(((TextItem)y).Title);
			}
        }
        #endregion

		/// <summary>
		/// 一度のSort処理を行うファイルのグループ．
		/// </summary>
		public class SortGroup
		{
			/// <summary>ファイルグループの配列</summary>
			public ItemGroup[] ItemGroups;
			/// <summary>ソートの種類</summary>
			public SortType SortType;

			/// <summary>
			/// デフォルトコンストラクタ
			/// </summary>
			public SortGroup()
			{
				ItemGroups = new ItemGroup[0];
				SortType = SortType.None;
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="itemGroups"></param>
			public SortGroup(ItemGroup[] itemGroups, SortType sortType)
			{
				ItemGroups = itemGroups;
				SortType = sortType;
			}

			/// <summary>
			/// 結果のテキストアイテムの入力に必要なテキスト ソース オブジェクトを作る．
			/// </summary>
			/// <param name="filterList">入力フィルタのリスト</param>
			/// <returns>結果のテキストアイテムの入力に必要なテキスト ソース オブジェクト</returns>
			public TextItem[] GetTextItems(InputFilter[] filterList)
			{
				// Items from every ItemGroup are appended in group order into one list, and the
				// whole list is sorted once, so sorting mixes items from different item groups.
				// With None or Unknown no case matches and the append order is kept.
				// ArrayList.Sort is not stable, so items with equal keys may change their relative
				// order.
				ArrayList list = new ArrayList();
				foreach(ItemGroup group in ItemGroups) group.GetTextItems(list, filterList);
				switch(SortType)
				{
					case SortType.ModifyTime: list.Sort(new CompTextItem_By_ModifyTime()); break;
					case SortType.ModifyTime_Reverse: list.Sort(new CompTextItem_By_ModifyTime_Reverse()); break;
					case SortType.Title: list.Sort(new CompTextItem_By_Title()); break;
					case SortType.Title_Reverse: list.Sort(new CompTextItem_By_Title_Reverse()); break;
				}
				return (TextItem[])list.ToArray(typeof(TextItem));
			}

			/// <summary>
			/// 等しいかどうかを判定する。
			/// </summary>
			/// <param name="group">等しいか判定する対象</param>
			/// <returns>等しい場合true</returns>
			public bool Text_EqualTo(SortGroup group)
			{
				// Groups are compared position by position and only by path. SortType and each
				// group's encodings, filters and title are ignored, so the same paths listed in
				// another order count as unequal.
				if(ItemGroups.Length != group.ItemGroups.Length) return false;
				for(int i = 0; i < ItemGroups.Length; i++)
				{
					if (!ItemGroups[i].Text_EqualTo(group.ItemGroups[i])) return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Openするファイルのグループ．
		/// </summary>
		public class ItemGroup
		{
			/// <summary>
			/// ファイルのパス<br>
			/// diffの場合は<br>
			///   &lt;相対パス&gt;
			///                        Subversion:&lt;Svnのパス&gt;[&lt;Rev1&gt;,&lt;Rev2&gt;]
			/// </summary>
			public string Path;
			/// <summary>読み込み時のエンコーディング</summary>
			public string[] EncodingList;
			/// <summary>入力フィルタのファイル名</summary>
			public string InputFilterName; 
			/// <summary>比較フィルタのファイル名</summary>
			public string CompareFilterName;
			/// <summary>ファイルのタイトル</summary>
			public string Title;

			/// <summary>
			/// デフォルトコンストラクタ
			/// </summary>
			public ItemGroup()
			{
				// These encoding names are turned into Encoding objects by
				// EncodingName_to_Encoding only when items are built.
				EncodingList = AppUtility.JapaneseEncodingNameList;
				Path = null;
				InputFilterName = null;
				CompareFilterName = null;
				Title = null;
			}

			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="path">ファイルのパス</param>
			/// <param name="encodngList">エンコーディングのリスト</param>
			/// <param name="inputFilterName">入力フィルタ</param>
			/// <param name="compareFilterName">比較フィルタ</param>
			/// <param name="title">ファイルのタイトル</param>
			public ItemGroup(string path, string[] encodngList, string inputFilterName, string compareFilterName, string title)
			{
				Path = path;
				EncodingList = encodngList;
				InputFilterName = inputFilterName;
				CompareFilterName = compareFilterName;
				Title = title;
			}

			/// <summary>
			/// 結果のテキストアイテムのリストを作る．
			/// </summary>
			/// <param name="filterList">入力フィルタのリスト</param>
			/// <returns>結果のテキストアイテムに必要なテキスト ソース オブジェクトのリスト</returns>
			public void GetTextItems(ArrayList list, InputFilter[] filterList)
			{
				// Openするファイルのリストを作る．
				int count = list.Count;
				// count is the list length before this group adds anything, so the title loop
				// below renames only the items this group added and leaves earlier groups' items
				// untouched.
				GetTextItems_Impl(list, filterList);

				// タイトルが設定されている場合, すべてのファイルのタイトルを設定する．
				if(Title != null)
				{
					for(int i = count; i < list.Count; i++)
					{
						TextItem item = (TextItem)list[i];
						item.Title = Title;
						item.ShortTitle = Title;
					}
				}
			}

			/// <summary>
			/// GetTextItems関数から呼ばれ, 結果のテキストアイテムのリストを作る．
			/// </summary>
			/// <param name="filterList">入力フィルタのリスト</param>
			/// <param name="list">配列を返すコレクション</param>
			/// <returns>結果のテキストアイテムに必要なテキスト ソース オブジェクトのリスト</returns>
			private void GetTextItems_Impl(ArrayList list, InputFilter[] filterList)
			{
				// 入力フィルタ, 比較フィルタを求める．  
				InputFilter inputFilter = InputFilter.GetFilter(filterList, InputFilterName);
				// Both filters are looked up by name in filterList, and the same pair is given to
				// every item this group creates, whether from Subversion, a single file or a
				// wildcard match.
				InputFilter compareFilter = InputFilter.GetFilter(filterList, CompareFilterName);

				// Pathが無い場合, アイテムなしを返す.
				if(Path == null) return;

				// Svnのリビジョン比較の場合, リビジョンのリストを返す．
				if(GetTextItems_Svn(list, inputFilter, compareFilter)) return;

				// エンコーディングのリストを求める．
				Encoding[] encoding = AppUtility.EncodingName_to_Encoding(EncodingList);

				// ワイルド カードが存在しない場合, ファイルを返す．
				int i = Path.IndexOf("?");
				// With no '?' the path is taken as exactly one file, and no existence check is
				// made here; "D:/a/b.txt" gives one item.
				if(i == -1)
				{
					list.Add(new TextItem(new TextSource_File(Path, encoding), inputFilter, compareFilter));
					return;
				}

				// 次の'?'の位置を求める．
				if(i == 0 || (Path[i - 1] != '/' && Path[i-1] != '\\')) throw new Exception(); // Pathの使用方法が間違っています
				int j = Path.IndexOf('/', i + 1);

				// ディレクトリのリストを作る．
				ArrayList dirList = new ArrayList();
				ArrayList dirList2 = new ArrayList();
				// Substring(0, i - 1) drops the separator before the first '?', so "D:/log/?x"
				// starts from the directory "D:/log".
				dirList.Add(new DirectoryInfo(Path.Substring(0, i - 1)));
				while(j != -1)
				{
					// '?'が現れた場合, マッチするディレクトリのリストに絞る．
					if(Path[i] == '?')
					{
						// '?'から次の'/'までを正規表現に変換して, 正規表現にマッチするディレクトリをすべて格納する.
						Regex regex = new Regex("^" + Path.Substring(i + 1, j - (i + 1)) + "$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
						// Matches from all current directories are collected in dirList2. The
						// lists are then swapped, so dirList holds the matches and dirList2 is the
						// emptied list, ready to collect the next stage, including the final file
						// matches.
						for(int k = 0; k < dirList.Count; k++) AddMatchDirs(((DirectoryInfo)dirList[k]).GetDirectories(), regex, dirList2);
						dirList.Clear();
						ArrayList tmp = dirList;
						dirList = dirList2;
						dirList2 = tmp;
					}

					// '?'が現れない場合, ディレクトリのリストを絞る．
					else
					{
						// A literal segment replaces each directory with its child of that name
						// and drops directories where that child does not exist. Iterating
						// backward keeps RemoveAt from shifting entries not yet visited.
						string path = Path.Substring(i, j - i);
						for(int k = dirList.Count - 1; k >= 0; k--)
						{
							DirectoryInfo dir = (DirectoryInfo)dirList[k];
							DirectoryInfo dir2 = new DirectoryInfo(System.IO.Path.Combine(dir.FullName, path));
							if(dir2.Exists) dirList[k] = dir2;
							else dirList.RemoveAt(k);
						}
					}

					// i, jを次の'?'の位置に移動する．
					i = j + 1;
					// i now points at the start of the next segment. When no '/' remains, j is -1
					// and the last segment is handled after the loop as a file name.
					j = Path.IndexOf('/', i + 1);
				}

				// Pathの終端が'/'の場合, この処理を抜ける．
				if(i == Path.Length) throw new Exception();

				// 正規表現にマッチするファイルを登録する.
				if(Path[i] == '?')
				{
					// '?'から終端までを正規表現に変換して, 正規表現にマッチするファイルをすべて格納する.
					Regex regex = new Regex("^" + Path.Substring(i + 1) + "$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
					// The last segment matches files, and the directory list left after the loop
					// is reused to hold them.
					for(int k = 0; k < dirList.Count; k++) AddMatchDirs(((DirectoryInfo)dirList[k]).GetFiles(), regex, dirList2);

					// ファイルリストに格納する.
					for(int k = 0; k < dirList2.Count; k++) list.Add(new TextItem(new TextSource_File(((FileSystemInfo)dirList2[k]).FullName, encoding), inputFilter, compareFilter));
				}
				// 完全な形(Path == "hoge/hoge2/hoge3"の形式)のファイル名が現れた場合, dirListの各要素と完全な形を
				// 足してからファイルの存在をしらべ，存在するファイルをリストに登録する．
				else
				{
					// The literal final segment is appended with '/' to each surviving directory's
					// full name, and only files that exist are added, so zero matches add nothing.
					string path = "/" +  Path.Substring(i);
					for(int k = 0; k < dirList.Count; k++)
					{
						string file = ((DirectoryInfo)dirList[k]).FullName + path;
						if(File.Exists(file)) list.Add(new TextItem(new TextSource_File(file, encoding), inputFilter, compareFilter));
					}
				}
			}

			/// <summary>
			/// GetTextItems_Impl関数から呼ばれ, 結果のテキストアイテムのリストを作る．
			/// </summary>
			/// <param name="filterList">入力フィルタのリスト</param>
			/// <param name="list">配列を返すコレクション</param>
			/// <returns>結果のテキストアイテムに必要なテキスト ソース オブジェクトのリスト</returns>
			private bool GetTextItems_Svn(ArrayList list, InputFilter inputFilter, InputFilter compareFilter)
			{
				// Pathが「Subversion:</path/to/repos>[<Rev1>,<Rev2>]」の場合, Rev1(あれば)とRev2の変更点をリストに返す．
				Regex regSVN = new Regex(@"^Subversion:(.*)\[(.*?)\]$");
				// Group 1 takes everything before the final bracket pair and group 2 the text
				// inside it; both are passed to EnumRevision as strings. The pattern is anchored
				// and case-sensitive, so any other path returns false and falls through to file
				// handling.
				Match mSVN = regSVN.Match(Path);
				if(!mSVN.Success) return false;

                SvnWrapper svn = new SvnWrapper();
				SvnWrapper.SvnItem[] items = svn.EnumRevision(mSVN.Groups[1].ToString(), mSVN.Groups[2].ToString());
				foreach(SvnWrapper.SvnItem item in items)
				{
					// One TextItem is made per SvnItem, all with the same filters. Returning true
					// tells the caller the path has been fully handled.
					list.Add(new TextItem(new TextSource_Svn(item), inputFilter, compareFilter));
				}
				return true;
			}

			/// <summary>
			/// 等しいかどうかを判定する。
			/// </summary>
			/// <param name="group">等しいか判定する対象</param>
			/// <returns>等しい場合true</returns>
			public bool Text_EqualTo(ItemGroup group)
			{
				// Only Path is compared, so groups that differ only in encodings, filters or title
				// count as equal.
				return Path == group.Path;
			}

			/// <summary>表示上使用するタイトル(デフォルトのタイトル)</summary>
			public string DisplayTitle
			{
				get
				{
					// A null Path gives a null title, which OpenInfo.Title skips.
					if(Path == null) return null;
					
					// '/' or '\'でファイル名に区切る．'?'が現れた場合，残りはファイル名として扱う．
					string[] elems = Path.Split('/', '\\');
					// index tracks the character offset where the current element starts; each
					// element adds its length plus one for the separator it was split on.
					int index = 0;
					for(int i = 0; i < elems.Length; i++)
					{
						if(elems[i].Length != 0 && elems[i][0] == '?')
						{
							// From the first '?' element onward, the remainder is re-split on '/'
							// only, which keeps backslashes inside the expression. For example,
							// "D:\src\?a\d+" gives "?a\d+" rather than "d+". A path ending in a
							// separator gives "".
							elems = Path.Substring(index).Split('/');
							break;
						}
						else
						{
							index += (elems[i].Length + 1);
						}
					}

					// ファイル名を返す．
					return elems[elems.Length - 1];
				}
			}

			/// <summary>
			/// マッチしたファイルのみを格納する．
			/// </summary>
			/// <param name="items">すべてのファイルのリスト</param>
			/// <param name="regex">正規表現</param>
			/// <param name="list">マッチしたファイルが格納される</param>
			private static void AddMatchDirs(FileSystemInfo[] items, Regex regex, ArrayList list)
			{
				for(int i = 0; i < items.Length; i++)
				{
					// Only the entry's Name, without its directory, is tested. The method serves
					// both directories and files, since both derive from FileSystemInfo.
					if(regex.IsMatch(items[i].Name)) list.Add(items[i]);
				}
			}
		}
		#endregion

		#region	メソッド

		/// <summary>
		/// ファイル読み込みルーチン．
		/// </summary>
		/// <param name="manager">ビューマネージャー</param>
		/// <param name="filterList">入力フィルタのリスト</param>
		public void Open(ViewManager manager, InputFilter[] filterList)
		{
			// 表示可能にするファイルの数を登録する．
			if(ViewCount != 0) manager.ViewCountMax = ViewCount;
			
			// ファイルを登録する．
			int index = Math.Max(manager.ActiveViewIndex, 0);
			// A ViewCount of 0 leaves the manager's maximum unchanged. Insertion starts at the
			// active view index, or at 0 when that index is negative. Each sort group's items go
			// right after the previous group's, so group order is kept.
			for(int j = 0; j < Groups.Length; j++)
			{
				TextItem[] textItems = Groups[j].GetTextItems(filterList);
				manager.Insert(index, textItems);
				index += textItems.Length;
			}

			// ActiveViewの登録先のファイルを指定する．
			if(ActiveFileId.Length != 0)
			{
				// Activation runs after every item has been inserted, so the id can refer to any
				// of them. CaretPos goes to the file found by that id.
				manager.SetActiveView_ById(ActiveFileId, CaretPos);
			}
		}

		/// <summary>
		/// 等しいかどうかを判定する。
		/// </summary>
		/// <param name="info">等しいか判定する対象</param>
		/// <returns>等しい場合true</returns>
		public bool Text_EqualTo(OpenInfo info)
		{
			// Sort groups are compared in order, and they compare only paths. ViewCount,
			// ActiveFileId and CaretPos play no part.
			if(Groups.Length != info.Groups.Length) return false;
			for(int i = 0; i < Groups.Length; i++)
			{
				if(!Groups[i].Text_EqualTo(info.Groups[i])) return false;
			}
			return true;
		}

		/// <summary>OpenInfoのタイトル</summary>
		public string Title
		{
			get
			{
				StringBuilder st = new StringBuilder();
				for(int i = 0; i < Groups.Length; i++)
				{
					SortGroup group = Groups[i];
					for(int j = 0; j < group.ItemGroups.Length; j++)
					{
						string title = group.ItemGroups[j].DisplayTitle;
						if(title != null)
						{
							// The 64-character limit is checked before a title is appended, so the
							// result can exceed 64 by the length of one title. Titles a.txt and
							// b.txt give "a.txt" , "b.txt".
							if(st.Length >= 64)
							{
								st.Append("\" , ...");
								return st.ToString();
							}
							if(st.Length != 0) st.Append("\" , \"");
							else st.Append("\"");
							st.Append(title);
						}
					}
				}
				// This closes the last quoted title; if every title is null, the result is a
				// single quote character.
				st.Append("\"");
				return st.ToString();
			}
		}

		/// <summary>
		/// ファイルを開くのに何も指定していない場合.
		/// </summary>
		public bool IsEmpty
		{
			// Only the number of sort groups counts, so a sort group with no item groups or only
			// null paths still makes this false.
			get { return Groups.Length == 0; }
		}

		#endregion
	}
}
