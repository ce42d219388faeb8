/*
 * Image formats with explicit values, Jpeg zero and Png one.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum ImageType
    {
        Jpeg = 0,
        Png = 1
    }
}
