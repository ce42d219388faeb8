/*
 * Asks the user service at the given address which data services the token's user can reach, and
 * maps each one to a region GUID and a URI.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using LanlaZa.Communicate.UserService.Client;
using LanlaZa.Mobile.Managers.Models.User;

namespace LanlaZa.Mobile.HttpHandling.Metadata
{
	public static class Services
	{
		public static List<DataService> CaseApiEndpoints(string token, Uri uri)
		{
			UserApiClient userApiClient = new UserApiClient(new ApiServerClient(uri));
			List<Communicate.UserService.Dto.DataService> dataServicesDto = userApiClient.GetDataServices(token);
			// An empty list is treated as a hard failure rather than returned.
			if (dataServicesDto.Count == 0)
			{
				throw new Exception("Data service endpoint is empty. Please try again later or contact support.");
			}
			// Each RegionId string must parse as a GUID, or the Guid constructor throws a
			// FormatException.
			List<DataService> dataServices = dataServicesDto.Select(
			                                                        service => new DataService
			                                                                   {
				                                                                   RegionId = new Guid(service.RegionId), Uri = service.Uri
			                                                                   })
			                                  .ToList();
			return dataServices;
		}
	}
}
