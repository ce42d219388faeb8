/*
 * Kind of screenshot being shared, chosen by the visible main view.
 */
namespace FenlaVio.Droid.UI.Fragments
{
    public enum ImageType
    {
        SmileDesign,
        Model3D
    }
}
