/// <summary>
/// Holds a user id paired with a full name, both set by the constructor.
/// </summary>
public struct UserInfo
{
	public string UserId;
	public string FullName;

	public UserInfo(string userId, string fullName)
	{
		UserId = userId;
		FullName = fullName;
	}
}
