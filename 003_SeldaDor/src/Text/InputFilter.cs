/*
 * Applies a named, ordered list of regex replacement rules to input text. It returns the final
 * text together with the position mapping that the rules build up. Setting Title also recomputes
 * Id, so FindFilter can match a filter by either form. GetFilter falls back to the shared Empty
 * filter, which has no rules and returns text unchanged. EmptyReplaceRegexList is declared before
 * Empty, so it is already set when Empty is built.
 */
using System;
using SeldaDor.Utility;

namespace SeldaDor.Text
{
	/// <summary>
	/// InputFilter は、入力データを処理するオブジェクトです。
	/// </summary>
	[System.Serializable]
	public class InputFilter
	{
		/// <summary>入力規則のリスト</summary>
		public ReplaceRegex[] RegexList;

		/// <summary>既定のコンストラクタ</summary>
		public InputFilter() : this(EmptyReplaceRegexList)
		{
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="regexList">入力規則のリスト</param>
		public InputFilter(ReplaceRegex[] regexList)
		{
			// The assignment goes through the Title setter, so id is derived at construction as
			// well.
			Title = "無名";
			RegexList = regexList;
		}
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="title">Title プロパティの値</param>
		/// <param name="regexList">入力規則のリスト</param>
		public InputFilter(string title, ReplaceRegex[] regexList)
		{
			Title = title;
			RegexList = regexList;
		}

		/// <summary>空のリスト</summary>
		private static ReplaceRegex[] EmptyReplaceRegexList = new ReplaceRegex[0];
		/// <summary>空のフィルタ</summary>
		public static InputFilter Empty = new InputFilter();


		/// <summary>入力された文字列を処理し、処理された後の文字列を返します。</summary>
		public ReplaceRegex.TargetData Operate(string text)
		{
			ReplaceRegex.TargetData target = new ReplaceRegex.TargetData(text);

			// Each rule receives the previous rule's text and mapping, so the order of RegexList
			// matters. An empty list returns the input with an empty mapping.
			for(int i=0; i<RegexList.Length; i++)
				target = RegexList[i].Operate(target);

			return target;
		}

		/// <summary>
		/// フィルタに入力規則が存在するかどうかを取得する。
		/// </summary>
		public bool IsEmpty
		{
			get{ return RegexList.Length == 0; }
		}

		/// <summary>
		/// フィルタのIDを取得する。
		/// </summary>
		public string Id
		{
			get{ return id; }
		}
		/// <summary>
		/// フィルタの名前。
		/// テキストエディタに指定するコマンド引数や、ファイルに保存するものはこれです。
		/// </summary>
		public string Title
		{
			get{ return title; }
			set{
				title = value;
				// Id is always derived from the current title and cannot be set on its own.
				id = AppUtility.NormalizeCommandName(value);
			}
		}
		/// <summary>タイトル</summary>
		private string title;
		/// <summary>コマンドに書くのに適したID</summary>
		private string id;

		/// <summary>指定された Name のフィルタを探して返す</summary>
		public static InputFilter FindFilter(InputFilter[] list, string name)
		{
			for(int i=0; i<list.Length; i++){
				// Title is tested before Id, and the first filter in list order that matches wins.
				// null means no match.
				if(list[i].Title.Equals(name) || list[i].Id.Equals(name))
					return list[i];
			}
			return null;
		}
		/// <summary>指定された Name のフィルタを返す。見つからなかったら空のフィルタを返す。</summary>
		public static InputFilter GetFilter(InputFilter[] list, string name)
		{
			InputFilter filter = FindFilter(list, name);
			if(filter == null)
				filter = InputFilter.Empty;

			return filter;
		}
	}
}
