/*
 * Builds a CaseFetchHandler from the shared case manager, the user's case API endpoints, the
 * user's account id and name, and the model types supported for patients.
 */
using LanlaZa.Mobile.HttpHandling.Cases;
using LanlaZa.Mobile.HttpHandling.Cases.Clients;
using LanlaZa.Mobile.Managers;
using LanlaZa.Mobile.Managers.Models;
using System.Threading.Tasks;

namespace FenlaVio.Droid.Factories
{
    public class CaseHandlersFactory
    {
        public static CaseFetchHandler CreateCaseFetchHandler()
        {
            var caseManager = CaseManager.Instance;
            var caseApiEndPoints = UserSettingsManager.Instance.CaseApiEndPoints;
            var userInfo = new UserInfo(UserManager.Instance.User.AccountID, UserManager.Instance.User.FullName);
            var supportedModelTypes = SupportedModelTypes.SupportedModelTypesForPatient;

            return new CaseFetchHandler(caseManager, new CaseMetadataClient(), caseApiEndPoints, TokenProvider, userInfo,
                supportedModelTypes);

            // A local function passed as a delegate, so the token is read from the user manager
            // each time the handler calls it rather than once at construction.
            Task<string> TokenProvider()
            {
                return UserManager.Instance.Token;
            }
        }
    }
}
