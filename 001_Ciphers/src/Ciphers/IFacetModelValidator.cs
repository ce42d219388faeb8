/*
 * Contract for checking whether a facet model is valid.
 */
using LanlaZa.Mobile.DataStructures.ThreeD;

namespace Ciphers
{
    internal interface IFacetModelValidator
    {
        bool IsValid(IFacetModel model);
    }
}
