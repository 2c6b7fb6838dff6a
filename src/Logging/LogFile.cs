/*
 * Declares a static WriteToLog method that takes one line of text.
 */
namespace Logging
{
    class LogFile
    {
        public static void WriteToLog(string logLine)
        {
        }
    }
}
