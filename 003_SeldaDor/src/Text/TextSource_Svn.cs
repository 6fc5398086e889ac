/*
 * Supplies one revision of a file held in Subversion, described by an SvnWrapper.SvnItem. Text
 * creates a new SvnWrapper and fetches the content on every access, with no caching. Title,
 * ShortTitle and Id are built from the item's Uri and Revision. For a fixed revision, IsObsolete
 * is false. Every encoding member returns null.
 */
using System;
using System.Text;
using System.IO;
using SeldaDor.Utility;
using System.Windows.Forms;
using SeldaDor.Svn;

namespace SeldaDor.Text {
	/// <summary>
	/// ひとまずのテスト用。編集系もなし。
	/// </summary>
	public class TextSource_Svn : TextSource {
		private SvnWrapper.SvnItem info;

		public TextSource_Svn(SvnWrapper.SvnItem info) {
			this.info = info;
		}

		public string Text {
			get {
				SvnWrapper svn = new SvnWrapper();
				return svn.GetFile(info);
			}
		}

		public string Title {
			get {
				return this.info.Uri.ToString() + " [" + this.info.Revision + "]";
			}
		}

		public string ShortTitle {
			get {
				// For a Uri ending in "/trunk/a.txt" at revision 12, this gives "r12 a.txt".
				return "r" + this.info.Revision.ToString() + " " + Path.GetFileName(this.info.Uri.ToString());
			}
		}

		public string FileTitle {
			get {
				return this.ShortTitle;
			}
		}

		public string Id {
			get {
				return "Subversion:" + this.info.Uri.ToString() + "[" + this.info.Revision.ToString() + "]";
			}
		}

		public string LocalFilePath {
			get {
				return null;
			}
		}

		public DateTime ModifyTime {
			get {
				return this.info.CommitTime;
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
		/// Returns null because this source holds no encoding list to choose from again.
		/// </summary>
		public TextSource GetAnotherEncodingSource(Encoding[] encodingList) {
			return null;
		}
	}
}
