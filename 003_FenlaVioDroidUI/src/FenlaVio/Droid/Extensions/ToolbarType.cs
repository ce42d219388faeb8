namespace FenlaVio.Droid.Extensions
{
    /// <summary>
    /// The jaw buttons of the model toolbar.
    /// </summary>
    public enum ToolbarType
    {
        UpperLowerJaw,
        LowerJaw,
        UpperJaw
    }
}
