/*
 * Wraps a fixed title and text held in memory, with no encoding details. It never becomes obsolete
 * and has no local file. Its Id comes from a Guid made for each instance, so two instances with
 * equal text still have different Ids. ModifyTime is the local time when the instance was built.
 */
using System;
using System.Text;
using SeldaDor.Utility;
using System.Windows.Forms;

namespace SeldaDor.Text {
	/// <summary>
	/// ひとまずのテスト用。編集系もなし。
	/// </summary>
	public class TextSource_String : TextSource {
		private string title;
		private string text;
		private DateTime time = DateTime.Now;
		private Guid id = Guid.NewGuid();

		/// <summary>
		/// Both arguments are rejected when null, so Text and Title never return null.
		/// </summary>
		public TextSource_String(string title, string text) {
			if (title == null) {
				throw new ArgumentNullException("title");
			}
			if (text == null) {
				throw new ArgumentNullException("text");
			}
			this.title = title;
			this.text = text;
		}

		public string Text {
			get {
				return this.text;
			}
		}

		public string Title {
			get {
				return this.title;
			}
		}

		public string ShortTitle {
			get {
				return this.title;
			}
		}


		public string Id {
			get {
				return "guid:" + this.id.ToString();
			}
		}

		public string LocalFilePath {
			get {
				return null;
			}
		}

		public string FileTitle {
			get {
				return this.title;
			}
		}

		public DateTime ModifyTime {
			get {
				return this.time;
			}
		}

		public bool IsObsolete {
			get {
				return false;
			}
		}

		public Encoding[] TryEncodingList {
			get {
				return null;
			}
		}

		public Encoding Encoding {
			get {
				return null;
			}
		}

		public System.Text.Encoding[] FirstEncodingList {
			get {
				return null;
			}
		}

		public System.Text.Encoding[] NextEncodingList {
			get {
				return null;
			}
		}

		/// <summary>
		/// There is no byte source to decode again, so no other encoding is offered.
		/// </summary>
		public TextSource GetAnotherEncodingSource(Encoding[] encodingList) {
			return null;
		}
	}
}
