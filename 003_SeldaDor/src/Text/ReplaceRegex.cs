/*
 * Holds one regex replacement rule and applies it while recording which output ranges came from
 * which input ranges. The replacement string is parsed once into parts, each a literal text
 * optionally followed by a capture group number. Replacement rebuilds the escaped string from
 * those parts. Operate builds a new mapping list from the incoming one and passes it to a
 * ReplaceProcesser whose Replace method serves as the MatchEvaluator. Operate then records the
 * unmatched tail. The processer's srcIndex and destIndex advance together as text is copied or
 * replaced.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Text;

namespace SeldaDor.Text
{
	/// <summary>文字列置換規則</summary>
	[System.Serializable]
	public struct ReplaceRegex
	{
		/// <summary>検索文字のパターン。正規表現。</summary>
		private Regex pattern;
		/// <summary>置換文字のパターン。1文字ずつの配列</summary>
		private ReplacementPart[] replacement;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ReplaceRegex(string pattern, string replacement)
		{
			// Multiline makes ^ and $ match at each line. replacement is assigned first because a
			// struct constructor must set every field before it can call the Replacement setter.
			this.pattern		= new Regex(pattern, RegexOptions.Multiline);
			this.replacement	= null;
			Replacement			= replacement;
		}

		/// <summary>データ</summary>
		public struct TargetData
		{
			/// <summary>テキスト</summary>
			public string			Text;
			/// <summary>対応表</summary>
			public IntRangeMappingList		Mapping;

			/// <summary>初期化</summary>
			public TargetData(string text)
			{
				this.Text = text;
				this.Mapping = new IntRangeMappingList();
			}
		}

		/// <summary>タイトル</summary>
		public string Title
		{
			// Example: pattern a(b) with replacement x\1 gives the title "a(b)" → "x\1".
			get{ return "\"" + Pattern + "\" → \"" + Replacement + "\""; }
		}

		/// <summary>文字列置換規則に一致しなかった場合の値</summary>
		private static int BadMatchGroup
		{
			get{ return int.MaxValue; }
		}

		/// <summary>
		/// 検索文字のパターン
		/// </summary>
		public string Pattern
		{
			get{ return pattern.ToString(); }
			set{ pattern = new Regex(value, RegexOptions.Multiline); }
		}
		/// <summary>
		/// 置換文字のパターン
		/// </summary>
		public string Replacement
		{
			get{
				StringBuilder text;

				text = new StringBuilder();
				for(int i=0; i<this.replacement.Length; i++){
					text.Append(this.replacement[i].ToString());
				}

				return text.ToString();
			}
			set{
				ArrayList reList;

				reList = new ArrayList();

				// Literal text collects in repart.Text. A backslash followed by a digit closes the
				// current part with that group number and starts a new part. Example: a\1b\n gives
				// parts {a, 1} and {b plus newline, no group}.
				int textBeginIndex = 0;
				ReplacementPart repart = new ReplacementPart();
				repart.Text = "";
				for(int i=0; i<value.Length; i++){
					// A backslash as the last character is not treated as an escape and stays
					// literal through the final Substring.
					if(value[i] == '\\' && i + 1 < value.Length){
						repart.Text += value.Substring(textBeginIndex, i - textBeginIndex);
						textBeginIndex = i + 2;

						switch(value[i+1]){
							case 'n':
								repart.Text += "\n";
								break;
							case '\\':
								repart.Text += "\\";
								break;
							case 't':
								repart.Text += "\t";
								break;
							default:
								try{
									// Only one character follows the backslash, so only groups 0
									// to 9 can be referenced.
									repart.MatchGroup = Convert.ToInt32(value[i+1].ToString());
									reList.Add(repart);

									repart.Text = "";
								}
								catch{
									// For an escape such as \x the conversion fails and
									// textBeginIndex moves to x. The backslash is dropped and x
									// stays as literal text.
									textBeginIndex = i + 1;	//その後無視されます
								}
								break;
						}
						i++;
					}
				}
				// The final part always exists and carries BadMatchGroup, so the parts array is
				// never empty.
				repart.Text += value.Substring(textBeginIndex);
				repart.MatchGroup = BadMatchGroup;
				reList.Add(repart);

				replacement = (ReplacementPart[]) reList.ToArray(typeof(ReplacementPart));
			}
		}

		/// <summary>置換後文字列のパーツ</summary>
		[Serializable]
		private struct ReplacementPart
		{
			/// <summary>そのまま置換される文字</summary>
			public string	Text;
			/// <summary>MatchGroup.Success なグループの値</summary>
			public int		MatchGroup;

			public override string ToString()
			{
				// Backslashes are escaped first so the backslashes added for tab and newline are
				// not doubled. The setter then parses the result back to the same parts.
				string text = Text.Replace("\\", "\\\\");
				text = text.Replace("\t", "\\t");
				text = text.Replace("\n", "\\n");
				if(MatchGroup != BadMatchGroup)
					text += "\\" + MatchGroup;

				return text;
			}
		}
		/// <summary>入力された文字列を処理し、処理された後の文字列を返します。</summary>
		public TargetData Operate(TargetData data)
		{
			TargetData result;

			// Replace adds to the new mapping list, not to data.Mapping.
			result.Mapping = new IntRangeMappingList(data.Mapping);
			ReplaceProcesser processer = new ReplaceProcesser(this.replacement, result.Mapping);

			result.Text = pattern.Replace(data.Text, new MatchEvaluator(processer.Replace));

			// After the last match, the text from the end of that match to the end of input is
			// recorded as an unchanged range.
			processer.AddMappingItem(data.Text.Length);

			return result;
		}
		/// <summary>入力された文字列を処理し、処理された後の文字列を返します。</summary>
		public string Operate(string text)
		{
			return Operate(new TargetData(text)).Text;
		}

		/// <summary>Replace メソッドを持つクラス</summary>
		private class ReplaceProcesser
		{
			/// <summary>元の文字列のうち、まだ置換されていない部分の開始位置</summary>
			private int							srcIndex;
			/// <summary>置換後の文字列のうち、いま作ろうとしてる部分の開始位置</summary>
			private int							destIndex;
			/// <summary>置換後の文字列のパターン</summary>
			private ReplacementPart[]			replacement;
			/// <summary>置換前と置換後の対応関係を示すリスト</summary>
			private IntRangeMappingList			mapping;
			/// <summary>置換後の文字列を一時的に貯めるバッファ</summary>
			private StringBuilder				builder;

			public ReplaceProcesser(ReplacementPart[] replacement, IntRangeMappingList mapping)
			{
				this.replacement = replacement;
				this.mapping     = mapping;

				this.srcIndex  = 0;
				this.destIndex = 0;
				this.builder = new StringBuilder();
			}

			public string Replace(Match match)
			{
				// The gap between the previous match end and this match start was copied
				// unchanged, so it is recorded first.
				AddMappingItem(match.Index);

				for(int i=0; i<replacement.Length; i++){
					builder.Append( replacement[i].Text );

					if(replacement[i].MatchGroup != BadMatchGroup){
						Group group = match.Groups[replacement[i].MatchGroup];

						// Each inserted group is mapped from its input position to destIndex plus
						// what this match has produced so far. Example: input xab, pattern a(b),
						// replacement [\1]. First (0,0,1) is recorded for x. Then b at source 2
						// maps to destination 1 + 1 = 2, and the output is x[b].
						mapping.Add(new IntRangeMapping(group.Index, destIndex + builder.Length, group.Length));

						builder.Append( group.Value );
					}
				}

				string result;

				result = builder.ToString();

				// srcIndex skips the whole match and destIndex the whole replacement, keeping both
				// aligned for the next gap.
				srcIndex  += match.Length;
				destIndex += result.Length;
				// The builder is cleared so the next match starts from an empty buffer.
				builder.Remove(0, builder.Length);

				return result;
			}

			public void AddMappingItem(int currentSrcIndex)
			{
				int srcSubLength = currentSrcIndex - srcIndex;

				// An empty gap, as between adjacent matches, adds no mapping entry.
				if(srcSubLength == 0)
					return;

				mapping.Add(new IntRangeMapping(srcIndex, destIndex, srcSubLength));

				srcIndex  += srcSubLength;
				destIndex += srcSubLength;
			}
		}
	}
}
