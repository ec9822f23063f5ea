// Stand-in for DotNetOpenAuth's OAuth 2.0 client library, which no registry here serves:
// only the members that SampleClient.aspx.cs uses, doing the authorization code grant for real.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace DotNetOpenAuth.OAuth2
{
	public class AuthorizationServerDescription
	{
		public Uri TokenEndpoint { get; set; }

		public Uri AuthorizationEndpoint { get; set; }
	}

	public interface IAuthorizationState
	{
		HashSet<string> Scope { get; }

		string AccessToken { get; set; }

		string RefreshToken { get; set; }

		DateTime? AccessTokenExpirationUtc { get; set; }
	}

	[Serializable]
	public class AuthorizationState : IAuthorizationState
	{
		public HashSet<string> Scope { get; } = new HashSet<string>();

		public string AccessToken { get; set; }

		public string RefreshToken { get; set; }

		public DateTime? AccessTokenExpirationUtc { get; set; }
	}

	public class WebServerClient
	{
		private readonly AuthorizationServerDescription server;

		private readonly string clientIdentifier;

		private readonly string clientSecret;

		public WebServerClient(AuthorizationServerDescription server, string clientIdentifier, string clientSecret)
		{
			this.server = server;
			this.clientIdentifier = clientIdentifier;
			this.clientSecret = clientSecret;
		}

		private static string RedirectUri
		{
			get { return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Path); }
		}

		public void RequestUserAuthorization(IEnumerable<string> scope)
		{
			// This stub sends no state parameter and sets no cookie, and ProcessUserAuthorization
			// accepts any code it receives. DotNetOpenAuth, by default, puts a random value in
			// both the state parameter and a cookie, and compares the two when the authorization
			// code comes back.
			HttpContext.Current.Response.Redirect(this.server.AuthorizationEndpoint.AbsoluteUri
				+ "?response_type=code&client_id=" + Uri.EscapeDataString(this.clientIdentifier)
				+ "&redirect_uri=" + Uri.EscapeDataString(RedirectUri)
				+ "&scope=" + Uri.EscapeDataString(string.Join(" ", scope)));
		}

		public IAuthorizationState ProcessUserAuthorization()
		{
			string code = HttpContext.Current.Request.QueryString["code"];
			if (code == null)
			{
				return null;
			}

			var authorization = new AuthorizationState();
			this.RequestToken(authorization, new NameValueCollection { { "grant_type", "authorization_code" }, { "code", code }, { "redirect_uri", RedirectUri } });
			return authorization;
		}

		public bool RefreshAuthorization(IAuthorizationState authorization, TimeSpan? skipIfUsefulLifeExceeds)
		{
			if (authorization.AccessTokenExpirationUtc - DateTime.UtcNow > skipIfUsefulLifeExceeds)
			{
				return false;
			}

			this.RequestToken(authorization, new NameValueCollection { { "grant_type", "refresh_token" }, { "refresh_token", authorization.RefreshToken } });
			return true;
		}

		private void RequestToken(IAuthorizationState authorization, NameValueCollection form)
		{
			form["client_id"] = this.clientIdentifier;
			form["client_secret"] = this.clientSecret;
			using (var client = new WebClient())
			{
				var answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(client.UploadValues(this.server.TokenEndpoint, form)));
				object value;
				authorization.AccessToken = (string)answer["access_token"];
				if (answer.TryGetValue("refresh_token", out value))
				{
					authorization.RefreshToken = (string)value;
				}

				if (answer.TryGetValue("expires_in", out value))
				{
					authorization.AccessTokenExpirationUtc = DateTime.UtcNow.AddSeconds(Convert.ToDouble(value));
				}

				if (answer.TryGetValue("scope", out value))
				{
					authorization.Scope.Clear();
					authorization.Scope.UnionWith(((string)value).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				}
			}
		}
	}
}
