using System.Windows.Forms;
using SystemUtility.Config;
using ToolUtility.Config;
using ToolUtility.Config.Inspectors;
using ToolUtility.Config.GUIs;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct ViewManagerConfig
    {
        /// <summary>
        /// Default upper limit on the number of views.
        /// </summary>
        public int ViewCountMax_Default;
    }
}
