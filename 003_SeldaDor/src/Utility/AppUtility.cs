/*
 * Gives the per-user settings folder and the config file path, turns menu titles into command
 * names, and converts between encoding names and Encoding objects. The candidate list for
 * automatic detection is built once from japaneseEncodingNameList and is shared, so its order is
 * the order in which detection tries encodings. Callers that may change a list get a clone.
 */
using System;
using System.IO;
using System.Text;

namespace SeldaDor.Utility {
	/// <summary>
	/// アプリケーション共通の処理（ユーザー設定フォルダ、文字コードのリスト、コマンド名）
	/// </summary>
	public static class AppUtility {
		/// <summary>自動判別で試す文字コードの名前（メニューの順）</summary>
		private static readonly string[] japaneseEncodingNameList = {
			"shift_jis", "iso-2022-jp", "euc-jp", "utf-8", "utf-16", "utf-16BE"
		};
		/// <summary>
		/// Built lazily under a lock on the name array; EncodingName_to_Encoding(null) returns this
		/// same instance.
		/// </summary>
		private static Encoding[] japaneseEncodingList;

		/// <summary>
		/// ユーザーごとの設定フォルダ。Unix ではその時の HOME の下（~/.config/Belrovik）になる。
		/// </summary>
		public static string GetUserDirPath() {
			string home = Environment.GetEnvironmentVariable("HOME");
			string dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			// HOME is used only on Unix. Elsewhere, or when HOME is empty, the ApplicationData
			// folder is used.
			if (Environment.OSVersion.Platform == PlatformID.Unix && !String.IsNullOrEmpty(home))
				dir = Path.Combine(home, ".config");
			return Path.Combine(dir, "Belrovik");
		}

		/// <summary>設定ファイル（XML）のパス</summary>
		public static string GetConfigFilePath() {
			return Path.Combine(GetUserDirPath(), "config.xml");
		}

		/// <summary>
		/// メニューのタイトルをコマンド名にする。"開く(&amp;O)..." は "開く"、"&amp;File" は "File"。
		/// </summary>
		public static string NormalizeCommandName(string title) {
			string name = title.Trim();
			if (name.EndsWith("...")) name = name.Substring(0, name.Length - 3);
			// Checks for a trailing four-character "(&X)" accelerator. "開く(&O)" has length 6, so i
			// is 2 and the name becomes "開く"; "&File" fails the check and only loses its "&".
			int i = name.Length - 4;
			if (i >= 0 && name[i] == '(' && name[i + 1] == '&' && name[i + 3] == ')') name = name.Substring(0, i);
			return name.Replace("&", "").Trim();
		}

		/// <summary>自動判別で試す文字コード（常に同じ配列を返す）</summary>
		public static Encoding[] JapaneseEncodingList {
			get {
				lock (japaneseEncodingNameList) {
					if (japaneseEncodingList == null)
						japaneseEncodingList = EncodingName_to_Encoding(japaneseEncodingNameList);
					return japaneseEncodingList;
				}
			}
		}

		/// <summary>自動判別で試す文字コードの名前</summary>
		public static string[] JapaneseEncodingNameList {
			get { return (string[])japaneseEncodingNameList.Clone(); }
		}

		/// <summary>名前から文字コードへ。null は自動判別のリスト。</summary>
		public static Encoding[] EncodingName_to_Encoding(string[] nameList) {
			if (nameList == null) return JapaneseEncodingList;
			Encoding[] list = new Encoding[nameList.Length];
			for (int i = 0; i < nameList.Length; i++)
				list[i] = Encoding.GetEncoding(nameList[i]);
			return list;
		}

		/// <summary>文字コードから名前へ（EncodingName_to_Encoding で戻せる名前）</summary>
		public static string[] Encoding_to_EncodingName(Encoding[] encodingList) {
			if (encodingList == null) return null;
			string[] list = new string[encodingList.Length];
			for (int i = 0; i < encodingList.Length; i++) {
				// WebName does not always give the same code page back (Mono names 50220 csISO2022JP).
				list[i] = encodingList[i].WebName;
				// Array.IndexOf compares with Equals, so an encoding equal to a detection
				// candidate gets that candidate's name from the list.
				int j = Array.IndexOf(JapaneseEncodingList, encodingList[i]);
				if (j != -1) list[i] = japaneseEncodingNameList[j];
			}
			return list;
		}

		/// <summary>設定の文字コード名から試すリストへ。null は自動判別。</summary>
		public static Encoding[] String_to_EncodingList(string name) {
			// Cloned so the caller can change its list without touching the shared one.
			if (name == null) return (Encoding[])JapaneseEncodingList.Clone();
			return new Encoding[] { Encoding.GetEncoding(name) };
		}
	}
}
