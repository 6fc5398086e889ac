/*
 * Two vertical scroll sync modes, Cursor and DiffGroup, numbered 0 and 1.
 */
using Belrovik.Config;

namespace Belrovik.Forms
{
    public enum SyncVScrollMode
    {
        Cursor = 0,
        DiffGroup = 1,
    }
}
