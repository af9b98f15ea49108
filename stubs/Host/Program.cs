// The program's start here: the phone stand-in runs TalviTix and reads commands from the
// standard input until it ends.
using System;

namespace TalviTix.Host
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone().Start();
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                Console.WriteLine($"> {line}");
                if (!phone.Do(line))
                    Console.WriteLine("(commands: N, N text, back, menu, or a dialog's button text)");
                Console.WriteLine(phone.Screen());
            }
            phone.Stop();
        }
    }
}
