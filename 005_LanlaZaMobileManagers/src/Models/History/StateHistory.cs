/*
 * Keeps a case's PointInTime entries sorted by date, newest first, so History[0] is always the
 * latest. UpdateWithCaseState adds an entry when the state, status or initiator changes, and moves
 * comments dated from the new entry onward into it. When nothing has changed, it instead confirms
 * a locally set date against the server's Modified time. AddComment files each comment under the
 * newest entry that starts at or before the comment's timestamp.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.Managers.Models.Comments;

namespace LanlaZa.Mobile.Managers.Models.History
{
    [System.Serializable]
    public class StateHistory
    {
        public List<PointInTime> History { get; private set; }

        public int PointInTimeCount()
        {
            return History.Count;
        }

        public StateHistory()
        {
            History = new List<PointInTime>();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var sh = (StateHistory)obj;
            return this.History.SequenceEqual(sh.History);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Compares against History[0], which is the latest entry because the list is kept in
        /// descending date order. An empty history counts as changed.
        /// </summary>
        public bool HasCaseStateChangedSinceLastEntry(State state, Status status, StatusInitiator initiator)
        {
            if (History.Count == 0)
            {
                return true;
            }
            var point = History[0];

            return point.State != state || point.Status != status || point.Initiator != initiator;
        }
        
        /// <summary>
        /// When setLocalCaseStateDate is true, the new entry is dated with the device's current UTC
        /// time and marked unvalidated. Otherwise it takes the case's Modified time and is marked
        /// as validated on the server.
        /// </summary>
        public bool UpdateWithCaseState(ref Case.Case @case, bool setLocalCaseStateDate, string userId)
        {
            var initiator = @case.Initiator(userId);
            if (HasCaseStateChangedSinceLastEntry(@case.State, @case.Status, initiator))
            {
                var date = setLocalCaseStateDate ? System.DateTime.UtcNow : @case.Modified;
                var point = new PointInTime(@case.State, @case.Status, initiator, date, !setLocalCaseStateDate);

                if (History.Count > 0)
                {
                    // Comments in the previous latest entry whose timestamps are at or after the
                    // new date belong to the new entry. The loop iterates over a copy of the list
                    // because removing items from a list while enumerating it throws.
                    var fromList = History[0];
                    foreach (var tempComment in new List<Comment>(fromList.Comments))
                    {
                        if (tempComment.TimeStamp >= point.Date)
                        {
                            fromList.Comments.Remove(tempComment);
                            point.AddComment(tempComment);
                        }
                    }
                }

                History.Add(point);

                // The list is re-sorted because a server-supplied date can be older than existing
                // entries. Without this, History[0] might not be the latest.
                History = History.OrderByDescending(p => p.Date).ToList();
                
                return true;
            }
            else
            {
                // If the state is unchanged and the latest date was set locally, it is replaced
                // once with the server's Modified time and marked as validated. Later calls leave
                // it alone.
                var point = History[0];

                if (!point.IsDateValidatedOnServer)
                {
                    point.Date = @case.Modified;
                    point.IsDateValidatedOnServer = true;
                }
                
                return false;
            }
        }
        
        public void AddComment(Comment comment)
        {
            if (History.Count == 0)
            {
                throw new System.Exception("State history is empty");
            }
            // History.Last() is the oldest entry, so a comment older than every entry goes there.
            // Otherwise the loop runs newest first and picks the first entry dated at or before
            // the comment. For example, with entries at 12:00 and 10:00, a comment at 11:00 goes
            // to the 10:00 entry and a comment at 9:00 goes to the oldest entry.
            if (comment.TimeStamp < History.Last().Date)
            {
                History.Last().AddComment(comment);
                return;
            }
            foreach (var pitdate in History)
            {
                if (comment.TimeStamp >= pitdate.Date)
                {
                    pitdate.AddComment(comment);
                    return;
                }
            }
        }
    }
}
