#region Using Statements
using System;
#endregion

namespace WPPXNA
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            // Errors escaping the game loop are written to the error log, and the log is closed
            // before the game is disposed.
            using (WPP game = new WPP())
            {
                try
                {
                    game.Run();
                }
                catch (Exception e)
                {
                    String errStr = "Outside Exception Catch:  ";
                    errStr += e.Message;
                    game.logErrorWriteEvent(errStr, e);
                }
                game.CloseErrorLog();
            }
        }
    }
}
