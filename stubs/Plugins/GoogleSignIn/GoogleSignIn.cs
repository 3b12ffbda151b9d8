// Stand-in for the Google Sign-In plug-in (namespace Google): there is no Google account, so silent and
// interactive sign-in both end in a faulted task carrying a SignInException.
using System;
using System.Threading.Tasks;

namespace Google
{
	public class GoogleSignInConfiguration
	{
		public string WebClientId;
		public bool UseGameSignIn;
		public bool RequestIdToken;
		public bool RequestEmail;
		public bool RequestAuthCode;
		public bool RequestProfile;
	}

	public class GoogleSignInUser
	{
		public string IdToken { get; set; }
		public string UserId { get; set; }
		public string Email { get; set; }
	}

	public class GoogleSignIn
	{
		public class SignInException : Exception
		{
			public SignInException(string message) : base(message) { }
		}

		public static GoogleSignInConfiguration Configuration { get; set; }
		public static readonly GoogleSignIn DefaultInstance = new GoogleSignIn();

		public void EnableDebugLogging(bool flag) { }
		public Task<GoogleSignInUser> SignIn() { return Fail(); }
		public Task<GoogleSignInUser> SignInSilently() { return Fail(); }
		public void SignOut() { }

		static Task<GoogleSignInUser> Fail() { return Task.FromException<GoogleSignInUser>(new SignInException("No Google account signed in")); }
	}
}
