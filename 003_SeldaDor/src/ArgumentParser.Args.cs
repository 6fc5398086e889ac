/*
 * Parses command-line arguments into open settings. Each plain argument becomes an item group that
 * takes the encoding list, filters and pending title in effect at that moment. Each "-Name=value"
 * option changes those settings for the paths that follow it. The constructor sets the defaults,
 * passes every argument to ParseArg in order, then gathers the remaining paths into a sort group
 * with AddSortGroup.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using SeldaDor.Text;
using SeldaDor.Utility;

namespace SeldaDor
{
	public partial class ArgumentParser
	{
		/// <summary>
		/// コマンドラインを解析する．
		/// </summary>
		/// <param name="args">'-'で始まらない引数はパス, '-'で始まる引数は「-名前=値」の形のオプション</param>
		/// <param name="openEncoding">読み込み時のエンコーディング名(null の場合は自動判別)</param>
		/// <param name="inputFilterId">既定の入力フィルタ</param>
		/// <param name="compareFilterId">既定の比較フィルタ</param>
		/// <param name="filterList">入力フィルタのリスト</param>
		public ArgumentParser(string[] args, string openEncoding, string inputFilterId, string compareFilterId, InputFilter[] filterList)
		{
			this.filterList = filterList;
			sortType = OpenInfo.SortType.None;
			encodingList = ToEncodingNameList(openEncoding);
			sortGroups = new ArrayList();
			itemGroups = new ArrayList();
			viewCount = 0;
			activeFileId = "";
			caretPos = new TextPos(0, 0);
			inputFilterName = inputFilterId;
			compareFilterName = compareFilterId;
			nextTitle = null;
			// X and Width hold Value_NoConfig until -WindowPosition or -WindowSize sets them.
			windowPosition = new Point(Value_NoConfig, 0);
			windowSize = new Size(Value_NoConfig, 0);

			foreach (string arg in args)
				ParseArg(arg);

			// 残りのパスをグループにまとめる．
			AddSortGroup();
		}

		// 引数を一つ解析する．isPath が true の場合, '-'で始まっていてもパスとして扱う．
		private void ParseArg(string arg, bool isPath)
		{
			if (isPath || !arg.StartsWith("-"))
			{
				// Settings are taken as they stand now, so an option affects only the paths that
				// come after it.
				itemGroups.Add(new OpenInfo.ItemGroup(ToFullPath(arg), encodingList, inputFilterName, compareFilterName, nextTitle));
				// タイトルは次のパスにだけ付ける．
				nextTitle = null;
				return;
			}

			// Only the first '=' splits name from value, so "-NextTitle=a=b" gives the title
			// "a=b".
			int i = arg.IndexOf('=');
			string name = (i == -1) ? arg : arg.Substring(0, i);
			string value = (i == -1) ? null : arg.Substring(i + 1);
			Point point;
			// An option without '=' switches on null, so it always falls to default and throws,
			// even for a known name such as "-SortType".
			switch (value == null ? null : name)
			{
				case "-EncodingList": encodingList = ToEncodingNameList(value); break;
				case "-InputFilterName": inputFilterName = FindInputFilter(value); break;
				case "-CompareFilterName": compareFilterName = FindInputFilter(value); break;
				case "-NextTitle": nextTitle = value; break;
				case "-SortType": SetSortType(value); break;
				case "-ViewCount": SetViewCount(value); break;
				// The active file id goes through the same path conversion as the paths
				// themselves.
				case "-ActiveFileId": activeFileId = ToFullPath(value); break;
				case "-CaretPos":
					point = ParsePoint(name, value);
					caretPos = new TextPos(point.X, point.Y);
					break;
				case "-WindowPosition": windowPosition = ParsePoint(name, value); break;
				case "-WindowSize":
					point = ParsePoint(name, value);
					windowSize = new Size(point.X, point.Y);
					break;
				default:
					throw new Exception("未知のオプション \"" + arg + "\" が指定されました。");
			}
		}

		// パスを現在のフォルダからの絶対パスにする(フォルダ パターンは最初の'?'の前まで)．Subversion: の引数はそのまま．
		private static string ToFullPath(string path)
		{
			// For "dir?*.txt" only "dir" is resolved, and "?*.txt" is appended unchanged, so the
			// text after '?' never reaches GetFullPath.
			int i = path.IndexOf('?');
			string head = (i == -1) ? path : path.Substring(0, i);
			// An empty head (the path starts with '?') or any "Subversion:" argument is returned
			// as it was given.
			if (head.Length == 0 || path.StartsWith("Subversion:"))
				return path;
			return Path.GetFullPath(head) + path.Substring(head.Length);
		}

		// エンコーディング名のリストを求める．null の場合は自動判別のリスト．
		private static string[] ToEncodingNameList(string str)
		{
			return AppUtility.Encoding_to_EncodingName(AppUtility.String_to_EncodingList(str));
		}
	}
}
