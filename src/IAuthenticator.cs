namespace Torvonix.Core.PageObjects
{
    /// <summary>
    /// User authenticator
    /// </summary>
    public interface IAuthenticator
    {
        /// <summary>
        /// The authenticate but don't wait for authentication to happen, returning before page load.
        /// </summary>
        void Authenticate();

        /// <summary>
        /// The authenticate but don't wait for authentication to happen, returning before page load.
        /// </summary>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        void AuthenticateWithDifferentCredentials(string username, string password);

        /// <summary>
        /// Gets a value indicating whether the user is authenticated.
        /// </summary>
        bool IsAuthenticated { get; }
    }
}
