// Stands in for the phone's screen and touch: plays the app from commands on stdin and prints what the phone shows.
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone();
            Console.Write(phone.Start());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                if (line == "quit" || line == "exit")
                    break;
                Console.WriteLine("> " + line);
                Console.Write(phone.Execute(line));
            }
            return 0;
        }
    }
}
