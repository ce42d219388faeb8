/*
 * Supplies the showcase user type and three endpoint configurations: production, staging and
 * testing.
 */
namespace LanlaZa.Mobile.Managers.Models
{
    public interface IEnvironmentSettings
    {
        ShowcaseUserType ShowcaseUserType { get; }

        EndpointConfiguration ProductionConfiguration { get; }

        EndpointConfiguration StagingConfiguration { get; }

        EndpointConfiguration TestingConfiguration { get; }
    }
}
