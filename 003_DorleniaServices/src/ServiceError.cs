/*
 * Shared constant error message strings, used so callers compare one fixed text.
 */
namespace Dorlenia.Services
{
    public static class ServiceError
    {
        public const string FILE_NOT_FOUND = "file not found";
        public const string CANCELLATION_REQUESTED = "cancellation requested";
        /// <summary>
        /// Casing differs between these messages, so exact string comparisons must use the
        /// constants.
        /// </summary>
        public const string NO_USER_FOUND = "No user found";
        public const string WRONG_CREDENTIAL = "Wrong credential";
        public const string MISSING_PERMISSIONS = "Access denied";
    }
}
