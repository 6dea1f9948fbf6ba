/*
 * HTTP verbs for the REST client, numbered GET 0 through PUT 4.
 */
namespace RESTClient
{
    public enum Method
    {
        GET,
        POST,
        PATCH,
        DELETE,
        PUT
    }
}
