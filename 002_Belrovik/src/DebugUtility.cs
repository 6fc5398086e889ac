/*
 * Appends a command line to CmdLine.txt in the user directory.
 */
using System.IO;
using System.Text;

using SeldaDor.Utility;

namespace Belrovik
{
    public class DebugUtility
    {
        public static void SaveCmdLine(string[] args)
        {
            string exe_path = Path.Combine(AppUtility.GetUserDirPath(), "CmdLine.txt");

            // Append mode keeps earlier lines and creates the file if it is missing. Each argument
            // is quoted and followed by a space, so {a, b c} is written as "a" "b c" with a
            // trailing space.
            using (StreamWriter w = new StreamWriter(exe_path, true))
            {
                StringBuilder buf = new StringBuilder();
                for (int i = 0; i < args.Length; ++i)
                {
                    buf.Append(@"""");
                    buf.Append(args[i]);
                    buf.Append(@""" ");
                }

                w.WriteLine(buf.ToString());
            }
        }
    }
}
