/*
 * Two exceptions with fixed messages, for network calls made without a logged-in user or without a
 * readable user session.
 */
using System;

namespace HyperionApi.Network.Exceptions{
    public class UserNotLoggedException : Exception{
        public UserNotLoggedException() : base("Hyperion:Network: user not logged in"){}
    }

    public class UserSessionException : Exception{
        public UserSessionException() : base("Hyperion:Network: cannot get the user's session"){}
    }
}
