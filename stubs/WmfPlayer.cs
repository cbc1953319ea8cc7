// Stand-in for the video renderer the driver would draw footage with. No renderer can be had
// here; this holds only the two calls the driver makes and draws nothing.
namespace Company.Product.OemDvrMiniDriver
{
    /// <summary>
    /// Video renderer stand-in.
    /// </summary>
    public class WmfPlayer
    {
        public bool ResizeVideo(short width, short height)
        {
            return true;
        }

        public bool Repaint()
        {
            return true;
        }
    }
}
