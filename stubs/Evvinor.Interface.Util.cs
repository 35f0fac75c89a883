// Stand-in for the framework library Evvinor.Interface.Util: the plugin logger. It writes each line
// to the trace output, as THNRLogger does.
using Evvinor.Common.Util;

namespace Evvinor.Interface.Util
{
    public static class EvvinorLogger
    {
        public static void Log(string message)
        {
            THNRLogger.Log(message);
        }

        public static void OutputDebugString(string message)
        {
            THNRLogger.OutputDebugString(message);
        }
    }
}
