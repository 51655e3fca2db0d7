namespace Intuit.Dalvevik.Quicken.Interface.App
{
    /// <summary>
    /// The kind of value a ValidateField request checks.
    /// </summary>
    public enum eValidateField
    {
        INTUIT_ID,
        PASSWORD,
        FIRST_NAME,
        LAST_NAME,
        EMAIL_ADDRESS,
        ADDRESS,
        CITY,
        STATE_PROVINCE,
        ZIP_POSTALCODE,
        PHONE_NUMBER,
        SECURITY_ANSWER
    }
}
