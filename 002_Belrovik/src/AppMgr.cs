/*
 * Keeps one process as the receiver of command lines while the parameter folder exists. The first
 * process to take the named server mutex watches that folder. A later process writes its arguments
 * into a numbered .belrovik_param file there, and the receiver reads the file, deletes it and
 * hands its lines to MainEvent. A second named mutex guards those files so that writing and
 * reading never overlap. A mutex belongs to the thread that took it, so taking and releasing the
 * server mutex runs on one worker thread fed through InvokeMutexThreadWork; when Init makes this
 * process the receiver, the thread calling Init becomes that worker until Exit.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

using SeldaDor.Utility;

namespace Belrovik
{
    // ■■■■■■■■■■■■■■■■■■■■■■■■■■■■
    public class AppMgr
    {
        /// <summary>
        /// Receives an argument list; MainEvent subscribers get either this process's own arguments
        /// or those read back from a parameter file.
        /// </summary>
        public delegate void MainHandler(string[] args);

        // ■■■ フィールド

        private static AppMgr instance;
        private MainHandler mainHandler;

        /// <summary>
        /// <para>サーバと各クライアントを排他ブロックする目的で使う。</para>
        /// </summary>
        private Mutex mutex = null;
        /// <summary>
        /// パラメータファイルへアクセスの排他を行うオブジェクト。
        /// </summary>
        private Mutex fileLock = null;
        /// <summary>
        /// Non-null exactly while this process holds the server mutex, so other methods test it to
        /// know whether this process is the receiver.
        /// </summary>
        private FileSystemWatcher watcher = null;
        /// <summary>
        /// MutexThreadFuncの処理の完了を待つ際に利用する。
        /// </summary>
        private AutoResetEvent returnEvent = new AutoResetEvent(false);
        /// <summary>
        /// Created by MutexThreadFunc when the worker starts; null means no worker exists yet,
        /// which makes InvokeMutexThreadWork start one.
        /// </summary>
        private AutoResetEvent mutexTreadEvent = null;
        /// <summary>
        /// Single pending work slot; the worker runs it, clears it and then signals returnEvent.
        /// </summary>
        private NonParamMethod mutexThreadWork = null;
        /// <summary>
        /// スレッドの終了要求。
        /// </summary>
        private bool isExit = false;

        /// <summary>
        /// Named, so both mutexes are shared by every running process of the application rather
        /// than being private to one instance.
        /// </summary>
        private static readonly string serverMutexName = "Belrovik_Server";
        private static readonly string fileMutexName = "Belrovik_ParamFile";

        // ■■■ プロパティ
        static string paramFolder
        {
            // Parameter files live in a singleton subfolder of the user directory; whether this
            // folder exists is the on/off switch read by Init and IsExistParamFolder.
            get { return Path.Combine(AppUtility.GetUserDirPath(), "singleton"); }
        }

        // ■■■ 構築・消滅
        public AppMgr()
        {
            // Instance returns the most recently constructed manager. Both mutexes start unowned;
            // the server mutex is taken later by InitServer_Impl.
            instance = this;
            fileLock = new Mutex(false, fileMutexName);
            mutex = new Mutex(false, serverMutexName);
        }

        // ■■■ 主処理

        private void InitServer()
        {
            // Runs on the worker thread so that the same thread that takes the server mutex can
            // later release it in UnInitServer_Impl.
            InvokeMutexThreadWork(new NonParamMethod(InitServer_Impl));
        }

        private void InitServer_Impl()
        {
            //既に初期化済なら終了
            if(watcher != null)
            {
                return;
            }

            // Mutex(WaitOneに入った段階でサーバが決まる)
            if (mutex.WaitOne(0, true))
            {
                // サーバイニシャライズ
                watcher = new FileSystemWatcher(paramFolder);
                // Reached only when the zero timeout wait succeeded; if another process holds the
                // server mutex, watcher stays null and this process remains a client. Files
                // created from here on arrive through OnArgsFileCreated, and the scan below picks
                // up files written before the watcher existed.
                watcher.Created += new FileSystemEventHandler(OnArgsFileCreated);
                watcher.EnableRaisingEvents = true;

                // ファイルが残ってたら処理
                foreach (string f in Directory.GetFiles(paramFolder))
                {
                    ParseArgsFile(f);
                }
            }
        }

        private void UnInitServer()
        {
            // Also marshalled to the worker, because ReleaseMutex must run on the thread that owns
            // the mutex.
            InvokeMutexThreadWork(new NonParamMethod(UnInitServer_Impl));
        }

        private void UnInitServer_Impl()
        {
            //まだ初期化されていないなら終了
            if (watcher == null)
            {
                return;
            }

            // ミューテックス解放
            mutex.ReleaseMutex();
            // Releasing first lets another process become the receiver; a null watcher makes later
            // Open calls write parameter files again.
            watcher.Dispose();
            watcher = null;
        }

        /// <summary>
        /// Writes the arguments for the receiving process and returns true; it returns false when
        /// no free file name is found, and Open then handles the arguments locally.
        /// </summary>
        private bool MakeArgsFile(string[] args)
        {
            //注意：ロックを抜ける時にReleaseMutex()出来る様にfinally句で括る。
            try
            {
                fileLock.WaitOne();

                // CreateNew throws IOException when the name is taken, so the loop claims the
                // first free name from 1.belrovik_param to 16.belrovik_param; with all sixteen
                // present, strm stays null.
                int nMaxFile = 16;
                int i;
                FileStream strm = null;

                for (i = 1; i <= nMaxFile; ++i)
                {
                    try
                    {
                        strm = new FileStream(Path.Combine(paramFolder, i.ToString() + ".belrovik_param"),
                            FileMode.CreateNew, FileAccess.Write, FileShare.None);
                        break;
                    }
                    catch (IOException)
                    {
                    }
                }

                if (strm == null)
                {
                    return false;
                }

                using (StreamWriter sw = new StreamWriter(strm))
                {
                    // ファイルに書き込む
                    for (int n = 0; n < args.Length; ++n)
                    {
                        string arg = args[n];
                        // Arguments not starting with '-' are treated as paths and made absolute
                        // against this process's current directory, because the receiver would
                        // resolve them against its own; a path GetFullPath rejects is written
                        // unchanged.
                        if (!arg.StartsWith("-"))
                        {
                            try
                            {
                                arg = Path.GetFullPath(arg);
                            }
                            catch { ; }
                        }
                        sw.WriteLine(arg);
                    }
                }
                strm.Close();

                return true;
            }
            finally
            {
                fileLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// The watcher raises this for each new file in the parameter folder, on its own event
        /// thread rather than the UI thread.
        /// </summary>
        private void OnArgsFileCreated(object sender, FileSystemEventArgs e)
        {
            ParseArgsFile(e.FullPath);
        }

        private void ParseArgsFile(string path)
        {
            // Other files in the folder are ignored and left in place.
            if (path.EndsWith(".belrovik_param") == false)
            {
                return;
            }

            //注意：メッセージ送信完了後にReleaseMutex()出来る様にfinally句で括る。
            try
            {
                // Waiting on the file mutex means that a file still being written by MakeArgsFile
                // in another process is read only after the writer has closed it and released the
                // lock.
                fileLock.WaitOne();

                ArrayList args = new ArrayList();
                using (StreamReader reader = new StreamReader(path))
                {
                    for (; ; )
                    {
                        string s = reader.ReadLine();
                        if (s == null)
                        {
                            break;
                        }

                        args.Add(s);
                    }
                }

                // Deleted before dispatch so that the start-up scan in InitServer_Impl does not
                // hand the same file out again.
                File.Delete(path);

                // Each line of the file becomes one argument, in order.
                SendMainEvent((string[])args.ToArray(typeof(string)));
            }
            finally
            {
                fileLock.ReleaseMutex();
            }
        }

        private void SendMainEvent(string[] args)
        {
            // With no subscriber, the arguments are dropped.
            if(mainHandler != null)
            {
                mainHandler(args);
            }
        }

        /// <summary>
        /// Runs work on the worker thread and blocks until it finishes. lock(this) lets only one
        /// caller use the single work slot at a time. The first call starts the worker and waits
        /// for its start signal so that mutexTreadEvent exists before it is set.
        /// </summary>
        private void InvokeMutexThreadWork(NonParamMethod work)
        {
            lock (this)
            {
                if (mutexTreadEvent == null)
                {
                    Thread thread = new Thread(MutexThreadFunc);
                    thread.Start();
                    returnEvent.WaitOne();
                }

                mutexThreadWork = work;
                // Init runs MutexThreadFunc on its own thread, whose start signal no caller took.
                returnEvent.Reset();
                mutexTreadEvent.Set();
                returnEvent.WaitOne();
            }
        }

        /// <summary>
        /// Worker loop: it runs the queued item, clears the slot and signals returnEvent, or
        /// otherwise sleeps on mutexTreadEvent. It leaves only when isExit is set and no work is
        /// pending, so an item queued just before Exit still runs.
        /// </summary>
        private void MutexThreadFunc()
        {
            mutexTreadEvent = new AutoResetEvent(false);
            returnEvent.Set();

            while (!isExit || mutexThreadWork != null)
            {
                if (mutexThreadWork == null)
                {
                    mutexTreadEvent.WaitOne();
                }
                else
                {
                    mutexThreadWork();
                    mutexThreadWork = null;
                    returnEvent.Set();
                }
            }

            // 待機中の呼び出し元を解放する。
            returnEvent.Set();
        }

        public event MainHandler MainEvent
        {
            // Synchronized on an instance accessor locks this object, the same monitor used by the
            // lock(this) blocks.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                mainHandler += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                mainHandler -= value;
            }
        }

        private delegate void NonParamMethod();

        // ■■■ 外部フィールド

        public bool IsExistParamFolder
        {
            get
            {
                return Directory.Exists(paramFolder);
            }
            // Turning the switch on creates the folder and tries to become the receiver; turning
            // it off deletes the folder with any pending parameter files and then gives up the
            // receiver role. Failures come out as exceptions with a user-facing message, and
            // setting an unchanged value does nothing.
            set
            {
                lock (this)
                {
                    if (IsExistParamFolder == value)
                    {
                        return;
                    }
                    else if (value == true)
                    {
                        Directory.CreateDirectory(paramFolder);

                        if (IsExistParamFolder == false)
                        {
                            throw new Exception("「二重起動の高速化」を有効にできませんでした。");
                        }

                        InitServer();
                    }
                    else
                    {
                        try
                        {
                            Directory.Delete(paramFolder, true);
                            UnInitServer();
                        }
                        catch (Exception e)
                        {
                            throw new Exception("「二重起動の高速化」を無効にできませんでした。", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// インスタンスを返します。
        /// </summary>
        public static AppMgr Instance
        {
            get
            {
                return instance;
            }
        }

        // ■■■ 外部メソッド

        // 初期化の開始と終了。
        public void Init(string[] args)
        {
            // With the switch off, every process handles its own arguments. With it on, the first
            // process takes the receiver role here, dispatches its own arguments directly, then
            // turns this thread into the worker loop, so Init does not return until Exit. A
            // process that fails to become the receiver writes a parameter file instead and
            // returns.
            if (IsExistParamFolder == true)
            {
                // Called directly, not through InvokeMutexThreadWork, because this thread becomes
                // the worker below and so owns the server mutex it takes here.
                InitServer_Impl();
                Open(args);
                if (watcher != null)
                {
                    MutexThreadFunc();
                }
            }
            else
            {
                SendMainEvent(args);
            }
        }

        // 終了処理。
        public void Exit()
        {
            // Set before signalling so that the woken worker leaves its loop once no work is
            // pending.
            isExit = true;
            lock (this)
            {
                if (mutexTreadEvent != null)
                {
                    mutexTreadEvent.Set();
                }
            }
        }

        private void Open(string[] args)
        {
            lock (this)
            {
                // The receiver handles its own arguments directly; a client handles them itself
                // only when MakeArgsFile finds no free file.
                if (watcher != null || MakeArgsFile(args) == false)
                {
                    SendMainEvent(args);
                }
            }
        }
    }
}
