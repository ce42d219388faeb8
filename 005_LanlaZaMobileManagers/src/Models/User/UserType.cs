/*
 * User kinds; ClinicAndLab is its own value 4, not a combination of Clinic and Lab, since the enum
 * has no flags.
 */
namespace LanlaZa.Mobile.Managers.Models.User
{
    public enum UserType
    {
        Unknown,
        Patient,
        Clinic,
        Lab,
        ClinicAndLab
    }
}
