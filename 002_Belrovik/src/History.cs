/*
 * Keeps the recently used file list in history.xml under the user directory, shared among
 * processes through a named mutex. Every operation runs inside a SaveLock or LoadSaveLock. The
 * outermost lock takes the mutex and, for LoadSaveLock, reloads the file; releasing the outermost
 * lock writes the list back if it changed, then frees the mutex. Each change is thus applied to
 * the latest file contents and saved before another process can read them. Nested locks only count
 * depth, and NotifyUpdate is raised after the lock is gone.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

using SeldaDor.Utility;
using SeldaDor;

namespace Belrovik
{
    public class History
    {
        public event EventHandler NotifyUpdate;

        string historyFilePath;
        Mutex historyFileLock;

        /// <summary>
        /// Nesting depth of SaveLock objects; while it is above zero, the mutex is held.
        /// </summary>
        int lockCount;
        int maxHistoryCount;
        /// <summary>
        /// Null until the first load; holds OpenInfo entries, newest first.
        /// </summary>
        ArrayList items;
        /// <summary>
        /// Set when items differs from the file, and cleared by Load and Save.
        /// </summary>
        bool update;

        public History()
        {
            historyFilePath = Path.Combine(AppUtility.GetUserDirPath(), "history.xml");
            historyFileLock = new Mutex(false, "BelrovikHistory");

            maxHistoryCount = 10;
            items = null;
            lockCount = 0;
            update = false;
        }

        /// <summary>
        /// Reads the in-memory list without locking, so a lock or SetMenu must have loaded it
        /// first.
        /// </summary>
        public OpenInfo this[int index]
        {
            get
            {
                return (OpenInfo)items[index];
            }
        }

        public int MaxHistoryCount
        {
            // Trims the in-memory list, keeping the newest entries. update is not set, so the
            // shortened list reaches the file only with the next change.
            set
            {
                maxHistoryCount = value;
                if (items != null
                    && items.Count > maxHistoryCount)
                {
                    items.RemoveRange(maxHistoryCount, items.Count - maxHistoryCount);
                }
            }
        }

        /// <summary>
        /// Moves item to the front. Any entry with the same text is removed first, so the list
        /// holds no duplicates, and then entries past the limit are dropped. With a limit of 10 and
        /// 10 entries, a new item makes 11, and RemoveRange(10, 1) drops the oldest.
        /// </summary>
        public void AddHistory(OpenInfo item)
        {
            using (new LoadSaveLock(this))
            {
                RemoveHistory_Impl(item);

                items.Insert(0, item);
                if (items.Count > maxHistoryCount)
                {
                    items.RemoveRange(maxHistoryCount, items.Count - maxHistoryCount);
                }
                update = true;
            }

            // Raised after the lock has saved and released, so listeners that lock again read the
            // new state.
            if (NotifyUpdate != null)
            {
                NotifyUpdate(this, EventArgs.Empty);
            }
        }

        public void RemoveHistory(OpenInfo info)
        {
            using (new LoadSaveLock(this))
            {
                RemoveHistory_Impl(info);
            }

            if (NotifyUpdate != null)
            {
                NotifyUpdate(this, EventArgs.Empty);
            }
        }

        public void Clear()
        {
            // Uses SaveLock rather than LoadSaveLock because the contents are discarded anyway. A
            // change is marked only when there was something to clear or no list yet; either way
            // an empty file is written.
            using (new SaveLock(this))
            {
                if (items == null)
                {
                    items = new ArrayList();
                    update = true;
                }
                else if (items.Count != 0)
                {
                    items.Clear();
                    update = true;
                }
            }
        }

        public void SetMenu(Menu.MenuItemCollection menus, EventHandler onClick)
        {
            // Takes and drops the lock at once just to reload the list from the file, unless
            // already inside a lock. The menu is then built from that copy outside the lock.
            new LoadSaveLock(this).Dispose();

            menus.Clear();
            if (items.Count == 0)
            {
                MenuItem item = new MenuItem("最近使用したファイルはありません。");
                item.Enabled = false;
                menus.Add(item);
            }
            else
            {
                for (int i = 0; i < items.Count; ++i)
                {
                    // Each label starts with an accelerator from Int_to_ShortcutString.
                    MenuItem item = new MenuItem(Int_to_ShortcutString(i) + this[i].Title, onClick);
                    menus.Add(item);
                }
            }
        }

        #region あと始末をストレスレスにするクラス、 LoadSaveLock, SaveLock
        /// <summary>ロック・ファイルアクセス中は例外安全で処理する為のクラス。</summary>
        class SaveLock : IDisposable
        {
            protected History history;

            public SaveLock(History history)
            {
                this.history = history;

                //ネストしたロックの場合は一番深い所で排他します。
                if (history.lockCount == 0)
                {
                    history.historyFileLock.WaitOne();
                }

                ++history.lockCount;
            }

            public void Dispose()
            {
                --history.lockCount;

                if (history.lockCount == 0)
                {
                    //Releaseの前に保存しないとスレッド毎にファイルへアクセスしてしまい大変な事になる。
                    // The lock is released even when saving throws.
                    try
                    {
                        if (history.update)
                        {
                            history.Save();
                        }
                    }
                    finally
                    {
                        history.historyFileLock.ReleaseMutex();
                    }
                }
            }
        }

        class LoadSaveLock : SaveLock
        {
            public LoadSaveLock(History history)
                : base(history)
            {
                // A count of one means this is the outermost lock, so the file is read only then;
                // nested locks keep any unsaved in-memory changes.
                if (history.lockCount == 1)
                {
                    history.Load();
                }
            }
        }
        #endregion

        /// <summary>
        /// Lets a caller hold the mutex across several calls; inner calls then neither reload nor
        /// save until the returned object is disposed.
        /// </summary>
        public IDisposable GetLock()
        {
            return new LoadSaveLock(this);
        }

        //ファイルアクセス中は lockCount > 0
        void Load()
        {
            if (File.Exists(historyFilePath))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(historyFilePath, Encoding.UTF8))
                    {
                        XmlTextReader strm = new XmlTextReader(reader);
                        // With no resolver, the reader does not fetch external resources
                        // referenced by the document.
                        strm.XmlResolver = null;
                        Type[] types = new Type[]
                        {
                            typeof(OpenInfo)
                        };

                        // OpenInfo is listed as an extra type so that the ArrayList elements can
                        // be written and read back.
                        XmlSerializer sereal = new XmlSerializer(typeof(ArrayList), types);
                        items = sereal.Deserialize(strm) as ArrayList;
                        strm.Close();
                    }
                }
                catch
                {
                    // An unreadable or malformed file gives an empty list instead of an error.
                    items = new ArrayList();
                }
            }
            else
            {
                items = new ArrayList();
            }

            update = false;
        }

        //ファイルアクセス中は lockCount > 0
        void Save()
        {
            string dirPath = AppUtility.GetUserDirPath();
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            // Overwrites the whole file; if Serialize throws, the writer is still closed and
            // update stays true.
            XmlTextWriter strm = new XmlTextWriter(historyFilePath, Encoding.UTF8);
            Type[] types = new Type[]
            {
                typeof(OpenInfo)
            };

            XmlSerializer sereal = new XmlSerializer(typeof(ArrayList), types);
            try
            {
                sereal.Serialize(strm, items);
            }
            finally
            {
                strm.Close();
            }
            update = false;
        }

        private void RemoveHistory_Impl(OpenInfo info)
        {
            // Removes only the first matching entry, compared by Text_EqualTo; AddHistory keeps at
            // most one entry per text.
            for (int i = 0; i < items.Count; ++i)
            {
                if (this[i].Text_EqualTo(info))
                {
                    items.RemoveAt(i);
                    update = true;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds the menu accelerator prefix from a zero-based index: 0 to 8 give &amp;1 to
        /// &amp;9, 9 gives &amp;0, and 10 to 35 give &amp;A to &amp;Z (n = 12 gives 'A' + 2, so
        /// &amp;C). Later items get no prefix.
        /// </summary>
        string Int_to_ShortcutString(int n)
        {
            if (n < 9)
            {
                return "&" + (n + 1).ToString() + " ";
            }
            else if (n == 9)
            {
                return "&0 ";
            }
            else if (10 <= n && n < 36)
            {
                return @"&" + (char)('A' + (n - 10)) + " ";
            }
            else
            {
                return "";
            }
        }

    }

}
