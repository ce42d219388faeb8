/*
 * Extension helpers on Case: access by section index to the state history's comments and status,
 * comment lookup by id, and a space-joined description used for text filtering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.Managers.Models
{
    public static class CommentAndStateExtensions
    {
        public static Comment CommentForIndexPath(this Case.Case @case, int section, int indexInSection)
        {
            return @case.CommentsForSection(section)[indexInSection];
        }

        public static string GetFullDescription(this Case.Case @case)
        {
            return @case.PatientName + " " +
                @case.PatientFirstName + " " +
                @case.PatientLastName + " " +
                @case.CaseTypeID + " " +
                @case.Material + " " +
                @case.CaseNumber;
        }

        public static bool MatchFilter(this Case.Case @case, string filter)
        {
            // Lowercases both sides and trims only the filter, so " smith " matches a description
            // containing "Smith". A blank filter matches every case.
            return @case.GetFullDescription().ToLower().Contains(filter.Trim().ToLower());
        }

        public static Comment CommentWithID(this Case.Case @case, Guid commentId)
        {
            return (@case.Comments != null) ? @case.Comments.FirstOrDefault(c => c.CommentID == commentId) : null;
        }

        public static List<Comment> CommentsForSection(this Case.Case @case, int section)
        {
            // Without a state history, a section yields an empty comment list here and
            // Status.Unknown in StatusForSection. With one, the section must be a valid index into
            // History.
            return @case.StateHistory != null ? @case.StateHistory.History[section].Comments : new List<Comment>();
        }

        public static Status StatusForSection(this Case.Case @case, int section)
        {
            return @case.StateHistory == null ? Status.Unknown : @case.StateHistory.History[section].Status;
        }

    }
}
