// Stand-in for the programmer host's logger (DataIO.Logger): it writes each line to the console.
namespace DataIO.Logger
{
    using System;

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger();
        }
    }

    public class DAIOLogger
    {
        /// <summary>Prints the text as it is, braces included.</summary>
        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Info(string format, params object[] args)
        {
            Console.WriteLine(string.Format(format, args));
        }
    }
}
