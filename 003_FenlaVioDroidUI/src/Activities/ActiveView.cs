/*
 * Names the main screen content views that can be on screen.
 */
namespace FenlaVio.Droid.UI.Activities
{
    public enum ActiveView
    {
        None,
        Model3D,
        SmileDesign,
        CaseLoader
    }
}
