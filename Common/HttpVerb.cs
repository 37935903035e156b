namespace Common
{
    public enum HttpVerb
    {
        GET,
        POST,
        PUT
    }
}
