/*
 * Reads a text source from a file on disk and caches what it decoded. The encoding is either fixed
 * or chosen from a list of candidates. Text takes the object lock. It first tries the cache, then
 * opens the file, records the read and write times, and decodes. With several candidate encodings,
 * AutoTextDecoder produces ranked candidates, and each candidate's text is held weakly in lists
 * that share one index. GetAnotherEncodingSource hands a new instance the cache, so choosing one
 * encoding later can reuse a decode that already happened. IsObsolete compares the file's last
 * write time with readTime to tell whether the cache is stale.
 */
using System;
using System.Text;
using System.IO;
using SeldaDor.Utility;
using System.Windows.Forms;

namespace SeldaDor.Text {
	public class TextSource_File : TextSource {
		private string filePath;
		private Encoding encoding;
		private Encoding[] tryEncodingList;
		/// <summary>
		/// Stays null until a multi-encoding read runs; the Text cache lookup needs it to be
		/// non-null.
		/// </summary>
		private Encoding[] firstEncodingList = null;
		/// <summary>
		/// Shares its index with firstEncodingList; the texts may be collected, which forces a
		/// fresh read.
		/// </summary>
		private WeakReference[] firstTextList;
		private Encoding[] nextEncodingList = null;
		/// <summary>
		/// DateTime.MaxValue marks the write time as not yet known, so ModifyTime fetches it
		/// lazily.
		/// </summary>
		private DateTime modifyTime;
		/// <summary>
		/// DateTime.MinValue means nothing has been read yet, so IsObsolete reports true as soon as
		/// the file has any write time.
		/// </summary>
		private DateTime readTime;

		/// <summary>
		/// Used only by GetAnotherEncodingSource, which fills in the fields itself; encoding stays
		/// null here.
		/// </summary>
		private TextSource_File() {
			readTime = DateTime.MinValue;
		}

		public TextSource_File(string filePath)
		 : this(filePath, AppUtility.JapaneseEncodingList) {
		}

		public TextSource_File(string filePath, Encoding[] encodingList)
		 : this(filePath, encodingList, DateTime.MaxValue) {
		}

		public TextSource_File(string filePath, Encoding[] encodingList,
		 DateTime modifyTime) {
			this.tryEncodingList = encodingList;
			this.filePath = filePath;
			this.modifyTime = modifyTime;
			this.readTime = DateTime.MinValue;
		}

		public string Text {
			get {
				lock (this) {
					// Only hits after a multi-encoding read filled the candidate lists, and while
					// the file is not newer than that read. A collected or unknown entry falls
					// through to a fresh read.
					if ((this.encoding != null) && (firstEncodingList != null) && !this.IsObsolete) {
						int i = Array.IndexOf<Encoding>(this.firstEncodingList, encoding);
						if (i != -1) {
							WeakReference r = firstTextList[i];
							string w = (string)r.Target;
							if (w != null)
								return w;
						}
					}

					// The time is taken before the file opens, so a write made during the read
					// counts as newer and makes IsObsolete true.
					this.readTime = DateTime.UtcNow;

					using (FileStream stream = new FileStream(this.filePath, FileMode.Open, FileAccess.Read,
					 FileShare.ReadWrite)) {
						// If the write time cannot be fetched, ReadyModityTime swallows the error
						// and the previous modifyTime stays.
						this.ReadyModityTime();
						return this.Read(stream);
					}
				}
			}
		}

		public string Title {
			get {
				return this.filePath;
			}
		}

		public string ShortTitle {
			get {
				return this.FileTitle;
			}
		}

		public string FileTitle {
			get {
				try {
					return System.IO.Path.GetFileName(this.filePath);
				} catch {
					return String.Empty;
				}
			}
		}

		public string Id {
			get {
				return this.filePath;
			}
		}

		public string LocalFilePath {
			get {
				return this.filePath;
			}
		}

		public DateTime ModifyTime {
			get {
				// While the file's time cannot be read, the value stays MaxValue and every call
				// tries again.
				if (this.modifyTime == DateTime.MaxValue) {
					this.ReadyModityTime();
				}
				return this.modifyTime;
			}
		}

		public bool IsObsolete {
			get {
				try {
					DateTime fileTime = File.GetLastWriteTimeUtc(this.filePath);
					return (fileTime > readTime);
				} catch {
					// A missing or unreadable file is treated as stale, so Text goes on to a fresh
					// open.
					return true;
				}
			}
		}

		public Encoding[] TryEncodingList {
			get {
				return this.tryEncodingList;
			}
		}

		public Encoding Encoding {
			get {
				return this.encoding;
			}
		}

		public System.Text.Encoding[] FirstEncodingList {
			get {
				return this.firstEncodingList;
			}
		}

		public System.Text.Encoding[] NextEncodingList {
			get {
				return this.nextEncodingList;
			}
		}

		public TextSource GetAnotherEncodingSource(Encoding[] encodingList) {
			lock (this) {
				// cloneにするとコンフリクトするので、deep copy
				TextSource_File t = new TextSource_File();
				t.filePath = this.filePath;
				// With one encoding, the copy is fixed to it and shares the candidate arrays by
				// reference, along with readTime. If that encoding is, say, firstEncodingList[2],
				// the copy's Text returns the cached text at index 2 while it is alive and the
				// file is unchanged. With several encodings, the copy starts with no cache and
				// detects again among them.
				if (encodingList.Length == 1) {
					t.encoding = encodingList[0];
					t.tryEncodingList = this.tryEncodingList;
					t.firstEncodingList = this.firstEncodingList;
					t.firstTextList = this.firstTextList;
					t.nextEncodingList = this.nextEncodingList;
					t.readTime = this.readTime;
				} else {
					t.tryEncodingList = encodingList;
				}
				t.modifyTime = this.modifyTime;
				return t;
			}
		}

		private string Read(Stream stream) {
			// A one-entry candidate list needs no detection. Once encoding is set, every later
			// fresh read also takes the single-encoding path.
			if ((this.encoding == null) && (this.tryEncodingList.Length == 1)) {
				this.encoding = this.tryEncodingList[0];
			}
			if (this.encoding != null) {
				return this.Read_OneEncoding(stream);
			} else {
				return this.Read_MultiEncoding(stream);
			}
		}

		private string Read_OneEncoding(Stream stream) {
			// With false, a byte order mark cannot override the chosen encoding.
			StreamReader reader = new StreamReader(stream, this.encoding, false);
			return reader.ReadToEnd();
		}

		private string Read_MultiEncoding(Stream stream) {
			AutoTextDecoder.ResultType r = AutoTextDecoder.Decode(stream,
			 this.tryEncodingList);

			this.firstEncodingList = new Encoding[r.FirstDecoderList.Length];
			this.firstTextList = new WeakReference[r.FirstDecoderList.Length];
			string result = r.FirstDecoder.Text;
			for (int i = 0; i < this.firstEncodingList.Length; i++) {
				this.firstEncodingList[i] = r.FirstDecoderList[i].Encoding;
				// Index 0 holds the returned string, which stays strongly referenced by the
				// caller. Setting encoding to this candidate lets the next Text call find it at
				// index 0.
				if (i == 0){
					this.firstTextList[i] = new WeakReference(result);
				} else {
					this.firstTextList[i] = new WeakReference(r.FirstDecoderList[i].Text);
				}
			}
			this.encoding = this.firstEncodingList[0];
			this.nextEncodingList = r.NextEncodingList;

			return result;
		}

		private void ReadyModityTime() {
			try {
				this.modifyTime = File.GetLastWriteTimeUtc(this.filePath);
			} catch {
			}
		}
	}
}
