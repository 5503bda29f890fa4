/// <summary>
/// Enums for the API's target environment and its error codes.
/// </summary>
public enum ApiEnv
{
    STAGING,
    PROD,
    CUSTOM,
    LOCAL
}

public enum ApiErrorCode
{
    OK,
    UNSPECIFIED_ERROR,
    MISSING_KEYS,
    FORCE_DOWNLOAD,
    INVALID_CREDENTIALS,

    /// <summary>
    /// The entries above take 0 to 4 implicitly, and the referral and unlock errors start at 104.
    /// </summary>
    REFERRAL_CODE_ALREADY_SET=104,
    INVALID_REFERRAL_CODE=105,
    OWN_REFERRAL_CODE=106,
    NO_REFERRAL_TOKENS_AVAILABLE=107,
    CHARACTER_ALREADY_UNLOCKED=108,
    GODSON_REFERRAL_CODE=109,
    NOT_ENOUGH_SKILL_POINTS_AVAILABLE=110,
}
