using System.Windows.Forms;

namespace TavernLens
{
    public class PinnedShelf : Control
    {
        public PinnedShelf(Main main, Overlay overlay, TwinPreview preview) { }
    }

    public class CorePreview : Control
    {
        public Comp Comp;
        public CorePreview(Catalog catalog) { }
    }
}
