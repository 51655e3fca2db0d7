/*
 * The aliases map different sources' names onto one value, and counting resumes after each group.
 * NotSet is 0 and AUTH_SUCCESS is 1, and all six of its aliases are 1 too. Then
 * ErrorConditionUsernameAvailable is 2, ErrorConditionUsernameUnavailable 3,
 * HttpStatusNoInternetConnection 4, ErrCONNECTION_PROXY_AUTH_REQ 5 and AUTH_FAIL_ACCESS_DENIED 6.
 */
namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// Results of the identity-service calls. Names that mean the same result share one value. The
    /// names double as the code texts of the service's error replies (case-sensitive).
    /// </summary>
    public enum SignUpReturnCode
    {
        /// <summary>
        /// This is the default of an unset field. For example, a SignUpResponse made with its
        /// parameterless constructor holds NotSet.
        /// </summary>
        NotSet = 0,

        AUTH_SUCCESS,
        HttpStatusOk = AUTH_SUCCESS,
        Success = AUTH_SUCCESS,
        SUCCESS = AUTH_SUCCESS,
        TAX_TO_INTUIT_ID_SUCCESS = AUTH_SUCCESS,
        OperationSuccessful = AUTH_SUCCESS,
        UP_SUCCESSS = AUTH_SUCCESS,

        ErrorConditionUsernameAvailable,
        CHECK_INTUIT_USER_AVAIL_IS_AVAILABLE = ErrorConditionUsernameAvailable,
        /// <summary>
        /// OperationUnsuccessful shares value 2 with ErrorConditionUsernameAvailable.
        /// </summary>
        OperationUnsuccessful = ErrorConditionUsernameAvailable,

        ErrorConditionUsernameUnavailable,
        ErrUSERNAME_UNAVAILABLE = ErrorConditionUsernameUnavailable,

        HttpStatusNoInternetConnection,
        ErrCONNECTION_NA = HttpStatusNoInternetConnection,
        NoInternet = HttpStatusNoInternetConnection,

        ErrCONNECTION_PROXY_AUTH_REQ,
        ProxyServerError = ErrCONNECTION_PROXY_AUTH_REQ,
        GENERAL_PROXY_ERROR = ErrCONNECTION_PROXY_AUTH_REQ,

        /// <summary>
        /// From here on no name has an alias, and each value is one more than the one before.
        /// Inserting a member shifts every later number, and with it any integer already stored or
        /// exchanged.
        /// </summary>
        AUTH_FAIL_ACCESS_DENIED,
        AUTH_FAIL_EMAIL_AUTH_FAILED,
        AUTH_FAIL_INVALID_APP,
        AUTH_FAIL_NOT_ON_NETWORK,
        AUTH_FAIL_INVALID_RESPONSE,
        AUTH_FAIL_CAN_NOT_RESOLVE_HOST,
        AUTH_FAIL_CONNECTION_TIMEDOUT,

        ErrorConditionMissingUserId,
        ErrorConditionInvalidHttpResponse,
        ErrorConditionMissingPassword,
        ErrorConditionProcessingResponse,
        LocalErrorUnknown,
        NetworkErrorConnectionTimeout,
        NetworkErrorServerNotFound,
        UnknownResponseCode,

        ErrPASSWORD_INVALID,
        ErrPASSWORD_VALIDATIONFAILED,
        ErrUSERNAME_VALIDATIONFAILED,
        Failure,
        UserCancelled,
        InvalidData,
        ServiceError,
        NoResult,
        INVALID_USER,
        INVALID_INPUTS,
        NO_MATCH,
        UD_SUCCESSS,
        ENTITLEMENT_DENIED_CRYPTO,
        SERVICE_NOT_BOUND,
        NOT_ENTITLED_TO_APPLICATION
    }
}
