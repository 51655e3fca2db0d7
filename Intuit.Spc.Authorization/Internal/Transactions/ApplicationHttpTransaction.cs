/*
 * Decides whether an HTTP error reply from an application call is an authorization failure, and
 * turns such replies into AuthorizationException. A reply counts as one when its status is 400,
 * 401 or 403 and its WWW-Authenticate header looks like a Bearer challenge. HandleResponse parses
 * that challenge and, for a 401 invalid-token or 403 insufficient-scope error, clears the cached
 * access token and its validity times in the shared SecureData. It then throws in every case.
 */
using System;
using System.Net;
using Intuit.Spc.Authorization.Internal.Tracing;

namespace Intuit.Spc.Authorization.Internal.Transactions {
	//*********************************************
	//* Class: ApplicationHttpTransaction
	//*********************************************
	internal class ApplicationHttpTransaction : HttpTransaction {
		public ApplicationHttpTransaction(SecureData secureData) : base(secureData) { }

		/// <summary>
		/// Only a ProtocolError carries an HTTP response, so any other status returns false before
		/// the response is read.
		/// </summary>
		public static bool HasAuthorizationFailureResponse(WebException webException) {
			if (webException.Status != WebExceptionStatus.ProtocolError) {
				return false; }

			HttpWebResponse webResponse = (HttpWebResponse)webException.Response;

			if (!ApplicationHttpTransaction.IsAuthorizationFailureHttpStatusCode(webResponse.StatusCode)) {
				return false; }

			return ApplicationHttpTransaction.HasBearerTokenWwwAuthenticateHeader(webResponse.Headers); }

		public static bool HasAuthorizationFailureResponse(HttpStatusCode httpStatusCode, WebHeaderCollection responseHeaders) {
			if (!ApplicationHttpTransaction.IsAuthorizationFailureHttpStatusCode(httpStatusCode)) {
				return false; }

			return ApplicationHttpTransaction.HasBearerTokenWwwAuthenticateHeader(responseHeaders); }

		/// <summary>
		/// 400, 401 and 403 count as failures, and every other status returns false.
		/// </summary>
		private static bool IsAuthorizationFailureHttpStatusCode(HttpStatusCode httpStatusCode) {
			switch(httpStatusCode) {
				case HttpStatusCode.BadRequest:
				case HttpStatusCode.Unauthorized: 
				case HttpStatusCode.Forbidden: return true;

				default: return false; } }

		private static bool HasBearerTokenWwwAuthenticateHeader(WebHeaderCollection responseHeaders) {
			// do not localize
			string wWWAuthenticateHeader = responseHeaders["WWW-Authenticate"];

			if(String.IsNullOrEmpty(wWWAuthenticateHeader)) {
				return false; }

			// A missing or empty header has already returned false; this remaining check is a
			// format heuristic, not a full parse.
			if(WwwAuthenticateHeaderParser.IsHeaderLikelyToBeBearerTokenWwwAuthenticateFormatted(wWWAuthenticateHeader)) {
				return true; }

			return false; }

		public override void HandleResponse(Exception exception) {
			// The exception must be a WebException with an HttpWebResponse, or the casts here and
			// in the next overload fail.
			this.HandleResponse((WebException)exception); }

		public void HandleResponse(WebException webException) {
			HttpWebResponse webResponse = (HttpWebResponse)webException.Response;

			this.HandleResponse(webResponse.StatusCode, webResponse.Headers, webException); }

		public void HandleResponse(HttpStatusCode httpStatusCode, WebHeaderCollection responseHeaders) {
			this.HandleResponse(httpStatusCode, responseHeaders, null); }

		public void HandleResponse(HttpStatusCode httpStatusCode, WebHeaderCollection responseHeaders, WebException webException) {
			try {
				// Only the first challenge decides the outcome, and a non-Bearer challenge
				// produces the generic failure message.
				WwwAuthenticateHeaderData wwwAuthenticateHeader	= WwwAuthenticateHeaderParser.Parse(responseHeaders["WWW-Authenticate"]);

				if(!(wwwAuthenticateHeader.Challenges[0] is BearerChallenge)) {
					throw new AuthorizationException(FailureMessage(httpStatusCode, webException), webException); }

				BearerChallenge			bearerChallenge		= (BearerChallenge)wwwAuthenticateHeader.Challenges[0];
				AuthorizationServerError	authorizationServerError= AuthorizationServerErrorParser.Parse(bearerChallenge.Error);

				// For example, a 401 whose error maps to InvalidToken clears the three access
				// token items, so the next call starts a new authorization, while a 400
				// InvalidRequest clears nothing. Every branch then reaches the throw below.
				if(httpStatusCode == HttpStatusCode.BadRequest && authorizationServerError == AuthorizationServerError.InvalidRequest) {
					// We simply let this fall through to an error later.
					// We know that our request was bad (usually not setting something optional that we will someday set).  Nothing needs clearing.
				}
				else if(httpStatusCode == HttpStatusCode.Unauthorized && authorizationServerError == AuthorizationServerError.InvalidToken) {
					this.SecureData.AccessToken			= null;
					this.SecureData.AccessTokenValidStartDateTime	= null;
					this.SecureData.AccessTokenValidEndDateTime	= null; }
				else if(httpStatusCode == HttpStatusCode.Forbidden && authorizationServerError == AuthorizationServerError.InsufficientScope) {
					// Note:  This will cause us to go through the auth process again for a new token.
					this.SecureData.AccessToken			= null;
					this.SecureData.AccessTokenValidStartDateTime	= null;
					this.SecureData.AccessTokenValidEndDateTime	= null; }

				throw AuthorizationException.CreateServerErrorException(httpStatusCode, bearerChallenge.Error, authorizationServerError, bearerChallenge.ErrorDescription, null, null, webException); }
			catch(AuthorizationException) {
				throw; }
			catch (Exception exception) {
				CustomTraceSource.Instance.Error(exception);
				throw new AuthorizationException(FailureMessage(httpStatusCode, webException), webException); } }

		/// <summary>
		/// The overload without a WebException takes its message from the status.
		/// </summary>
		private static string FailureMessage(HttpStatusCode httpStatusCode, WebException webException) {
			// For example, Forbidden with no exception yields 'The remote server returned an
			// error: (403) Forbidden.'
			return webException != null ? webException.Message : "The remote server returned an error: (" + (int)httpStatusCode + ") " + httpStatusCode + "."; } }
}
