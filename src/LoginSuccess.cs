/*
 * Declares the login-success callback, which receives a Common Response object.
 */
using Common;

namespace lanrinia
{
    public delegate void LoginSuccess(Response resp);
}
