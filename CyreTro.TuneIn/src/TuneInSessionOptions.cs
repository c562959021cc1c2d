/*
 * Carries the base address and application token used to set up a TuneIn session. The address
 * defaults to the shared kBaseUri but can be replaced per instance.
 */
namespace CyreTro.TuneIn
{
	/// <summary>
	/// Options for a TuneIn session.
	/// </summary>
	public class TuneInSessionOptions
	{
	    /// <summary>
	    /// A public static field that is not readonly, so changing it alters the default for every
	    /// options object created afterwards.
	    /// </summary>
	    public static string kBaseUri = "https://opml.radiotime.com";

		/// <summary>
		/// Initializes a new instance of the <see cref="TuneInSessionOptions"/> class.
		/// </summary>
		/// <param name="aApplicationToken">The application token.</param>
		public TuneInSessionOptions(string aApplicationToken)
		{
			BaseUri = kBaseUri;
			ApplicationToken = aApplicationToken;
		}

		/// <summary>
		/// Gets or sets the base URI.
		/// </summary>
		/// <value>
		/// The base URI.
		/// </value>
		public string BaseUri { get; set; }

		/// <summary>
		/// Gets or sets the application token.
		/// </summary>
		/// <value>
		/// The application token.
		/// </value>
		public string ApplicationToken { get; set; }
	}
}
