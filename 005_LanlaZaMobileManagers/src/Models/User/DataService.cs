/*
 * Pairs a region's Guid with the URI of its data service.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.User
{
    [Serializable]
    public class DataService
    {
        public Guid RegionId { get; set; }

        public string Uri { get; set; }

        public DataService() {}
    }
}
