using System;

namespace BriroVan.Helpers
{
    /// <summary>
    /// Registro degli errori dell'app.
    /// </summary>
    public static class LogApp
    {
        /// <summary>
        /// Writes the exception to the console log, with the place it was caught when given.
        /// </summary>
        public static void CallwsLog(Exception e, string where = null)
        {
            Console.WriteLine("LogApp " + (where ?? "") + ": " + e);
        }
    }
}
