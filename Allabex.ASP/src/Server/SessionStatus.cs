namespace Allabex.ASP.Server
{
    /// <summary>
    /// Состояние сессии.
    /// </summary>
    public enum SessionStatus
    {
        /// <summary>
        /// Only Valid means the session is in use; Expired and Closed mark ended sessions.
        /// </summary>
        Valid = 0,
        Expired = 1,
        Closed = 2,
    }   
}
