/*
 * Runs the InitData dialog with the connection text and the script file's contents. The argument
 * "update" sets the third constructor argument, and the dialog result is printed.
 */
using System;
using System.IO;
using DBInitLib;

namespace InitDemo
{
    static class Program
    {
        //InitDemo.exe CONNECT_TEXT SCRIPT_FILE [update]
        [STAThread]
        static void Main(string[] args)
        {
            string script = File.ReadAllText(args[1]);
            InitData form = new InitData(args[0], script, args.Length > 2 && args[2] == "update");
            Console.WriteLine(form.ShowDialog());
        }
    }
}
