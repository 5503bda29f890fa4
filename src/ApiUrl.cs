/// <summary>
/// Base address constants for the production, staging and local API servers.
/// </summary>
public static class ApiUrl
{
    public const string PROD = "https://api.runnergame.example";
    public const string STAGING = "https://staging.runnergame.example";
    public const string LOCAL = "http://localhost:8000";
}
