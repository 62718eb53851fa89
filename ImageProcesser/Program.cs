/*
 * Entry point: keeps the first command-line argument, loads plugins, then runs the main form.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace ImageProcesser
{
    static class Program
    {
        /// <summary>
        /// Stays empty when no argument is given; extra arguments are ignored.
        /// </summary>
        public static string CommandLineFileName = "";

        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if(args.Count() >= 1)
            {
                CommandLineFileName = args[0];
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Plugins load before the form is built.
            AppInstance.Initialize();
            Application.Run(new ImageProcessorForm());
        }
    }
}
