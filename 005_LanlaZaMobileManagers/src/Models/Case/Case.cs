/*
 * A case is a mutable value type holding a case's people, model files, attachments, journal
 * entries and workflow state, plus logic that reads and advances that workflow for a given user.
 * Role checks look up the user's account id among Actors. CurrentActionState and Initiator combine
 * those roles with State and Status, and UpdateStateHistory applies the action locally before
 * passing the case by reference to its StateHistory. Derived views such as the smile-design pair,
 * the comment feed and the restoration model set are rebuilt from the stored collections on each
 * read. Equality compares nearly every field, and ordering puts the most recently modified case
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.Managers.Models.Comments;
using LanlaZa.Mobile.Managers.Models.History;
using LanlaZa.Mobile.Managers.Models.Journals;
using LanlaZa.Communicate.MetadataService.Dto;
using Comment = LanlaZa.Mobile.Managers.Models.Comments.Comment;

namespace LanlaZa.Mobile.Managers.Models.Case
{
    [Serializable]
    public struct Case : IComparable<Case>, IEquatable<Case>, IEntity
    {
        /// <summary>
        /// Every collection starts as a new empty instance and every string as empty, so
        /// PatientName, GetHashCode and Equals can run on a freshly built case without null checks.
        /// Dates start at DateTime.MinValue, IsRead starts true and both journal entries start at
        /// their default.
        /// </summary>
        public Case(string caseId)
        {
            Id = caseId;
            Actors = new HashSet<CaseActor>();
            ModelElements = new HashSet<ModelInfo>();
            ScanFiles = new HashSet<ModelInfo>();
            AttachmentInfo = new SortedSet<AttachmentInfo>();
            StateHistory = new StateHistory();
            CaseNumber = "";
            PatientFirstName = "";
            PatientLastName = "";
            Material = "";
            CaseTypeID = "";
            CreatorClientDatabaseID = "";
            State = State.Unknown;
            Status = Status.Unknown;
            IsRead = true;
            IsHidden = false;
            Version = 0;
            Created = new DateTime();
            Modified = new DateTime();
            CreatedServerTime = new DateTime();
            UpdatedServerTime = new DateTime();
            _treatmentReview = default(JournalEntry);
            _treatmentSimulation = default(JournalEntry);
            DeliveryDate = null;
            Href = null;
        }

        public string Id { get; set; }
        /// <summary>
        /// As this is a struct, copying a Case copies these set references, so both copies share
        /// the same sets and see each other's changes to them.
        /// </summary>
        public HashSet<CaseActor> Actors { get; set; }
        public HashSet<ModelInfo> ModelElements { get; set; }
        public HashSet<ModelInfo> ScanFiles { get; set; }
        public SortedSet<AttachmentInfo> AttachmentInfo { get; set; }
        public StateHistory StateHistory { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public DateTime CreatedServerTime { get; set; }
        public DateTime UpdatedServerTime { get; set; }
        public Guid CreatorAccountID { get; set; }
        public string CreatorClientDatabaseID { get; set; }
        public string CaseNumber { get; set; }
        public string PatientFirstName { get; set; }
        public string PatientLastName { get; set; }
        /// <summary>
        /// Trims each part and joins them with one space, so first " Ann " and last "Lee" give "Ann
        /// Lee", and two empty names give a single space; a null part throws.
        /// </summary>
        public string PatientName
        {
            get
            {
                var firstName = PatientFirstName.Trim();
                var lastName = PatientLastName.Trim();
                return $"{firstName} {lastName}";
            }
        }
        public string Material { get; set; }
        public string CaseTypeID { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public State State { get; set; }
        public Status Status { get; set; }
        public bool IsRead { get; set; }
        public int Version { get; set; }
        public bool IsHidden { get; set; }

        /// <summary>
        /// With includeSmileDesign, the first attachment in the set's sort order is returned;
        /// otherwise the first that is neither smile-design image. An empty set, or one holding
        /// only those images, yields default(AttachmentInfo).
        /// </summary>
        public AttachmentInfo OverviewThumbnail(bool includeSmileDesign = false)
        {
            if (includeSmileDesign)
            {
                return AttachmentInfo.FirstOrDefault();
            }

            var before = SmileDesignBefore;
            var after = SmileDesignAfter;
            return AttachmentInfo.FirstOrDefault(attachment => attachment != after && attachment != before);
        }

        /// <summary>
        /// Backing fields let the two journal setters store a sorted entry rather than the one
        /// passed.
        /// </summary>
        private JournalEntry _treatmentReview;
        private JournalEntry _treatmentSimulation;

        public Uri Href { get; set; }

        public JournalEntry TreatmentReview
        {
            get => _treatmentReview;
            // Every assignment goes through Sorted() on the entry instead of storing it as passed.
            set => _treatmentReview = value.Sorted();
        }
        public JournalEntry TreatmentSimulation
        {
            get => _treatmentSimulation;
            set => _treatmentSimulation = value.Sorted();
        }
        /// <summary>
        /// An entry whose Id is the empty Guid counts as absent.
        /// </summary>
        public bool HasTreatmentReview => TreatmentReview.Id != default(Guid);
        public bool HasTreatmentSimulation => TreatmentSimulation.Id != default(Guid);

        /// <summary>
        /// Needs both images; a case with only the before photo or only the simulation reports
        /// false.
        /// </summary>
        public bool HasSmileDesign => SmileDesignBefore != default(AttachmentInfo) &&
                                       SmileDesignAfter != default(AttachmentInfo);

        /// <summary>
        /// True when ModelElements or ScanFiles has any item, since their union is empty only when
        /// both are.
        /// </summary>
        public bool HasRestorationModels => RestorationModelInfo.Any();

        /// <summary>
        /// Matches the first attachment whose file name begins with the legacy prefix or contains
        /// the fixed marker string anywhere; SmileDesignAfter does the same with its own pair.
        /// </summary>
        public AttachmentInfo SmileDesignBefore => AttachmentInfo.FirstOrDefault(a =>
        {
            var (legacy, current) = ("PatientEngagement.SmileDesign.Photo", "74B05397-7AE2-44B8-8043-72F4730D0040");
            return a.FileName.StartsWith(legacy) || a.FileName.Contains(current);
        });

        public AttachmentInfo SmileDesignAfter => AttachmentInfo.FirstOrDefault(a =>
        {
            var (legacy, current) = ("PatientEngagement.SmileDesign.Simulation", "BB2FBDF8-5832-48E6-8372-A7D0ADE427D8");
            return a.FileName.StartsWith(legacy) || a.FileName.Contains(current);
        });

        /// <summary>
        /// Flattens the comments of every history entry, drops duplicates by the comment's own
        /// equality, and lists the newest TimeStamp first.
        /// </summary>
        public IEnumerable<Comment> Comments => StateHistory.History.SelectMany(list => list.Comments).Distinct().OrderByDescending(c => c.TimeStamp);

        /// <summary>
        /// Builds a new set on every read, so adding to the result changes neither source; an item
        /// found in both collections, or equal under ModelInfo.Equals to another, appears once.
        /// </summary>
        public HashSet<ModelInfo> RestorationModelInfo
        {
            get
            {
                var modelResources = new HashSet<ModelInfo>();

                foreach (var modelElement in ModelElements)
                {
                    modelResources.Add(modelElement);
                }

                foreach (var scanFile in ScanFiles)
                {
                    modelResources.Add(scanFile);
                }

                return modelResources;
            }
        }

        /// <summary>
        /// Keeps every actor whose e-mail differs from username after lower-casing both, which
        /// drops the matching user. Actors with an empty e-mail stay unless username is empty too,
        /// and a null username throws.
        /// </summary>
        public List<CaseActor> FilterActorsByUsername(string username)
        {
            return Actors
                .Where(p => p.Email.ToLower() != username.ToLower())
                .ToList();
        }

        public void AddComment(Comment comment)
        {
            StateHistory.AddComment(comment);
        }
        public void AddComments(List<Comment> comments)
        {
            foreach (var c in comments)
            {
                StateHistory.AddComment(c);
            }
        }

        /// <summary>
        /// The action is read before UpdateStateLocally changes Status, since an Approved or
        /// Rejected status set here would make CurrentActionState return None. Modified is stamped,
        /// when asked, before the history update so that update sees the new time. The case goes by
        /// ref, so StateHistory may change this instance, and its result is returned.
        /// </summary>
        public bool UpdateStateHistory(bool setLocalStateDate, Status status, string userId)
        {
            ActionState actionState = CurrentActionState(userId);

            UpdateStateLocally(actionState, status);

            if (setLocalStateDate)
            {
                Modified = DateTime.UtcNow;
            }
            return StateHistory.UpdateWithCaseState(ref this, setLocalStateDate, userId);
        }

        /// <summary>
        /// Approved or Rejected leaves nothing to do. Otherwise Scanned gives Scan only to a
        /// designer who is not also a doctor, and MarginLineDesigned or CADDesigned give MarginLine
        /// or Design to a manufacturer or doctor; every other state and user gets None.
        /// </summary>
        public ActionState CurrentActionState(string userId)
        {
            if (Status == Status.Approved || Status == Status.Rejected)
            {
                return ActionState.None;
            }

            if (State == State.Scanned && !CurrentUserHasRole(ActorRole.Doctor, userId) && CurrentUserHasRole(ActorRole.Designer, userId))
            {
                return ActionState.Scan;
            }

            if (State == State.MarginLineDesigned)
            {
                if (CurrentUserHasRole(ActorRole.Manufacturer, userId) || CurrentUserHasRole(ActorRole.Doctor, userId))
                    return ActionState.MarginLine;
            }

            if (State == State.CADDesigned)
            {
                if (CurrentUserHasRole(ActorRole.Manufacturer, userId) || CurrentUserHasRole(ActorRole.Doctor, userId))
                    return ActionState.Design;
            }

            return ActionState.None;
        }

        /// <summary>
        /// First picks Me when the user is the one expected to act on the current state, else
        /// Other; a status other than Pending then swaps the answer. Example: State Created with a
        /// doctor gives Me while Pending and Other once Approved. MarginLineDesigned counts only
        /// while Pending, so with Status Approved it falls to Other and the swap makes it Me.
        /// </summary>
        public StatusInitiator Initiator(string userId)
        {
            StatusInitiator initiator;
            if (State == State.Created && CurrentUserHasRole(ActorRole.Doctor, userId))
                initiator = StatusInitiator.Me;
            else if (State == State.Scanned && !CurrentUserHasRole(ActorRole.Doctor, userId) && CurrentUserHasRole(ActorRole.Designer, userId))
                initiator = StatusInitiator.Me;
            else if (State == State.MarginLineDesigned && Status == Status.Pending)
            {
                if (CurrentUserHasRole(ActorRole.Manufacturer, userId) || CurrentUserHasRole(ActorRole.Doctor, userId))
                    initiator = StatusInitiator.Me;
                else
                    initiator = StatusInitiator.Other;
            }
            else if (State == State.CADDesigned)
            {
                if (CurrentUserHasRole(ActorRole.Manufacturer, userId) || CurrentUserHasRole(ActorRole.Doctor, userId))
                    initiator = StatusInitiator.Me;
                else
                    initiator = StatusInitiator.Other;
            }
            else
                initiator = StatusInitiator.Other;

            if (Status != Status.Pending)
                initiator = initiator == StatusInitiator.Other ? StatusInitiator.Me : StatusInitiator.Other;


            return initiator;
        }

        /// <summary>
        /// CurrentActionState returns Scan, MarginLine or Design only when State is already
        /// Scanned, MarginLineDesigned or CADDesigned, so the switch writes back the same State and
        /// None leaves it alone; Status is replaced in every case.
        /// </summary>
        private void UpdateStateLocally(ActionState actionState, Status status)
        {
            switch (actionState)
            {
                case ActionState.MarginLine:
                    State = State.MarginLineDesigned;
                    break;
                case ActionState.Design:
                    State = State.CADDesigned;
                    break;
                case ActionState.Scan:
                    State = State.Scanned;
                    break;
            }
            Status = status;
        }


        /// <summary>
        /// True when any actor whose AccountID matches exactly, by ordinal string equality, lists
        /// the role; no actors or no match gives false.
        /// </summary>
        private bool CurrentUserHasRole(ActorRole desiredRole, string userId)
        {
            foreach (var actor in Actors)
            {
                if (actor.AccountID == userId)
                {
                    foreach (var role in actor.Roles)
                    {
                        if (role == desiredRole)
                            return true;
                    }
                }
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            // Only a boxed Case passes the type check; the typed Equals then decides.
            if (obj is null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((Case) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked multiply-and-add over the fields Equals compares. Collections add their
            // count and the names ignore case, as Equals does.
            return ((((((((((((((((((unchecked(17 * 23)
                    + Id.GetHashCode()) * 23
                   + Actors.Count) * 23
                   + ModelElements.Count) * 23
                   + ScanFiles.Count) * 23
                   + AttachmentInfo.Count) * 23
                   + StateHistory.GetHashCode()) * 23
                   + CaseNumber.GetHashCode()) * 23
                   + StringComparer.OrdinalIgnoreCase.GetHashCode(PatientFirstName)) * 23
                   + StringComparer.OrdinalIgnoreCase.GetHashCode(PatientLastName)) * 23
                   + Material.GetHashCode()) * 23
                   + CreatorClientDatabaseID.GetHashCode()) * 23
                   + State.GetHashCode()) * 23
                   + Status.GetHashCode()) * 23
                   + IsRead.GetHashCode()) * 23
                   + IsHidden.GetHashCode()) * 23
                   + Version.GetHashCode()) * 23
                   + Created.GetHashCode()) * 23
                   + Modified.GetHashCode()) * 23
                   + (DeliveryDate?.GetHashCode() ?? 0);
        }

        /// <summary>
        /// The type check always passes for two Case values, so order comes from Modified,
        /// reversed: a case modified at 12:00 sorts before one modified at 10:00, putting the
        /// newest first.
        /// </summary>
        public int CompareTo(Case other)
        {
            if (GetType() != other.GetType()) return 0;
            return other.Modified.CompareTo(Modified);
        }

        public bool Equals(Case o)
        {
            // The fields must all match. Then, when both cases have an Href, equality is decided by
            // the URLs; otherwise by the Href, smile-design, journal and comment checks below.
            if (Actors.SequenceEqual(o.Actors) &&
                ModelElements.SequenceEqual(o.ModelElements) &&
                ScanFiles.SequenceEqual(o.ScanFiles) &&
                AttachmentInfo.SequenceEqual(o.AttachmentInfo) &&
                Created == o.Created &&
                Modified == o.Modified &&
                CreatedServerTime == o.CreatedServerTime &&
                UpdatedServerTime == o.UpdatedServerTime &&
                CreatorAccountID == o.CreatorAccountID &&
                CreatorClientDatabaseID == o.CreatorClientDatabaseID &&
                Id == o.Id &&
                StateHistory == o.StateHistory &&
                CaseNumber == o.CaseNumber &&
                string.Equals(PatientFirstName, o.PatientFirstName, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(PatientLastName, o.PatientLastName, StringComparison.OrdinalIgnoreCase) &&
                Material == o.Material &&
                CaseTypeID == o.CaseTypeID &&
                DeliveryDate == o.DeliveryDate &&
                State == o.State &&
                Status == o.Status &&
                IsRead == o.IsRead &&
                Version == o.Version && 
                IsHidden == o.IsHidden)
            {
                if (Href != null &&
                    o.Href != null)
                    return CompareUrls(Href, o.Href);
                else if
                    (Href == o.Href &&
                     HasSmileDesign == o.HasSmileDesign &&
                     SmileDesignBefore == o.SmileDesignBefore &&
                     SmileDesignAfter == o.SmileDesignAfter &&
                     TreatmentReview.Id == o.TreatmentReview.Id &&
                     TreatmentSimulation.Id == o.TreatmentSimulation.Id &&
                    Comments.SequenceEqual(o.Comments))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the absolute URIs with safe unescaping and ignoring case, so addresses that
        /// differ only in letter case count as the same.
        /// </summary>
        private bool CompareUrls(Uri u0, Uri u1)
        {
            return Uri.Compare(u0, u1, UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

    }
}
