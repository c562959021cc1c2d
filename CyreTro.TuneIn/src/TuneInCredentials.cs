/*
 * Holds the values a TuneIn session attaches to each request: the partner identifier, read from
 * JSON as partnerId into AccessToken, the username and password, and a fixed locale. The session
 * sets IsAuthenticated when a password is supplied.
 */
using RestSharp.Deserializers;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn
{
	/// <summary>
	/// Credentials to interact with TuneIn.
	/// </summary>
	public class TuneInCredentials : IStreamingServiceCredentials
	{
		/// <summary>
		/// Locale has no setter and always returns this value, so every request carries the same
		/// locale.
		/// </summary>
		private const string kTuneInLocale = "enGB";

		/// <summary>
		/// Initializes a new instance of the <see cref="TuneInCredentials"/> class.
		/// </summary>
		public TuneInCredentials()
		{
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is authenticated.
		/// </summary>
		public bool IsAuthenticated { get; set; } // required for IStreamingServiceCredentials

		/// <summary>
		/// Gets or sets the access token.
		/// </summary>
		[DeserializeAs(Name="partnerId")]
		public string AccessToken { get; set; } // required for IStreamingServiceCredentials

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>
		/// The username.
		/// </value>
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the locale.
		/// </summary>
		/// <value>
		/// The locale.
		/// </value>
		public string Locale { get { return kTuneInLocale; } }
	}
}
