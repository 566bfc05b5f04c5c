using Gurock.SmartInspect;

namespace Dallerel.EltarelLoggerCore
{
    /// <summary>
    /// Hands out the named logging sessions the controllers write to.
    /// </summary>
    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        public Session GetSmartSession(string name)
        {
            return new Session(name);
        }
    }
}
