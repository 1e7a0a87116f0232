// Starts a stand-in for a payment terminal, so the driver and the example can run without the
// device:
//   dotnet run --project stubs/DeviceSimulator -- lan300 PORT [CARDNUMBER]
//   dotnet run --project stubs/DeviceSimulator -- upt PORT [CARDNUMBER] [--timeout-reads=N] [--drop-next-reply]
using System;
using System.Threading;

namespace DeviceSimulator
{
    public static class Program
    {
        public const string DEFAULT_CARD = "4111111111111111";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || (args[0] != "lan300" && args[0] != "upt") || !Int32.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: DeviceSimulator lan300 PORT [CARDNUMBER]");
                Console.Error.WriteLine("       DeviceSimulator upt PORT [CARDNUMBER] [--timeout-reads=N] [--drop-next-reply]");
                return 2;
            }
            string card = args.Length > 2 && !args[2].StartsWith("--") ? args[2] : DEFAULT_CARD;

            Action<string> send;
            if (args[0] == "lan300")
            {
                Lan300Simulator lan300 = new Lan300Simulator(port, card);
                lan300.Print += Console.WriteLine;
                lan300.Start();
                send = lan300.SendEvent;
                Console.WriteLine("LAN300 stand-in on 127.0.0.1:{0}, card {1}; each line typed is sent as an event body", port, card);
            }
            else
            {
                UptSimulator upt = new UptSimulator(port, card);
                foreach (string option in args)
                {
                    if (option.StartsWith("--timeout-reads="))
                        upt.TimeoutReads = Int32.Parse(option.Substring("--timeout-reads=".Length));
                    else if (option == "--drop-next-reply")
                        upt.DropNextTransactionReply = true;
                }
                upt.Print += Console.WriteLine;
                upt.Start();
                send = upt.Send;
                Console.WriteLine("UPT stand-in on 127.0.0.1:{0}, card {1}; each line typed is sent as a message, e.g. 'Display Hello'", port, card);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    send(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("not sent: " + e.Message);
                }
            }
            // without a console to read, it runs until it is stopped
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
