/*
 * Holds one entry in a case's history: the state, status and initiator, the date the entry began,
 * whether the server has confirmed that date, and the comments filed under it. The comments are
 * kept sorted by timestamp, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;
using NLog;

namespace LanlaZa.Mobile.Managers.Models.History
{
    [Serializable]
    public class PointInTime
    {

        public DateTime Date { get; set; }
        public State State { get; set; }
        public Status Status { get; set; }
        public StatusInitiator Initiator { get; set; }

        public List<Comment> Comments { get; set; }

        public bool IsDateValidatedOnServer { get; set; }

        public PointInTime()
        {
            IsDateValidatedOnServer = false;
            Comments = new List<Comment>();
        }

        public PointInTime(State state, Status status, StatusInitiator initiator, DateTime date, bool isDateValidatedOnServer)
        {
            Comments = new List<Comment>();
            State = state;
            Status = status;
            Initiator = initiator;
            Date = date;
            IsDateValidatedOnServer = isDateValidatedOnServer;
        }

        /// <summary>
        /// Any comment with the same CommentID is removed first, so adding an edited comment again
        /// replaces the old copy instead of duplicating it. The list is then rebuilt sorted by
        /// TimeStamp descending, which leaves Comments[0] as the newest. Comments is assigned a new
        /// list here, so any reference held to the previous list no longer reflects changes.
        /// </summary>
        public void AddComment(Comment comment)
        {
            if (Comments.Exists(c => c.CommentID == comment.CommentID))
            {
                Comments.RemoveAll(c => c.CommentID == comment.CommentID);
            }
            
            Comments.Add(comment);

            Comments = Comments
               .OrderByDescending(x => x.TimeStamp).ToList();
        }
    }
}
