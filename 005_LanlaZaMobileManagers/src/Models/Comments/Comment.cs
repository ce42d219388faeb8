/*
 * Represents one comment on a case: its identifiers, text, author and timestamp are read-only,
 * while its state and attachment list can change after construction. Importance is always set to
 * Medium by both constructors. Equality compares every field, and ordering puts newer comments
 * first. CommentExtensions checks the author against the user held by UserManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models.Case;

namespace LanlaZa.Mobile.Managers.Models.Comments
{
    [Serializable]
    public class Comment : IEquatable<Comment>, IComparable<Comment>
    {
        public readonly string Id;
        public readonly Guid CommentID;
        public readonly string Text;
        public readonly string Author;
        public readonly DateTime TimeStamp;
        public readonly Importance Importance;

        public Comment(string caseId, Guid commentId, string message, string author, DateTime timestamp, CommentState commentState)
        {
            Id = caseId;
            CommentID = commentId;
            Text = message;
            Author = author;
            TimeStamp = timestamp;
            CommentState = commentState;
            Importance = Importance.Medium;
            Attachments = new List<AttachmentInfo>();
        }

        /// <summary>
        /// Unlike the constructor above, this one creates a new random CommentID with Guid.NewGuid,
        /// so two comments built here with identical arguments still differ in CommentID and
        /// compare unequal.
        /// </summary>
        public Comment(string caseId, string message, string author, DateTime timestamp, CommentState commentState)
        {
            CommentID = Guid.NewGuid();
            Id = caseId;
            Text = message;
            Author = author;
            TimeStamp = timestamp;
            CommentState = commentState;
            Importance = Importance.Medium;
            Attachments = new List<AttachmentInfo>();
        }

        public CommentState CommentState { get; set; }

        public List<AttachmentInfo> Attachments { get; }

        public void AddAttachment(AttachmentInfo attachment)
        {
            Attachments.Add(attachment);
        }

        public void ClearAttachments()
        {
            Attachments.Clear();
        }

        /// <summary>
        /// Compares every field. Attachments are compared element by element in list order through
        /// SequenceEqual, so the same attachments added in a different order make the comments
        /// unequal.
        /// </summary>
        public bool Equals(Comment other)
        {
            return Id == other.Id &&
                   CommentID == other.CommentID &&
                   Text == other.Text &&
                   Author == other.Author &&
                   TimeStamp == other.TimeStamp &&
                   Importance == other.Importance &&
                   CommentState == other.CommentState &&
                   Attachments.SequenceEqual(other.Attachments);
        }

        /// <summary>
        /// Compares the other comment's time with this one's, which reverses the usual order so
        /// that sorting puts the newest first. For example, if this comment is at 10:00 and the
        /// other is at 11:00, the result is positive, and this comment sorts after the other.
        /// </summary>
        public int CompareTo(Comment other)
        {
            return other.TimeStamp.CompareTo(TimeStamp);
        }
    }

    public static class CommentExtensions
    {
        public static bool AuthorIsMe(this Comment comment)
        {
            // Lower-cases both sides, so the match ignores case. It succeeds if the author equals
            // either the current user's full name or their username.
            return UserManager.Instance.User.FullName.ToLower()== comment.Author.ToLower() || UserManager.Instance.User.Username.ToLower() == comment.Author.ToLower();
        }
    }
}
