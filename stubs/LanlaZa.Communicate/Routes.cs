// Stand-in for the back-end's client SDK: the URL layout of the stand-in back-end, in one place.
// The SDK builds its requests from these templates and stubs/Server maps the same ones.
using System.Text.RegularExpressions;

namespace LanlaZa.Communicate
{
    public static class Routes
    {
        // Service roots below the server address (FENLAVIO_SERVER), one per service.
        public const string Identity = "identity", Showcase = "showcase", Users = "users", Push = "push",
            Integrations = "integrations", Metadata = "metadata";

        // A region's case-API root (DataService.Uri); the metadata routes below are relative to it.
        public const string Region = "metadata/{region}/";

        // Identity server, below Identity.
        public const string Discovery = ".well-known/openid-configuration", Keys = ".well-known/openid-configuration/jwks",
            Authorize = "connect/authorize", Token = "connect/token", EndSession = "connect/endsession";

        // User service, below Users (Subscriptions and Pairings below Push).
        public const string Me = "api/users/me", DataServices = "api/users/me/dataservices", Register = "api/users",
            Subscriptions = "api/subscriptions", Pairings = "api/pairings";

        // Metadata service, below a region root. Queries: Cases ?page=N; CaseUpdates ?from=&to= (ISO 8601, UTC).
        public const string Cases = "cases", CaseUpdates = "cases/updates", Case = "cases/{caseId}/",
            CaseVersion = "cases/{caseId}/versions/{version}", Approve = "cases/{caseId}/approve",
            Reject = "cases/{caseId}/reject", Comments = "cases/{caseId}/comments",
            CommentText = "cases/{caseId}/comments/{commentId}/text", File = "files/{fileId}";

        // Multipart part names for Comments and Cases posts ("comment"/"case" hold JSON, files go as "file").
        public const string CommentPart = "comment", CasePart = "case", CaseTypePart = "caseType", FilePart = "file";

        /// <summary>Fills the template's {placeholders} in order with the values.</summary>
        public static string Fill(string template, params object[] values)
        {
            var i = 0;
            return Regex.Replace(template, "{[^}]+}", m => values[i++].ToString());
        }
    }
}
