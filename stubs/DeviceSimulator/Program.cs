// Starts a stand-in for a payment terminal, so the driver and the example can run without the
// device: dotnet run --project stubs/DeviceSimulator -- lan300 PORT [CARDNUMBER]
using System;

namespace DeviceSimulator
{
    public static class Program
    {
        public const string DEFAULT_CARD = "4111111111111111";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || args[0] != "lan300" || !Int32.TryParse(args[1], out port))
            {
                Console.Error.WriteLine("usage: DeviceSimulator lan300 PORT [CARDNUMBER]");
                return 2;
            }
            string card = args.Length > 2 ? args[2] : DEFAULT_CARD;

            Lan300Simulator lan300 = new Lan300Simulator(port, card);
            lan300.Print += Console.WriteLine;
            lan300.Start();
            Console.WriteLine("LAN300 stand-in on 127.0.0.1:{0}, card {1}; each line typed is sent as an event body", port, card);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    lan300.SendEvent(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("not sent: " + e.Message);
                }
            }
            // without a console to read, it runs until it is stopped
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
