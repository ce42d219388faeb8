/*
 * Serializable comment delivery states; Unknown is zero, so it is the default.
 */
using System;

namespace LanlaZa.Mobile.Managers.Models.Comments
{
	[Serializable]
	public enum CommentState
	{
		Unknown,
		Sending,
        NotSent,
		Sent
	}
}
