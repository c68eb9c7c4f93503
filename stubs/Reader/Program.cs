// Stands in for the reader device: runs the simulated reader on 127.0.0.1:$READER_PORT until Enter or end of input.
namespace Reader
{
    using System;
    using System.IO;

    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("READER_PORT"), out var p) ? p : 7878;
            string data = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "reader.json");
            using (var reader = new SimulatedReader(data, port))
            {
                reader.Start();
                Console.WriteLine("Simulated reader listening on 127.0.0.1:" + reader.Port + " (type sp/dp to press the trigger)");
                string line;
                while ((line = Console.ReadLine()) != null && line != "")
                {
                    if (line == "sp" || line == "dp") reader.PressTrigger(line == "dp");
                }
            }
        }
    }
}
