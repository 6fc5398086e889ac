using System.Windows.Forms;
using SystemUtility.Config;
using ToolUtility.Config;
using ToolUtility.Config.Inspectors;
using ToolUtility.Config.GUIs;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct DataManagerConfig
    {
        /// <summary>
        /// Settings for the data manager: ranges, the encoding used to open files, and automatic
        /// update.
        /// </summary>
        public int ReadyRange;
        public int CacheRange;
        public string OpenEncoding;
        public bool AutoUpdate;
    }
}
