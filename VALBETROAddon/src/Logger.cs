/*
 * Writes leveled, timestamped log lines through the shared System.Diagnostics.Trace listeners into
 * size-limited, rotating text files under the user profile. Initialize must store a non-empty
 * extension ID before GetLogger builds the single shared instance, and until then GetLogger
 * returns null. The constructor reads the level, size limit and file count from the current user's
 * registry, then GetLogFileFullName picks one file among the numbered Addon_{ID}_NN.txt names.
 * Each Write filters by level and rotates when the current file reaches the size limit. It opens a
 * TextWriterTraceListener only when Trace.Listeners is empty, and rotation clears those listeners
 * so the next write reopens on the new file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace VALBETRO.Addon
{
    /// <summary>
    /// 日志记录(简化版)
    /// 使用方法：
    /// 1. 在应用程序初始化时调用 Logger.Initialize(string extID) 方法来初始化Logger
    /// 2. 通过Logger.GetLogger().XXX 方法来写日志
    /// </summary>
    public class Logger
    {
        #region ■ member var

        /// <summary>扩展ID </summary>
        private static string mExtID = string.Empty;

        /// <summary>最大跟踪级别</summary>
        private TraceLevel mMaxLevel = TraceLevel.Error;

        /// <summary>日志文件大小上限(byte)</summary>
        private long mFileSize = 1048576;

        /// <summary>日志文件个数上限</summary>
        private int mFileCount = 2;

        /// <summary>当前文件计数</summary>
        private int mCurrentFile = 1;

        /// <summary>日志文件全名</summary>
        private string mLogFileFullName = string.Empty;

        #endregion

        #region ■ constructor
        /// =================================================
        /// <summary   title="CTOR">constructor</summary>
        private Logger()
        {
            // Registry values must be read first, because file selection uses mFileCount for the
            // name padding and mFileSize for the fullness test.
            GetLogParams();
            GetLogFileFullName(); //获取日志文件名
        }

        /// =================================================
        /// <summary   title="DTOR">destructor</summary>
        ~Logger()
        {
            try
            {
                // Listeners[0] throws when the collection is empty, and the empty catch absorbs
                // that along with any other failure here.
                TextWriterTraceListener twListener = Trace.Listeners[0] as TextWriterTraceListener;
                if (twListener != null)
                {
                    twListener.Flush();
                    twListener.Close();
                }

                // Clears every listener in the process-wide Trace collection, not only the one
                // this class created.
                Trace.Listeners.Clear();
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region ■ member function
        /// <summary title="Initialize">初始化</summary>
        /// <param name="strExtID">Addonの拡張ID</param>
        public static void Initialize(string strExtID)
        {
            // Only stores the ID; GetLogger builds the instance on its next call, and
            // GetLogFileFullName reads the ID each time it picks a file.
            mExtID = strExtID;
        }

        /// =================================================
        /// <summary title="GetLogger">获取日志实例</summary>
        /// <returns>日志实例</returns>
        static Logger m_Instance = null;
        public static Logger GetLogger()
        {
            // With no ID set this returns null, so calling Logger.GetLogger().Info(...) before
            // Initialize throws a NullReferenceException at the caller.
            if (null == m_Instance && !string.IsNullOrEmpty(mExtID))
            {
                m_Instance = new Logger();
            }
            return m_Instance;
        }

        /// =================================================
        /// <summary title="Error">错误日志输出</summary>
        /// <param name="message">日志消息内容</param>
        /// <param name="args">可选参数</param>
        public void Error(string message, params object[] args)
        {
            // The message is a composite format string: args fill {0}, {1} and so on, and literal
            // braces must be doubled or string.Format throws before Write runs.
            Write(string.Format(message, args), TraceLevel.Error);
        }

        /// =================================================
        /// <summary title="Info">信息日志输出</summary>
        /// <param name="message">日志消息内容</param>
        /// <param name="args">可选参数</param>
        public void Info(string message, params object[] args)
        {
            Write(string.Format(message, args), TraceLevel.Info);
        }

        /// =================================================
        /// <summary title="Warning">警告日志输出</summary>
        /// <param name="message">日志消息内容</param>
        /// <param name="args">可选参数</param>
        public void Warning(string message, params object[] args)
        {
            Write(string.Format(message, args), TraceLevel.Warning);
        }

        /// =================================================
        /// <summary title="Debug">跟踪调试日志输出</summary>
        /// <param name="message">日志消息内容</param>
        /// <param name="args">可选参数</param>
        public void Debug(string message, params object[] args)
        {
            // Debug maps to TraceLevel.Verbose, so it is written only when the registry
            // LoggingLevel is 4, 5 or 6.
            Write(string.Format(message, args), TraceLevel.Verbose);
        }

        /// =================================================
        /// <summary title="Write">输出日志</summary>
        /// <param name="message">日志消息</param>
        /// <param name="level">日志级别</param>
        public void Write(string message, TraceLevel level)
        {
            //大于日志级别跳过
            if (level > mMaxLevel)
            {
                // TraceLevel orders Error=1, Warning=2, Info=3, Verbose=4, so with the default
                // Error maximum, Info, Warning and Debug calls stop here.
                return;
            }

            //尚未设置
            if (string.IsNullOrEmpty(mLogFileFullName))
            {
                //无法创建输出日志文件
                return;
            }

            // Any failure while checking, choosing or opening the file drops this message
            // silently.
            try
            {
                //检查是否超过文件大小限制
                bool isOverSize = IsOverSizeLimit();
                if (isOverSize)
                {
                    // Rotation picks another file and clears Trace.Listeners, which makes the
                    // Count check below open a new writer.
                    GetLogFileFullName();
                }

                if (0 >= Trace.Listeners.Count)
                {
                    //创建日志输出实例
                    TextWriterTraceListener textListener = new TextWriterTraceListener(new StreamWriter(mLogFileFullName, !isOverSize));
                    // append is !isOverSize: after rotation the chosen file is opened for
                    // overwrite, so a full file being reused is truncated; otherwise lines are
                    // appended.
                    Trace.Listeners.Add(textListener);
                    // AutoFlush pushes each line out at once, so IsOverSizeLimit sees the current
                    // length on the next write.
                    Trace.AutoFlush = true;
                }
            }
            catch (System.Exception)
            {
                return;
            }

            try
            {
                DateTime dtNow = DateTime.Now;
                string[] strTitles = new string[] {
					dtNow.ToShortDateString(),
					" ",
					string.Format("{0:D2}:{1:D2}:{2:D2}.{3:D3}", dtNow.Hour, dtNow.Minute, dtNow.Second, dtNow.Millisecond),
					"\t",
					string.Format("{0:-7}", level.ToString()),
					"\t"};
                // The category is written first, followed by a colon and space and then the
                // message; the time fields are zero-padded, so 9:05:03 and 7 ms appear as
                // 09:05:03.007.
                Trace.WriteLine(message, string.Concat(strTitles));
            }
            catch (System.Exception)
            {
            }
        }
        #endregion

        #region ■ private member function

        /// =================================================
        /// <summary title="GetLogParams">获取日志控制参数</summary>
        private void GetLogParams()
        {
            try
            {
                // If the key is missing, rKey is null and the first GetValue throws; the outer
                // catch then keeps all defaults: Error level, 1048576 bytes and 2 files.
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\\\SAP\\\\SAP Manage\\\\SAP Business One\\\\AddOn");

                //获取日志等级
                object objValue = rKey.GetValue("LoggingLevel");
                if (null != objValue)
                {
                    // Values 1 to 3 map to Error, Warning and Info, values 4 to 6 all map to
                    // Verbose, and any other text falls back to Error; a missing value keeps the
                    // current level.
                    switch (objValue.ToString())
                    {
                        case "1":
                            mMaxLevel = TraceLevel.Error;
                            break;
                        case "2":
                            mMaxLevel = TraceLevel.Warning;
                            break;
                        case "3":
                            mMaxLevel = TraceLevel.Info;
                            break;
                        case "4":
                        case "5":
                        case "6":
                            mMaxLevel = TraceLevel.Verbose;
                            break;
                        default:
                            mMaxLevel = TraceLevel.Error;
                            break;
                    }
                }
                //获得文件大小设置
                try
                {
                    // The unboxing cast succeeds only for a DWORD value; a missing or differently
                    // typed value throws and the default stays.
                    mFileSize = (int)rKey.GetValue("LogFileSize");
                }
                catch { }
                //获得日志文件个数设置
                try
                {
                    mFileCount = (int)rKey.GetValue("LogFileCount");
                }
                catch { }
            }
            catch (System.Exception)
            {
            }
        }

        /// =================================================
        /// <summary title="GetLogFileFullName">获取日志文件名</summary>
        private void GetLogFileFullName()
        {
            // Without an ID the name is left unchanged; an empty name makes Write return without
            // logging.
            if (string.IsNullOrEmpty(mExtID))
            {
                //获得日志文件名失败
                return;
            }

            //获取用户所在路径
            mLogFileFullName = Environment.GetEnvironmentVariable("userprofile");
            // mLogFileFullName is overwritten just above, so an unset userprofile leaves it empty
            // and disables logging.
            if (string.IsNullOrEmpty(mLogFileFullName))
            {
                //获得日志文件名失败
                return;
            }

            //storePath最终结果如：C:\Documents and Settings\Administrator\Local Settings\Application Data\SAP\SAP Business One\Log\Addon
            mLogFileFullName += @"\Local Settings\Application Data\SAP\SAP Business One\Log\Addon\";
            if (!Directory.Exists(mLogFileFullName))
            {
                try
                {
                    Directory.CreateDirectory(mLogFileFullName);
                }
                catch (System.Exception)
                {
                    return;
                }
            }

            // Walks indices 1 to mFileCount in a ring until it finds a usable file: a missing one,
            // one under the size limit, the only file when mFileCount is 1, or a full file that is
            // no newer than its full predecessor.
            for (int index = 1; ; )
            {
                // On the first pass the name ends with a separator, so DirectoryName is the log
                // folder itself; on later passes it is the previous candidate's folder.
                FileInfo dataFileInfo = new FileInfo(mLogFileFullName);
                // Index width is ceil(log10(mFileCount)+1): with 2 files it is ceil(1.30)=2,
                // giving Addon_{ID}_01.txt and _02.txt; with 10 files it is also 2; with 1 file it
                // is 1.
                mLogFileFullName = dataFileInfo.DirectoryName + "\\" + "Addon" + "_" + mExtID + "_" + index.ToString().PadLeft((int)(Math.Ceiling(Math.Log10(mFileCount) + 1)), '0') + ".txt";

                if (!File.Exists(mLogFileFullName))
                {
                    try
                    {
                        //创建空文件
                        FileStream stream = File.Create(mLogFileFullName);
                        // Creating the empty file means the chosen name exists before Write
                        // measures its length.
                        stream.Close();
                    }
                    catch (System.Exception)
                    {
                        return;
                    }

                    mCurrentFile = index;
                    break;
                }

                //检查文件大小是否超过限制
                if (!IsOverSizeLimit())
                {
                    mCurrentFile = index;
                    break;
                }

                // Predecessor in the ring: with mFileCount 3, index 1 gives 0%3=0, which becomes
                // 3, and index 2 gives 1.
                int previousDataFileIndex = (index - 1) % mFileCount;
                previousDataFileIndex = previousDataFileIndex > 0 ? previousDataFileIndex : mFileCount;

                //如果文件计数只有一个文件，那么直接就使用这个文件，不需要其它操作
                if (previousDataFileIndex == index)
                {
                    // With one file, index 1 is its own predecessor, so the full file is reused
                    // and Write reopens it without append.
                    mCurrentFile = index;
                    break;
                }

                dataFileInfo = new FileInfo(mLogFileFullName);
                FileInfo previousDataFileInfo = new FileInfo(dataFileInfo.DirectoryName + "\\" + "Addon" + "_" + mExtID + "_" + previousDataFileIndex.ToString().PadLeft((int)(Math.Ceiling(Math.Log10(mFileCount) + 1)), '0') + ".txt");

                if (previousDataFileInfo != null && previousDataFileInfo.Exists && previousDataFileInfo.Length >= mFileSize)
                {
                    // A current file no newer than its full predecessor was filled earlier, so it
                    // is the one to overwrite. Because the indices form a ring, when every file
                    // exists and is full, at least one is no newer than its predecessor, and the
                    // loop ends.
                    if (dataFileInfo.LastWriteTime.CompareTo(previousDataFileInfo.LastWriteTime) <= 0)
                    {
                        // 前一个文件已超过大小限制，且当前文件的最后修改时间不晚于前一个文件
                        mCurrentFile = index;
                        break;
                    }
                }

                //超过个数上限时循环回到开头的索引
                if (++index > mFileCount)
                {
                    // Wraps past the end: with mFileCount 2, index 3 becomes 1.
                    index = index % mFileCount;
                }
            }

            // Closing and clearing the listeners forces Write to open a writer on the newly chosen
            // file.
            if (0 < Trace.Listeners.Count)
            {
                Trace.Listeners[0].Flush();
                Trace.Listeners[0].Close();
                Trace.Listeners.Clear();
            }
        }

        /// =================================================
        /// <summary title="IsOverSizeLimit">检查文件大小是否超过设置</summary>
        private bool IsOverSizeLimit()
        {
            if (string.IsNullOrEmpty(mLogFileFullName))
            {
                //日志文件尚没有初始化
                return false;
            }

            // FileInfo.Length throws when the file is missing; in Write that exception is caught
            // and the message is skipped.
            FileInfo dataFileInfo = new FileInfo(mLogFileFullName);
            return dataFileInfo.Length >= mFileSize;
        }

        #endregion
    }
}
