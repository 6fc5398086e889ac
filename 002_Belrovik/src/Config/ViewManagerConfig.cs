using System.Windows.Forms;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct ViewManagerConfig
    {
        /// <summary>
        /// Default upper limit on the number of views.
        /// </summary>
        public int ViewCountMax_Default;

        /// <summary>
        /// First-start value: two views side by side, as ViewManager starts with.
        /// </summary>
        public static ViewManagerConfig Default
        {
            get
            {
                ViewManagerConfig config = new ViewManagerConfig();
                config.ViewCountMax_Default = 2;
                return config;
            }
        }
    }
}
