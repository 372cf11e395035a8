// Stand-in for the phone: the console. It starts Dash as Android would, shows its screen as text and takes the
// user's typed lines (see AndroidPhone.InputHelp); what the app hands to the phone is printed as it happens.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            if (Array.Exists(args, a => a == "-h" || a == "--help"))
            {
                Console.WriteLine(HostOptions.Usage);
                Console.WriteLine(AndroidPhone.InputHelp);
                return 0;
            }
            AndroidPhone phone;
            try
            {
                phone = AndroidPhone.Start(args, line => Console.WriteLine(line));
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            Console.WriteLine("Dash is running on the phone; its data folder is " + phone.DataDirectory + ". Type `help` for the input lines.");
            Console.WriteLine(phone.Screen());
            while (true)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null || line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase) || line.Trim().Equals("exit", StringComparison.OrdinalIgnoreCase))
                    return 0;
                Console.WriteLine(phone.Do(line));
            }
        }
    }
}
