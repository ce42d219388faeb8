/*
 * Declares a pair of parameterless hooks, Increment and Decrement, leaving implementers to decide
 * how network activity is counted.
 */
namespace LanlaZa.Mobile.Managers.Handlers
{
    public interface INetworkActivity
    {
        void Increment();

        void Decrement();
    }
}
