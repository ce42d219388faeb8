/*
 * Pairs a case identifier with a comment's Guid in a serializable value type.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.Comments
{
    [Serializable]
    public struct PendingComment
    {
        public string Id { get; set; }
        public Guid CommentID { get; set; }
    }
}
