/*
 * Names the three stereo layouts SetPackingMode accepts: none, vertical and horizontal.
 */
namespace VideoPlayerLibrary
{
    public enum StereoPackingMode
    {
        None,
        Vertical,
        Horizontal
    }
}
