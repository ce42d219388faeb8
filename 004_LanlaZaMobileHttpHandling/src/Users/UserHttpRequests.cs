/*
 * Fetches the user record for a token from the user service and converts it into the app's User
 * model, deriving its UserType from the role names.
 */
using System.Linq;
using System.Threading.Tasks;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.HttpHandling.Users
{
	public class UserHttpRequests
	{
		public static async Task<User> GetUserAsync(string userServiceEndpoint, string token)
		{
			ApiServerClient apiServerClient = new ApiServerClient(new System.Uri(userServiceEndpoint, System.UriKind.Absolute));
			UserApiClient userApiSClient = new UserApiClient(apiServerClient);

			// GetUser returns its result directly, so Task.Run moves the call off the caller's
			// thread.
			LanlaZa.Communicate.UserService.Dto.User userDto =
				await Task.Run(() => userApiSClient.GetUser(token));

			// Password is a fresh random GUID written as 32 hex digits without hyphens, not
			// anything returned by the service.
			LanlaZa.Mobile.Managers.Models.User.User user = new LanlaZa.Mobile.Managers.Models.User.User()
			                                             {
				                                             Password = System.Guid.NewGuid().ToString("d").Replace("-", ""),
				                                             AccountID = userDto.Id.ToString(),
				                                             RegionId = userDto.Region.Id,
				                                             FullName = userDto.Name,
				                                             Username = userDto.Email,
				                                             UserType = UserType.Unknown,
			                                             };

			// Role names match case-insensitively and patient takes precedence: roles Lab and
			// CLINIC give ClinicAndLab, Patient and Lab give Patient, and no known role leaves
			// Unknown.
			if (userDto.Roles.Count > 0)
			{
				if (userDto.Roles.Contains("patient", System.StringComparer.OrdinalIgnoreCase))
				{
					user.UserType = UserType.Patient;
				}
				else if (userDto.Roles.Contains("lab", System.StringComparer.OrdinalIgnoreCase) && userDto.Roles.Contains("clinic", System.StringComparer.OrdinalIgnoreCase))
				{
					user.UserType = UserType.ClinicAndLab;
				}
				else if (userDto.Roles.Contains("lab", System.StringComparer.OrdinalIgnoreCase))
				{
					user.UserType = UserType.Lab;
				}
				else if (userDto.Roles.Contains("clinic", System.StringComparer.OrdinalIgnoreCase))
				{
					user.UserType = UserType.Clinic;
				}
			}

			return user;
		}
	}
}
