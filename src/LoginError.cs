/*
 * Declares the login-failure callback, carrying an HTTP status code and a message.
 */
using System.Net;

namespace lanrinia
{
    public delegate void LoginError(HttpStatusCode status, string msg);
}
