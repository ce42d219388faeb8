/*
 * Immutable, serializable record of one file attached to a case, stamped with its UTC creation
 * time. Three constructors cover an attachment with a known location, a new local image whose id
 * and file name are generated, and a known attachment without a location. == and != go through the
 * typed Equals, which checks the same fields that GetHashCode combines, while CompareTo orders by
 * creation time alone.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models
{
    /// <summary>
    /// Value type; Timestamp is excluded from equality and the hash but used in ordering.
    /// </summary>
    [Serializable]
    public struct AttachmentInfo : IComparable<AttachmentInfo>, IEquatable<AttachmentInfo>
    {
        public readonly string AttachmentId;
        public readonly AttachmentType AttachmentType;
        public readonly Uri Href;
        public readonly string Hash;
        public readonly string FileName;
        public readonly string CaseId;
        /// <summary>
        /// Set from DateTime.UtcNow in each declared constructor, so instances built from identical
        /// arguments are equal yet still ordered by when they were created.
        /// </summary>
        public readonly DateTime Timestamp;

        public AttachmentInfo(string attachmentId, AttachmentType attachmentType, Uri href, string hash,
            string fileName, string caseId)
        {
            Timestamp = DateTime.UtcNow;
            AttachmentId = attachmentId;
            AttachmentType = attachmentType;
            Href = href;
            Hash = hash;
            FileName = fileName;
            CaseId = caseId;
        }

        /// <summary>
        /// Generates a new GUID string as AttachmentId and builds FileName from it: Jpeg gives
        /// "&lt;guid&gt;.jpg", Png gives "&lt;guid&gt;.png", and any other ImageType gives the bare
        /// GUID.
        /// </summary>
        public AttachmentInfo(string caseId, string hash, AttachmentType attachmentType, ImageType imageType)
        {
            Timestamp = DateTime.UtcNow;
            Href = null;
            AttachmentId = Guid.NewGuid().ToString();
            Hash = hash;
            CaseId = caseId;
            AttachmentType = attachmentType;
            FileName = AttachmentId ?? "";

            switch (imageType)
            {
                case ImageType.Jpeg:
                    FileName += ".jpg";
                    break;
                case ImageType.Png:
                    FileName += ".png";
                    break;
            }
        }

        public AttachmentInfo(string attachmentId, AttachmentType attachmentType, string hash, string fileName, string caseId) 
        {
            Timestamp = DateTime.UtcNow;
            AttachmentId = attachmentId;
            AttachmentType = attachmentType;
            Hash = hash;
            FileName = fileName;
            CaseId = caseId;
            Href = null;
        }

        public static bool operator ==(AttachmentInfo left, AttachmentInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(AttachmentInfo left, AttachmentInfo right)
        {
            return !(left.Equals(right));
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            return Equals((AttachmentInfo)obj);
        }

        public bool Equals(AttachmentInfo other)
        {
            // Href is compared as an absolute URI ignoring letter case, so links that differ only
            // in case count as equal. The string fields use ordinal, case-sensitive ==.
            return AttachmentId == other.AttachmentId &&
                AttachmentType == other.AttachmentType &&
                Uri.Compare(Href, other.Href, UriComponents.AbsoluteUri, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0 &&
                Hash == other.Hash &&
                FileName == other.FileName &&
                CaseId == other.CaseId;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the running 17/23 multiply-and-add wrap on overflow instead of
                // throwing. A null Href contributes 0.
                int hash = 17;
                hash = hash * 23 + AttachmentId.GetHashCode();
                hash = hash * 23 + AttachmentType.GetHashCode();
                hash = hash * 23 + (Href?.GetHashCode() ?? 0);
                hash = hash * 23 + Hash.GetHashCode();
                hash = hash * 23 + FileName.GetHashCode();
                hash = hash * 23 + CaseId.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Sorting puts older attachments first. Two instances from the same tick compare as 0 even
        /// when their other fields differ.
        /// </summary>
        public int CompareTo(AttachmentInfo other)
        {
            return Timestamp.CompareTo(other.Timestamp);
        }
    }
}
