/*
 * A TrackBar that hides its tick marks and never draws focus cues, so only the channel and thumb
 * show.
 */
using System.Windows.Forms;

namespace Common
{
    public class CompactTrackBar : TrackBar
    {
        public CompactTrackBar()
        {
            this.TickStyle = TickStyle.None;
        }

        protected override bool ShowFocusCues
        {
            get
            {
                return false;
            }
        }
    }
}
