/*
 * Case actions; None is zero, so it is the default value.
 */
namespace LanlaZa.Mobile.Managers.Models.Case
{
    public enum ActionState
    {
        None,
        MarginLine,
        Scan,
        Design
    }
}
