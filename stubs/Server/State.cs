// Stand-in for the app's back-end: the services' state, loaded from the seed folder and kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LanlaZa.Communicate.MetadataService.Dto;
using Newtonsoft.Json;

namespace FenlaVio.Server
{
    public class ClientApp { public string Id, Secret; public List<string> RedirectUris, PostLogoutRedirectUris; }

    public class RegionRec { public Guid Id; public string Name; }

    public class UserRec { public Guid Id; public string Name, Email, Password, Region, Showcase; public List<string> Roles; }

    public class FileRec
    {
        public Guid Id;
        public string Name, Type, File;
        [JsonIgnore] public byte[] Data;
        public string FileType => Path.GetExtension(File ?? Name).TrimStart('.').ToLowerInvariant();
        public string Hash => Convert.ToHexString(SHA256.HashData(Data)).ToLowerInvariant();
    }

    public class CommentRec { public Guid Id; public string Author, Text; public double HoursAgo; public DateTime Timestamp; public List<FileRec> Attachments = new(); }

    public class VersionRec { public int Version; public DateTime Time; public string State, StateFlag; public List<Guid> Comments; }

    public class CaseRec
    {
        public Guid Id, OwnerId;
        public string Owner, Region, PatientName, OrderNo, State, StateFlag;
        public double CreatedHoursAgo, UpdatedHoursAgo;
        public double? DeliveryInDays;
        public DateTime Created;
        public DateTime? DeliveryDate;
        public List<Actor> Actors = new();
        public List<ModelElement> ModelElements = new();
        public List<FileRec> Scans = new(), Designs = new(), Attachments = new();
        public List<CommentRec> Comments = new();
        public List<VersionRec> Versions = new();

        /// <summary>Adds the next version with the case's current state and the comments added in it.</summary>
        public void AddVersion(DateTime time, params Guid[] comments)
        {
            var last = Versions.LastOrDefault()?.Time ?? DateTime.MinValue;
            Versions.Add(new VersionRec
            {
                Version = Versions.Count + 1, Time = time > last ? time : last.AddMilliseconds(1),
                State = State, StateFlag = StateFlag, Comments = comments.ToList()
            });
        }
    }

    /// <summary>Access tokens, refresh tokens and authorization codes; Session is the sign-in's id token.</summary>
    public class Grant { public string Kind, ClientId, RedirectUri, Session; public Guid UserId; public DateTime Expires; }

    public class State
    {
        public List<ClientApp> Clients;
        public string ShowcaseSecret;
        public List<RegionRec> Regions;
        public List<UserRec> Users;
        public HashSet<string> Pins;
        public List<CaseRec> Cases;
        [JsonIgnore] public int TokenLifetime = 3600;
        [JsonIgnore] public Dictionary<string, Grant> Grants = new();
        [JsonIgnore] public List<(Guid User, string RecipientEndpoint, string UserId)> Subscriptions = new();
        [JsonIgnore] public List<(Guid User, string ThirdPartyToken, string ThirdPartyId)> Pairings = new();

        public static Guid IdOf(params object[] parts) => new(MD5.HashData(Encoding.UTF8.GetBytes(string.Join("/", parts))));

        public static State Load(string folder, int tokenLifetime)
        {
            var s = JsonConvert.DeserializeObject<State>(File.ReadAllText(Path.Combine(folder, "seed.json")));
            s.TokenLifetime = tokenLifetime;
            var now = DateTime.UtcNow;
            foreach (var c in s.Cases)
            {
                c.OwnerId = s.Users.Single(u => u.Email == c.Owner).Id;
                c.Created = now.AddHours(-c.CreatedHoursAgo);
                c.DeliveryDate = c.DeliveryInDays.HasValue ? now.AddDays(c.DeliveryInDays.Value) : null;
                foreach (var a in c.Actors)
                    a.Id = IdOf(a.Name);
                foreach (var (list, kind) in new[] { (c.Scans, "scan"), (c.Designs, "design"), (c.Attachments, "attachment") })
                    foreach (var f in list)
                    {
                        f.Id = IdOf(c.Id, kind, f.Name ?? f.File);
                        f.Name ??= f.File;
                        f.Data = File.ReadAllBytes(Path.Combine(folder, "files", f.File));
                    }
                for (var i = 0; i < c.Comments.Count; i++)
                {
                    c.Comments[i].Id = IdOf(c.Id, "comment", i);
                    c.Comments[i].Timestamp = now.AddHours(-c.Comments[i].HoursAgo);
                }
                c.AddVersion(now.AddHours(-c.UpdatedHoursAgo), c.Comments.Select(m => m.Id).ToArray());
            }
            return s;
        }

        public UserRec User(Guid id) => Users.FirstOrDefault(u => u.Id == id);

        public Guid RegionId(string name) => Regions.First(r => r.Name == name).Id;

        public string NewGrant(string kind, Guid user, string client, string session, int seconds, string redirectUri = null)
        {
            var value = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            Grants[value] = new Grant
            {
                Kind = kind, UserId = user, ClientId = client, Session = session, RedirectUri = redirectUri,
                Expires = seconds > 0 ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MaxValue
            };
            return value;
        }

        /// <summary>The grant of that kind, if it is known and not expired.</summary>
        public Grant Find(string kind, string value) =>
            value != null && Grants.TryGetValue(value, out var g) && g.Kind == kind && g.Expires > DateTime.UtcNow ? g : null;
    }
}
