/*
 * Runs an ASP.NET page that obtains OAuth 2.0 authorization and then calls a JSON REST API with
 * the resulting access token. One static WebServerClient, built once in the static constructor,
 * handles the authorization redirect, the callback and token refresh. Each user's authorization
 * state is kept in session under one key, and is read and written through the Authorization
 * property. Page_Load takes in an authorization response on a fresh load, stores it and redirects,
 * then shows the token details. Each API button builds a WebClient through GetWebClient, which
 * adds a Bearer header when authorization exists, and sends failures to HandleError.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetOpenAuth.OAuth2;
using System.Net;
using System.IO;

namespace OAuthClient
{
	public partial class SampleClient : System.Web.UI.Page
	{
		/// <summary>
		/// The OAuth 2.0 client used to obtain and refresh authorization.
		/// </summary>
		private static readonly WebServerClient Client;

		/// <summary>
		/// The authorization server's description.
		/// </summary>
		private static AuthorizationServerDescription authServerDescription;

		/// <summary>
		/// Client credentials, assigned only in the static constructor and passed to the
		/// WebServerClient.
		/// </summary>
		private static string clientID;

		private static string clientSecret;

		/// <summary>
		/// Initializes static members of the SampleClient page.
		/// </summary>
		static SampleClient()
		{
			authServerDescription = new AuthorizationServerDescription
			{
				TokenEndpoint = new Uri("http://auth.sample-provider.example/OAuth/Token"),
				AuthorizationEndpoint = new Uri("http://auth.sample-provider.example/OAuth/Authorize"),
			};
			clientID = "sampleconsumer";
			clientSecret = "samplesecret";
			// Client is readonly, so it can only be assigned here, and it must come after the
			// description and credentials it is built from.
			Client = new WebServerClient(authServerDescription, clientID, clientSecret);
		}

		/// <summary>
		/// Gets or sets the current authorization for the logged in user.
		/// </summary>
		/// <value>The authorization.</value>
		private static IAuthorizationState Authorization
		{
			get
			{
				// A missing session entry casts to null, which every caller treats as not yet
				// authorized.
				return (IAuthorizationState)HttpContext.Current.Session["Authorization"];
			}

			set
			{
				HttpContext.Current.Session["Authorization"] = value;
			}
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			// Only a fresh request can be the server's callback, so button postbacks skip this
			// step; a null result means nothing is stored.
			if (!this.IsPostBack)
			{
				var authorization = Client.ProcessUserAuthorization();
				if (authorization != null)
				{
					// The redirect ends the current response, so the display code below runs on
					// the follow-up request.
					Authorization = authorization;

					// Force a new request to clear the address bar of the ugly request payload.
					Response.Redirect(Request.Path);
				}
			}

			if (Authorization != null)
			{
				var checkboxItems = this.scopeList.Items.OfType<ListItem>();
				// This only ticks boxes whose value is among the granted scopes and never unticks
				// any.
				foreach (var checkbox in checkboxItems.Where(li => Authorization.Scope.Contains(li.Value)))
				{
					checkbox.Selected = true;
				}

				this.authorizationLabel.Text = "Authorization received!";
				lbToken.Text = "Access Token : " + HttpUtility.HtmlEncode(Authorization.AccessToken);
				lbRefreshToken.Text = "Refresh Token : " + HttpUtility.HtmlEncode(Authorization.RefreshToken);

				if (Authorization.AccessTokenExpirationUtc != null)
				{
					// For example, an expiry 90 seconds ahead gives timeLeft of 90 and shows
					// "expires in 90 seconds"; a past expiry is negative and takes the expired
					// branch.
					TimeSpan timeLeft = Authorization.AccessTokenExpirationUtc.Value - DateTime.UtcNow;
					if (timeLeft.TotalSeconds >= 0)
						this.authorizationLabel.Text += string.Format(CultureInfo.CurrentCulture, "  (access token expires in {0} seconds)", Math.Round(timeLeft.TotalSeconds, 1));
					else
						this.authorizationLabel.Text += " (access token expired !)";
				}
			}

			// These buttons are only useful once an authorization has been received.
			getUsers.Enabled = Authorization != null;
			getUserByID.Enabled = Authorization != null;
		}

		private void HandleError(WebException webex)
		{
			HttpWebResponse response = webex.Response as HttpWebResponse;
			// A WebException with no HTTP response, such as a failed connection, has a null
			// Response, so its message is shown in place of a status description.
			lbResult.Text = HttpUtility.HtmlEncode(response != null ? response.StatusDescription : webex.Message);
		}

		protected void getAuthorizationButton_Click(object sender, EventArgs e)
		{
			// Call Request per selection
			string[] scopes = (from item in scopeList.Items.OfType<ListItem>() where item.Selected select item.Value).ToArray();
			// Sends the browser to the authorization endpoint with the ticked scopes; the server's
			// redirect back is handled in Page_Load.
			Client.RequestUserAuthorization(scopes);
		}

		private WebClient GetWebClient()
		{
			// A new WebClient for each call keeps one request's headers out of the next.
			WebClient client = new WebClient();
			client.Headers["Accept"] = "application/json";
			client.Headers["Content-Type"] = "application/json";
			client.Headers["Accept-Charset"] = "UTF-8";
			// Without authorization no Authorization header is added, and the request goes out
			// with no token.
			if (Authorization != null)
				client.Headers["Authorization"] = "Bearer " + Authorization.AccessToken;
			return client;
		}

		protected void getUsers_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				var result = client.DownloadString("http://api.sample-provider.example/v1/RegisteredUsers");
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void newUser_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				string url = "http://api.sample-provider.example/v1/RegisteredUsers";
				// Do something with the protected resource
				Random rnd = new Random();
				// rnd.Next(10000) yields 0 to 9999, so the login becomes something like
				// testlgn4821 and differs from call to call.
				string newUser = "{\"FirstName\":\"Test first name\",\"GroupID\":3,\"LastName\":\"Test last name\",\"Login\":\"testlgn" + rnd.Next(10000).ToString() + "\",\"Password\":\"passwoooo\",\"WeeklyRatePlanID\":3}";
				var result = client.UploadString(url, "POST", newUser);
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void getUserByID_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				// The typed ID is placed in the path exactly as entered.
				string url = string.Format("http://api.sample-provider.example/v1/RegisteredUsers/{0}/", tbCustomerID.Text);
				var result = client.DownloadString(url);
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void btRefresh_Click(object sender, EventArgs e)
		{
			// With nothing in session there is no refresh token to use.
			if (Authorization == null)
				return;
			// The refresh works on the session's authorization object, and the lines below read
			// its expiry back from that same object.
			Client.RefreshAuthorization(Authorization, TimeSpan.FromHours(24));
			this.authorizationLabel.Text = "Authorization refreshed !";
			if (Authorization.AccessTokenExpirationUtc != null)
			{
				TimeSpan timeLeft = Authorization.AccessTokenExpirationUtc.Value - DateTime.UtcNow;
				// There is no expired branch here, so an expiry in the past prints as a negative
				// number of seconds.
				this.authorizationLabel.Text += string.Format(CultureInfo.CurrentCulture, "  (access token expires in {0} seconds)", Math.Round(timeLeft.TotalSeconds, 1));
			}
		}

		protected void deleteUserByID_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				string url = string.Format("http://api.sample-provider.example/v1/RegisteredUsers/{0}/", tbCustomerIDtoDel.Text);
				// Do something with the protected resource
				var result = client.UploadString(url, "DELETE", "");
				// An empty response body is taken as a successful delete.
				if (result == "")
					this.lbResult.Text = "Deleted !";
				else
					this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void updateUserByID_Click(object sender, EventArgs e)
		{
			// Do something with the protected resource
			WebClient client = GetWebClient();
			try
			{
				string url = string.Format("http://api.sample-provider.example/v1/RegisteredUsers/{0}/", tbCustomerIDtoUpdate.Text);
				Random rnd = new Random();
				// The PUT body changes the names and also draws a new random login.
				string newUser = "{\"FirstName\":\"New name\",\"GroupID\":3,\"LastName\":\"New last name\",\"Login\":\"testlgn" + rnd.Next(10000).ToString() + "\",\"Password\":\"passwoooo\",\"WeeklyRatePlanID\":3}";
				var result = client.UploadString(url, "PUT", newUser);
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void getGroups_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				// Lists groups, and shows the raw JSON encoded for the label.
				var result = client.DownloadString("http://api.sample-provider.example/v1/Groups");
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}
		}

		protected void getWRP_Click(object sender, EventArgs e)
		{
			WebClient client = GetWebClient();
			try
			{
				// Lists weekly rate plans; errors take the same HandleError path as the other
				// calls.
				var result = client.DownloadString("http://api.sample-provider.example/v1/WeeklyRatePlans");
				this.lbResult.Text = HttpUtility.HtmlEncode(result);
			}
			catch (WebException webex)
			{
				HandleError(webex);
			}

		}
	}
}
