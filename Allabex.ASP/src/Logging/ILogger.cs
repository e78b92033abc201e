/*
 * Logging contract that takes a text message at three levels.
 */
namespace Allabex.ASP.Logging
{
    public interface ILogger
    {
        void LogInfo(string text);

        void LogWarning(string text);

        void LogError(string text);
    }
}
