/*
 * Value type holding data manager settings, with a Default preset for first start.
 */
using System.Windows.Forms;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct DataManagerConfig
    {
        public int ReadyRange;
        public int CacheRange;
        public string OpenEncoding;
        public bool AutoUpdate;

        /// <summary>
        /// First-start values: the ranges DataManager starts with, automatic encoding detection.
        /// </summary>
        public static DataManagerConfig Default
        {
            // OpenEncoding stays null and AutoUpdate false, as in any new struct.
            get
            {
                DataManagerConfig config = new DataManagerConfig();
                config.ReadyRange = 2;
                config.CacheRange = 5;
                return config;
            }
        }
    }
}
