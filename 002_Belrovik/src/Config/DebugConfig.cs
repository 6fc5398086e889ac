/*
 * Debug settings, holding only the SaveCmdLine flag.
 */
using System.Windows.Forms;
using SeldaDor.Utility;

namespace Belrovik.Config
{
    public struct DebugConfig
    {
        public bool SaveCmdLine;
    }
}
