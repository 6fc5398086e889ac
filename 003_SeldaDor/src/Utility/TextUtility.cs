namespace SeldaDor.Utility {
	/// <summary>
	/// テキストの桁数の計算
	/// </summary>
	public static class TextUtility {
		/// <summary>
		/// text の begin から end までの桁数（半角 1、全角 2）。
		/// </summary>
		public static int GetColumnSize(string text, int begin, int end) {
			int size = 0;
			for (int i = begin; i < end; i++) {
				char c = text[i];
				if (c < 0x80 || (0xFF61 <= c && c <= 0xFF9F)) {
					size += 1;	// ASCII と半角カナ
				} else if (!char.IsLowSurrogate(c)) {
					size += 2;	// サロゲートペアは上位の方で 2 桁
				}
			}
			return size;
		}
	}
}
