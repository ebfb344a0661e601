using System.Drawing;

namespace Brinora.Telvonex.Component
{
    /// Colours of the home view (one scheme for every screen width).
    public class ComponentMainViewColorScheme
    {
        public ComponentMainViewColorScheme(int screenWidth)
        {
        }

        public Color CanvasBack { get { return Color.White; } }
        public Color MainFore { get { return Color.FromArgb(0x20, 0x20, 0x40); } }
        public Color MainSeperatorLine { get { return Color.FromArgb(0x99, 0xAA, 0xCC); } }
        public Color ComponentNameShadow { get { return Color.FromArgb(0xCC, 0xD4, 0xE6); } }
        public Color ComponentAttention { get { return Color.FromArgb(0xFF, 0x99, 0x33); } }
        public Color ComponentSelectedAttention { get { return Color.FromArgb(0xFF, 0x66, 0x00); } }
        public Color ComponentInaccessible { get { return Color.FromArgb(0xDD, 0xDD, 0xDD); } }
        public Color ComponentLoading { get { return Color.FromArgb(0xCC, 0xDD, 0xFF); } }
        public Color ComponentNormal { get { return Color.FromArgb(0x99, 0xBB, 0xEE); } }
        public Color ComponentSelectedInaccessible { get { return Color.FromArgb(0x99, 0x99, 0x99); } }
        public Color ComponentSelectedLoading { get { return Color.FromArgb(0x66, 0x99, 0xFF); } }
        public Color ComponentSelectedNormal { get { return Color.FromArgb(0x22, 0x55, 0xBB); } }
        public Color PreviewSelectedItemBack { get { return Color.FromArgb(0x22, 0x55, 0xBB); } }
        public Color PreviewSelectedItemFore { get { return Color.White; } }
    }
}
