/*
 * Material shader kinds with implicit values in declared order; None is zero, so it is the
 * default.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public enum MaterialShaderType
    {
        None,
        Chrome,
        Gingiva,
        Trios,
        Gypsum,
        Zirconia,
        Spline,
        Coping,
        Waxup,
        Abutment,
        AbutmentWaxup,
        TelescopeCrown,
        Tooth,
        Face
    }
}
