/*
 * Attachment kinds with explicit values; Unknown is zero, so it is the default for any
 * uninitialized field.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models
{
    [Serializable]
    public enum AttachmentType
    {
        Unknown = 0,
        Thumbnail = 1,
        Attachment = 2,
        SmileDesign = 3
    }
}
