/*
 * Decodes a whole stream with each candidate encoding and ranks the candidates; a recognised byte
 * order mark settles the result at once. Decode reads everything into memory and scores each
 * decoding with IsSameBytes and CountUnlikelyChars. It then sorts the candidates with IsBetter,
 * puts the leading group of equal scores in FirstDecoderList, and puts the rest in
 * NextEncodingList.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace SeldaDor.Utility {
	/// <summary>
	/// バイト列を候補の文字コードで読んでみて、もっともらしい順に並べる。
	/// BOM があればそれで決まる。なければ、読んだ文字列を書き戻して元のバイト列に戻らない
	/// （不正なバイトがある）候補を後ろに、次に日本語のテキストに出にくい文字の多い候補を後ろにする。
	/// </summary>
	public static class AutoTextDecoder {
		/// <summary>ひとつの候補の結果</summary>
		public class DecoderItem {
			public Encoding Encoding;
			public string Text;
			internal bool Invalid;
			internal int Unlikely;

			internal bool SameScore(DecoderItem r) {
				return Invalid == r.Invalid && Unlikely == r.Unlikely;
			}
		}

		/// <summary>判別の結果</summary>
		public class ResultType {
			/// <summary>いちばんよく読めた候補（同点は候補の順）</summary>
			public DecoderItem[] FirstDecoderList;
			/// <summary>残りの候補の文字コード（よく読めた順）</summary>
			public Encoding[] NextEncodingList;

			public DecoderItem FirstDecoder {
				get { return FirstDecoderList[0]; }
			}
		}

		public static ResultType Decode(Stream stream, Encoding[] encodingList) {
			MemoryStream buffer = new MemoryStream();
			stream.CopyTo(buffer);
			byte[] data = buffer.ToArray();

			ResultType result = new ResultType();
			Encoding bom = GetBomEncoding(data);
			if (bom != null) {
				DecoderItem item = new DecoderItem();
				item.Encoding = bom;
				// A candidate with the mark's code page replaces the mark's own encoding, so the
				// caller's instance is reported; if several match, the last one wins.
				foreach (Encoding e in encodingList) {
					if (e.CodePage == bom.CodePage) item.Encoding = e;
				}
				int bomLength = bom.GetPreamble().Length;
				// Decoding starts after the preamble so the mark is not part of Text.
				item.Text = item.Encoding.GetString(data, bomLength, data.Length - bomLength);
				result.FirstDecoderList = new DecoderItem[] { item };
				ArrayList next = new ArrayList(encodingList);
				next.Remove(item.Encoding);
				result.NextEncodingList = (Encoding[])next.ToArray(typeof(Encoding));
				return result;
			}

			DecoderItem[] items = new DecoderItem[encodingList.Length];
			for (int i = 0; i < items.Length; i++) {
				items[i] = new DecoderItem();
				items[i].Encoding = encodingList[i];
				items[i].Text = encodingList[i].GetString(data);
				// Marked invalid when encoding the text again does not reproduce the input bytes,
				// which shows bytes the encoding could not read.
				items[i].Invalid = !IsSameBytes(data, encodingList[i].GetBytes(items[i].Text));
				items[i].Unlikely = CountUnlikelyChars(items[i].Text);
			}
			// 安定な整列（同点は候補の順のまま）
			for (int i = 1; i < items.Length; i++) {
				DecoderItem x = items[i];
				int j = i;
				// Example: shift_jis valid with 0, utf-8 invalid, and euc-jp valid with 0 end up
				// as shift_jis, euc-jp, utf-8, and FirstDecoderList holds the first two.
				for (; j > 0 && IsBetter(x, items[j - 1]); j--)
					items[j] = items[j - 1];
				items[j] = x;
			}
			int firstCount = 1;
			while (firstCount < items.Length && items[firstCount].SameScore(items[0]))
				firstCount++;

			result.FirstDecoderList = new DecoderItem[firstCount];
			Array.Copy(items, result.FirstDecoderList, firstCount);
			result.NextEncodingList = new Encoding[items.Length - firstCount];
			for (int i = firstCount; i < items.Length; i++)
				result.NextEncodingList[i - firstCount] = items[i].Encoding;
			return result;
		}

		private static bool IsBetter(DecoderItem l, DecoderItem r) {
			// Validity decides first: a valid item beats an invalid one whatever their Unlikely
			// counts.
			if (l.Invalid != r.Invalid) return r.Invalid;
			return l.Unlikely < r.Unlikely;
		}

		private static Encoding GetBomEncoding(byte[] data) {
			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
				return new UTF8Encoding(true);
			if (data.Length >= 2 && data[0] == 0xFF && data[1] == 0xFE)
				return new UnicodeEncoding(false, true);
			if (data.Length >= 2 && data[0] == 0xFE && data[1] == 0xFF)
				return new UnicodeEncoding(true, true);
			return null;
		}

		private static bool IsSameBytes(byte[] l, byte[] r) {
			if (l.Length != r.Length) return false;
			for (int i = 0; i < l.Length; i++) {
				if (l[i] != r[i]) return false;
			}
			return true;
		}

		/// <summary>
		/// 日本語のテキストに出にくい文字（制御文字、半角カナ、日本語以外の文字など）の数。
		/// ASCII の文字（改行など）をひとつも含まないテキストも 1 つ数える。
		/// </summary>
		private static int CountUnlikelyChars(string text) {
			int count = 0;
			bool hasAscii = false;
			foreach (char c in text) {
				if (c < 0x80) hasAscii = true;
				if (c < 0x20) {
					// Among control characters, only tab, line feed, carriage return and form feed
					// are allowed.
					if (c != '\t' && c != '\n' && c != '\r' && c != '\f') count++;
				} else if (c < 0x7F || (0xA0 <= c && c <= 0xFF) || (0x0391 <= c && c <= 0x0451)
						|| (0x2000 <= c && c <= 0x27BF)		// 記号
						|| (0x3000 <= c && c <= 0x30FF)		// 全角の記号、ひらがな、カタカナ
						|| (0x4E00 <= c && c <= 0x9FFF)		// 漢字
						|| (0xFF01 <= c && c <= 0xFF60)) {	// 全角英数
				} else {
					count++;
				}
			}
			// Example: "abc" scores 0, while a non-empty text made only of kanji scores 1.
			if (!hasAscii && text.Length != 0) count++;
			return count;
		}
	}
}
