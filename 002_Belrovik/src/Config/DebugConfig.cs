using System.Windows.Forms;
using SystemUtility.Config;
using ToolUtility.Config;
using ToolUtility.Config.Inspectors;
using ToolUtility.Config.GUIs;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct DebugConfig
    {
        /// <summary>
        /// When true, the command line can be appended to a file by DebugUtility.SaveCmdLine.
        /// </summary>
        public bool SaveCmdLine;
    }
}
