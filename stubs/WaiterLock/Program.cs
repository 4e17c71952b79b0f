// The stand-in reader as a program: plugs in at the port name given (default /dev/ttyACM0) and takes
// one command a line from standard input until its end, which unplugs it:
//   enq1 <9 hex bytes>   the frame that answers "1"
//   enq9 <9 hex bytes>   the frame that answers "9"
//   read <text>          sends <text> CR LF, as the reader does in Standard mode
using System;

namespace WaiterLock
{
    static class Program
    {
        static int Main(string[] args)
        {
            using (var reader = new WaiterLockReader(args.Length > 0 ? args[0] : "/dev/ttyACM0"))
            {
                reader.Plug();
                Console.WriteLine("Waiter Lock plugged in at " + reader.PortName + "; end of input unplugs it.");
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    string[] command = line.Trim().Split(new[] { ' ' }, 2);
                    string argument = command.Length > 1 ? command[1] : "";
                    try
                    {
                        switch (command[0])
                        {
                            case "enq1": reader.Enq1 = WaiterLockReader.ParseFrame(argument); break;
                            case "enq9": reader.Enq9 = WaiterLockReader.ParseFrame(argument); break;
                            case "read": reader.Send(argument); break;
                            case "": break;
                            default: Console.Error.WriteLine("Unknown command: " + command[0]); break;
                        }
                    }
                    catch (FormatException ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
            Console.WriteLine("Waiter Lock unplugged.");
            return 0;
        }
    }
}
