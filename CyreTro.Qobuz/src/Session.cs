namespace CyreTro.Qobuz
{
	/// <summary>
	/// Session encapsulates an authentication session with a service provider.
	/// </summary>
	public class Session
	{
		/// <summary>
		/// Gets or sets the session identifier.
		/// </summary>
		public string SessionId
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the user identifier.
		/// </summary>
		public string UserId
		{
			get;
			set;
		}
	}
}
