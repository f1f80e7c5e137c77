using System;

namespace MSFS
{
    /// <summary>
    /// Reports to the console, as the rest of the code does.
    /// </summary>
    public static class Debug
    {
        public static void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
