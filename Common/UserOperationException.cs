using System;

namespace Common
{
    /// <summary>
    /// A business rule refused what the user asked for; the message is shown to the user.
    /// </summary>
    public class UserOperationException : Exception
    {
        public UserOperationException(string message) : base(message)
        {
        }
    }
}
