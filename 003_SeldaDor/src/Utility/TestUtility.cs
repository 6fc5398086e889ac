/*
 * Asserts that two lists hold equal elements in the same order and, on failure, reports either
 * both counts or the index range that differs. Failure messages print the lists through
 * ListToString, which can bracket the differing range with markers.
 */
using System;
using System.Collections;
using System.Text;

using NUnit.Framework;

namespace SeldaDor.Utility {
	/// <summary>
	/// テストするためのユーティリティ
	/// </summary>
	public class TestUtility {
		/// <summary>
		/// Only static helpers are offered, so instances are not needed.
		/// </summary>
		private TestUtility() { }

		/// <summary>
		/// 同じ値の要素が同じ順番で列挙できることをテストする
		/// </summary>
		public static void AssertEqualArray(IList expected, IList actual) {
			AssertEqualArray("", expected, actual);
		}

		public static void AssertEqualArray(string message, IList expected, IList actual) {
			if (actual.Count != expected.Count) {
				Assert.Fail(message + ":要素数が異なっています。" + ":予想 "
						+ expected.Count + " ("
						+ ListToString(expected) + "）" + ":実際の値 " + actual.Count + " ("
						+ ListToString(actual) + "）");
				return;
			}

			for (int i = 0; i < expected.Count; i++) {
				if (!expected[i].Equals(actual[i])) {
					// 異なっている範囲を探す
					int end = expected.Count - 1;
					// Scanning back from the last index stops at the last differing element, or at
					// i. For expected 1,2,3,4 and actual 1,9,8,4, i is 1 and end is 2, giving
					// "1-2".
					for (; end != i;
						end--) {
						if (!expected[end].Equals(actual[end]))
							break;
					}
					string iString;
					if (end == i) {
						iString = i.ToString();
					} else {
						iString = i.ToString() + "-"
							+ (end).ToString();
					}
					Assert.Fail(message + " " + iString + "番目の要素が異なっています。"
							+ " \n予想： "
							+ ListToString(expected, i, end + 1)
							+ "\n現実： " + ListToString(actual, i, end + 1));
					return;
				}
			}
		}

		private static string ListToString(IEnumerable list) {
			return ListToString(list, -1, -1);
		}

		/// <summary>
		/// Markers go before index begin and after index end-1. Passing -1 for both prints no
		/// markers.
		/// </summary>
		private static string ListToString(IEnumerable list, int begin, int end) {
			IEnumerator e = list.GetEnumerator();

			if (!e.MoveNext())
				return "";

			StringBuilder buff = new StringBuilder();

			for (int i = 0; ; i++) {
				if (i == begin)
					buff.Append(" □> ");

				buff.Append("\"");
				buff.Append(e.Current.ToString());
				buff.Append("\"");
				
				if (i + 1 == end)
					buff.Append(" <□ ");

				// Commas go only between elements, so the last one gets none.
				if (!e.MoveNext())
					break;

				buff.Append(",");
			}
			return buff.ToString();
		}
	}
}
