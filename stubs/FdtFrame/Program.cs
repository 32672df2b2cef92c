// Stand-in for the frame program: reads commands from standard input, one per line.
using System;
using System.IO;

namespace FdtFrame
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string stateFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device.state");
            var frame = new Frame(stateFile);
            Console.WriteLine($"{Frame.BusinessObjectProgId} ready as {Frame.SystemTag}; device state from {stateFile}");
            frame.Run(Console.In, Console.Out);
            return 0;
        }
    }
}
