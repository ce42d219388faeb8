// Stand-in for the app's back-end: the metadata service (cases per region, versions, comments, files).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using LanlaZa.Communicate;
using LanlaZa.Communicate.MetadataService.Dto;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static FenlaVio.Server.Program;
using Create = LanlaZa.Communicate.MetadataService.Dto.Create;

namespace FenlaVio.Server
{
    static class Metadata
    {
        const int PageSize = 20, ShortLength = 100;

        static string Root(HttpContext c) => Base(c.Request) + Routes.Fill(Routes.Region, c.Request.RouteValues["region"]);

        public static void Map(WebApplication app, State state)
        {
            var api = Authorized(app, state, "/" + Routes.Region);

            // The token user's cases in the route's region, or the one case asked for (null if not theirs).
            IEnumerable<CaseRec> Mine(HttpContext c) =>
                state.Cases.Where(k => k.OwnerId == UserOf(c).Id && k.Region == (string)c.Request.RouteValues["region"]);
            CaseRec Find(HttpContext c, Guid id) => Mine(c).FirstOrDefault(k => k.Id == id);
            IResult NotFound(Guid id) => Error(404, $"Case {id} was not found.");

            api.MapGet(Routes.Cases, (HttpContext c, int? page) =>
            {
                lock (state)
                    return Ok(new CasesResponse
                    {
                        Cases = Mine(c).OrderByDescending(k => k.Versions.Last().Time).Skip((page ?? 0) * PageSize).Take(PageSize)
                            .Select(k => ToCase(k, Root(c))).ToList()
                    });
            });

            api.MapGet(Routes.CaseUpdates, (HttpContext c, string from, string to) =>
            {
                DateTime Parse(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                DateTime start = from == null ? DateTime.MinValue : Parse(from), end = to == null ? DateTime.MaxValue : Parse(to);
                lock (state)
                    return Ok(Mine(c).SelectMany(k => k.Versions.Where(v => v.Time > start && v.Time <= end).Select(v => new UpdatedCase
                    {
                        CaseId = k.Id, Version = v.Version, UpdatedTime = v.Time,
                        Href = new Uri(Root(c) + Routes.Fill(Routes.CaseVersion, k.Id, v.Version))
                    })).ToList());
            });

            api.MapGet(Routes.Case, (HttpContext c, Guid caseId) =>
            {
                lock (state)
                    return Find(c, caseId) is { } k ? Ok(ToCase(k, Root(c))) : NotFound(caseId);
            });

            api.MapGet(Routes.CaseVersion, (HttpContext c, Guid caseId, int version) =>
            {
                lock (state)
                {
                    var k = Find(c, caseId);
                    var v = k?.Versions.FirstOrDefault(x => x.Version == version);
                    return v == null ? Error(404, $"Version {version} of case {caseId} was not found.") : Ok(ToIncrement(k, v, Root(c)));
                }
            });

            api.MapGet(Routes.CommentText, (HttpContext c, Guid caseId, Guid commentId) =>
            {
                lock (state)
                    return Find(c, caseId)?.Comments.FirstOrDefault(m => m.Id == commentId) is { } m
                        ? Results.Text(m.Text, "text/plain")
                        : Error(404, $"Comment {commentId} was not found.");
            });

            api.MapGet(Routes.File, (HttpContext c, Guid fileId) =>
            {
                lock (state)
                {
                    var file = Mine(c).SelectMany(k => k.Scans.Concat(k.Designs).Concat(k.Attachments).Concat(k.Comments.SelectMany(m => m.Attachments)))
                        .FirstOrDefault(f => f.Id == fileId);
                    return file == null ? Error(404, $"File {fileId} was not found.") : Results.Bytes(file.Data, file.FileType switch
                    {
                        "jpg" or "jpeg" => "image/jpeg", "png" => "image/png", "json" => "application/json", _ => "application/octet-stream"
                    });
                }
            });

            api.MapPost(Routes.Comments, async (HttpContext c, Guid caseId) =>
            {
                var form = await c.Request.ReadFormAsync();
                var posted = Body<Create.Comment>(form[Routes.CommentPart]);
                var files = Files(form);
                lock (state)
                {
                    var k = Find(c, caseId);
                    if (k == null)
                        return NotFound(caseId);
                    if (state.Cases.Any(x => x.Comments.Any(m => m.Id == posted.Id)))
                        return Error(409, $"Comment {posted.Id} already exists.");
                    var now = DateTime.UtcNow;
                    k.Comments.Add(new CommentRec { Id = posted.Id, Author = UserOf(c).Name, Text = posted.Text ?? "", Timestamp = now, Attachments = files });
                    k.AddVersion(now, posted.Id);
                    return Results.Ok();
                }
            });

            api.MapPost(Routes.Approve, (HttpContext c, Guid caseId) => SetFlag(c, caseId, "Approved"));
            api.MapPost(Routes.Reject, (HttpContext c, Guid caseId) => SetFlag(c, caseId, "Rejected"));
            IResult SetFlag(HttpContext c, Guid caseId, string flag)
            {
                lock (state)
                {
                    var k = Find(c, caseId);
                    if (k == null)
                        return NotFound(caseId);
                    k.StateFlag = flag;
                    k.AddVersion(DateTime.UtcNow);
                    return Results.Ok();
                }
            }

            api.MapPost(Routes.Cases, async (HttpContext c) =>
            {
                var form = await c.Request.ReadFormAsync();
                var posted = Body<Create.Case>(form[Routes.CasePart]);
                var k = new CaseRec
                {
                    Id = Guid.NewGuid(), OwnerId = UserOf(c).Id, Region = (string)c.Request.RouteValues["region"],
                    PatientName = $"{posted.PatientFirstName} {posted.PatientLastName}".Trim(), State = "Created", StateFlag = "Created",
                    Created = DateTime.UtcNow, Attachments = Files(form)
                };
                k.AddVersion(k.Created);
                lock (state)
                    state.Cases.Add(k);
                return Ok(ToCase(k, Root(c)), 201);
            });
        }

        static List<FileRec> Files(IFormCollection form) => form.Files.Select(f =>
        {
            using var buffer = new MemoryStream();
            f.CopyTo(buffer);
            return new FileRec { Id = Guid.NewGuid(), Name = f.FileName, Data = buffer.ToArray() };
        }).ToList();

        static Attachment ToAttachment(FileRec f, string root) =>
            new() { Id = f.Id, Name = f.Name, FileType = f.FileType, Href = root + Routes.Fill(Routes.File, f.Id), Hash = f.Hash };

        static Scan ToScan(FileRec f, string root) =>
            new() { Id = f.Id, Type = f.Type, FileType = f.FileType, Href = new Uri(root + Routes.Fill(Routes.File, f.Id)), Hash = f.Hash };

        static Design ToDesign(FileRec f, string root) =>
            new() { Id = f.Id, Type = f.Type, FileType = f.FileType, Href = new Uri(root + Routes.Fill(Routes.File, f.Id)), Hash = f.Hash };

        static Comment ToComment(CaseRec k, CommentRec m, string root) => new()
        {
            Id = m.Id, Author = m.Author, Timestamp = m.Timestamp,
            ShortComment = m.Text.Length > ShortLength ? m.Text.Substring(0, ShortLength) : m.Text,
            MoreTextAvailable = m.Text.Length > ShortLength,
            FullCommentTextHref = new Uri(root + Routes.Fill(Routes.CommentText, k.Id, m.Id)),
            Attachments = m.Attachments.Select(a => ToAttachment(a, root)).ToList()
        };

        static Case ToCase(CaseRec k, string root) => new()
        {
            Id = k.Id, Version = k.Versions.Count, Created = k.Created, UpdatedOn = k.Versions.Last().Time, CreatorId = k.OwnerId,
            DeliveryDate = k.DeliveryDate, LanlaZaOrderNo = k.OrderNo, PatientName = k.PatientName ?? "", State = k.State,
            StateFlag = k.StateFlag, Links = new Links { Self = new Uri(root + Routes.Fill(Routes.Case, k.Id)) },
            Attachments = k.Attachments.Select(a => ToAttachment(a, root)).ToList(), Actors = k.Actors, ModelElements = k.ModelElements,
            Scans = k.Scans.Select(f => ToScan(f, root)).ToList(), Designs = k.Designs.Select(f => ToDesign(f, root)).ToList(),
            Comments = k.Comments.Select(m => ToComment(k, m, root)).ToList()
        };

        /// <summary>Version 1 carries the whole case; later versions their state and the comments added in them.</summary>
        static CaseIncrement ToIncrement(CaseRec k, VersionRec v, string root)
        {
            var first = v.Version == 1;
            return new CaseIncrement
            {
                CaseId = k.Id, Version = v.Version, UpdatedOn = v.Time, State = v.State, StateFlag = v.StateFlag,
                DeliveryDate = first ? k.DeliveryDate : null, LanlaZaOrderNo = first ? k.OrderNo : null,
                Actors = first ? k.Actors : new List<Actor>(), ModelElements = first ? k.ModelElements : null,
                Scans = first ? k.Scans.Select(f => ToScan(f, root)).ToList() : null,
                Designs = first ? k.Designs.Select(f => ToDesign(f, root)).ToList() : null,
                Comments = k.Comments.Where(m => v.Comments.Contains(m.Id)).Select(m => ToComment(k, m, root)).ToList()
            };
        }
    }
}
