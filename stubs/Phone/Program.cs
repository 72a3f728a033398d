// The device stand-in: starts the app as the phone does and plays a script of user actions.
//   dotnet run --project stubs/Phone -- SCRIPT
using System;
using System.IO;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Phone SCRIPT");
                return 2;
            }
            return new Device(Console.Out).Run(File.ReadAllLines(args[0]));
        }
    }
}
