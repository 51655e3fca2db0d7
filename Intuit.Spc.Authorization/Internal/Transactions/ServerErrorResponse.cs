/*
 * Holds the fields of a server error reply for data contract serialization. Each property binds to
 * the member name given in its attribute, so renaming a property does not change the name that is
 * read or written.
 */
using System.Runtime.Serialization;

namespace Intuit.Spc.Authorization.Internal.Transactions {
	//*********************************************
	//* Class: ServerErrorResponse
	//*********************************************
	[DataContract]
	class ServerErrorResponse {

		[DataMemberAttribute(Name="error")]
		// Required.
		public string Error{get;set;}

		[DataMemberAttribute(Name="error_description")]
		// Optional.
		public string ErrorDescription{get;set;}

		[DataMemberAttribute(Name="error_uri")]
		// Optional.
		public string ErrorUri{get;set;}

		[DataMemberAttribute(Name="x_error_reason")]
		// Optional.
		public string ErrorReason{get;set;}

		[DataMemberAttribute(Name="x_error_reason_detail")]
		// Optional.
		public string ErrorReasonDetail{get;set;} } }
