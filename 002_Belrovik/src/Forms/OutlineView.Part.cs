using System;
using System.Drawing;

namespace Belrovik.Forms
{
    public partial class OutlineView
    {
        /// <summary>
        /// Keeps the settings and makes the brushes and pens they name.
        /// </summary>
        public OutlineViewConfig Config
        {
            set
            {
                config = value;
                resource = new OutlineViewResource(config);
                Invalidate();
            }
        }
    }
}
