/*
 * Implements ILogger by writing each message to the console, prefixed "I: ", "E: " or "W: " by
 * severity.
 */
using System;
namespace almedor.wamp
{

    public class ConsoleLogger : ILogger
    {
        public void Log(String msg)
        {
            Console.WriteLine("I: " + msg);
        }

        public void LogError(String msg)
        {
            Console.WriteLine("E: " + msg);
        }

        public void LogWarning(String msg)
        {
            Console.WriteLine("W: " + msg);
        }
    }
}
