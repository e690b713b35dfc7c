using System.Windows.Forms;

namespace GaltaTix
{
    /// <summary>
    /// Renderer for the update-speed strip; item text is drawn the given number of pixels lower so
    /// that it lines up with the captions of the header buttons beside it.
    /// </summary>
    internal sealed class SpeedItemTextOffsetRenderer : ToolStripProfessionalRenderer
    {
        private readonly int _offsetY;

        public SpeedItemTextOffsetRenderer(int offsetY)
        {
            _offsetY = offsetY;
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            var r = e.TextRectangle;
            r.Offset(0, _offsetY);
            e.TextRectangle = r;
            base.OnRenderItemText(e);
        }
    }
}
