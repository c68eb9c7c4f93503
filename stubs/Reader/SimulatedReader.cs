// Stands in for the handheld RFID/barcode reader: a TCP server holding tags, barcodes and battery state.
// Wire format: a command is one line ending "\r", e.g. ".iv -x -o 20 -r on". The reply is CRLF lines:
// "CS: <command line>", then per tag "EP: <epc hex>", "RI: <dBm>", "RP: <percent>", "PC: <hex>", "RD: <read hex>",
// or "BC: <barcode>", "BP: 80%", "CH: charging", "US: <serial>", "AP: <firmware>", "RG: <region>",
// ending "OK:" or "ER: <code>" (004 no barcode engine, 005 no tag, 006 wrong password, 007 locked).
// Block permalock (.bp) counts blocks of one user memory word: -do and -dl in sixteens of blocks, -pk a bit a block.
// Trigger presses send "SW: single|double|released" (when -as on) and run the press's user action.
namespace Reader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.Json;
    using System.Threading;

    public class SimulatedReader : IDisposable
    {
        private class Tag
        {
            public Dictionary<string, string> Banks = new Dictionary<string, string>();
            public string Access;
            public string Kill;
            /// <summary>
            /// Fixed per tag from the data file, so every read reports the same RSSI. On a real
            /// reader, RSSI varies from read to read with distance and orientation.
            /// </summary>
            public int Rssi;
            /// <summary>
            /// One flag for the whole tag: any nonzero -lp blocks every write and permalock. An EPC
            /// Gen2 lock payload instead sets write and read protection bank by bank.
            /// </summary>
            public bool Locked;
            public HashSet<int> Permalocked = new HashSet<int>();
            public string Epc { get { return Banks["epc"].Substring(8); } }
        }

        private readonly object sync = new object();
        private readonly List<Tag> tags = new List<Tag>();
        private readonly Queue<string> barcodes = new Queue<string>();
        private readonly List<NetworkStream> clients = new List<NetworkStream>();
        private readonly string serial, firmware, region, charge;
        private readonly int battery;
        private readonly int requestedPort;
        private TcpListener listener;
        private Dictionary<string, string> inventoryParameters = new Dictionary<string, string>();
        private string singleAction = "none", doubleAction = "none", singleUser = ".iv SP", doubleUser = ".iv DP";
        private bool asyncSwitch;

        public SimulatedReader(string dataFile, int port)
        {
            this.requestedPort = port;
            using (var doc = JsonDocument.Parse(File.ReadAllText(dataFile)))
            {
                var root = doc.RootElement;
                serial = root.GetProperty("serial").GetString();
                firmware = root.GetProperty("firmware").GetString();
                region = root.GetProperty("region").GetString();
                charge = root.GetProperty("charge").GetString();
                battery = root.GetProperty("battery").GetInt32();
                foreach (var b in root.GetProperty("barcodes").EnumerateArray())
                {
                    barcodes.Enqueue(b.GetString());
                }
                foreach (var t in root.GetProperty("tags").EnumerateArray())
                {
                    var epc = t.GetProperty("epc").GetString();
                    var tag = new Tag
                    {
                        Access = t.GetProperty("access").GetString().ToLowerInvariant(),
                        Kill = t.GetProperty("kill").GetString().ToLowerInvariant(),
                        Rssi = t.GetProperty("rssi").GetInt32(),
                    };
                    tag.Banks["reserved"] = tag.Kill + tag.Access;
                    // The first EPC bank word, which on a Gen2 tag holds the StoredCRC, is always
                    // 0000 here. The PC word follows and carries the EPC length in words in its
                    // top five bits.
                    tag.Banks["epc"] = "0000" + (epc.Length / 4 << 11).ToString("X4") + epc;
                    tag.Banks["tid"] = t.GetProperty("tid").GetString();
                    tag.Banks["user"] = t.GetProperty("user").GetString();
                    tags.Add(tag);
                }
            }
        }

        public int Port { get; private set; }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        /// <summary>Presses and releases the trigger once.</summary>
        public void PressTrigger(bool doublePress)
        {
            lock (sync)
            {
                if (asyncSwitch) Broadcast("SW: " + (doublePress ? "double" : "single"));
                string action = doublePress ? doubleAction : singleAction;
                string user = doublePress ? doubleUser : singleUser;
                if (action != "none")
                {
                    Broadcast(string.Join("\r\n", Execute(user)));
                }
                if (asyncSwitch) Broadcast("SW: released");
            }
        }

        public void Dispose()
        {
            listener?.Stop();
            lock (sync)
            {
                foreach (var c in clients) c.Dispose();
                clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            lock (sync) clients.Add(stream);
            var line = new StringBuilder();
            var buffer = new byte[1024];
            try
            {
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    foreach (char c in Encoding.ASCII.GetString(buffer, 0, n))
                    {
                        if (c == '\r' || c == '\n')
                        {
                            string command = line.ToString().Trim();
                            line.Clear();
                            if (command.Length > 0)
                            {
                                lock (sync) Send(stream, string.Join("\r\n", Execute(command)));
                            }
                        }
                        else line.Append(c);
                    }
                }
            }
            catch (Exception) { }
            lock (sync) clients.Remove(stream);
            client.Dispose();
        }

        private void Broadcast(string text)
        {
            foreach (var c in clients.ToList()) Send(c, text);
        }

        private static void Send(NetworkStream stream, string text)
        {
            try
            {
                var bytes = Encoding.ASCII.GetBytes(text + "\r\n");
                stream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception) { }
        }

        private static Dictionary<string, string> Parse(string[] words)
        {
            var p = new Dictionary<string, string>();
            for (int i = 1; i < words.Length; i++)
            {
                if (!words[i].StartsWith("-")) continue;
                bool hasValue = i + 1 < words.Length && !words[i + 1].StartsWith("-");
                p[words[i]] = hasValue ? words[i + 1] : "";
            }
            return p;
        }

        private List<string> Execute(string commandLine)
        {
            var reply = new List<string> { "CS: " + commandLine };
            var words = commandLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var p = Parse(words);
            string error = null;
            switch (words[0])
            {
                case ".vr": reply.Add("US: " + serial); reply.Add("AP: " + firmware); break;
                case ".rg": reply.Add("RG: " + region); break;
                case ".bl": reply.Add("BP: " + battery + "%"); reply.Add("CH: " + charge); break;
                case ".ab": break;
                case ".bc":
                    if (p.ContainsKey("-n") || p.ContainsKey("-p")) break;
                    if (barcodes.Count == 0) error = "005";
                    else reply.Add("BC: " + barcodes.Dequeue());
                    break;
                case ".sa":
                    if (p.ContainsKey("-s")) singleAction = p["-s"];
                    if (p.ContainsKey("-d")) doubleAction = p["-d"];
                    if (p.ContainsKey("-as")) asyncSwitch = p["-as"] == "on";
                    break;
                case ".su":
                    int at = commandLine.IndexOf(" -s ") >= 0 ? commandLine.IndexOf(" -s ") : commandLine.IndexOf(" -d ");
                    if (at < 0) { error = "002"; break; }
                    if (commandLine[at + 2] == 's') singleUser = commandLine.Substring(at + 4);
                    else doubleUser = commandLine.Substring(at + 4);
                    break;
                case ".ft":
                    if (p.ContainsKey("-bt")) { singleAction = p["-bt"] == "start" ? "inv" : "none"; singleUser = commandLine.Replace(" -bt " + p["-bt"], ""); break; }
                    foreach (var tag in Selected(p)) { reply.Add("EP: " + tag.Epc); reply.Add("RP: " + Math.Max(1, 100 + tag.Rssi)); }
                    break;
                case ".iv":
                    if (p.ContainsKey("-x")) inventoryParameters = new Dictionary<string, string>();
                    foreach (var kv in p) if (kv.Key != "-x" && kv.Key != "-n") inventoryParameters[kv.Key] = kv.Value;
                    if (p.ContainsKey("-n")) break;
                    Report(reply, Selected(inventoryParameters), inventoryParameters);
                    break;
                case ".rd": case ".wr": case ".ws": case ".lk": case ".kl": case ".bp":
                    error = Access(words[0], p, reply);
                    break;
                default: error = "001"; break;
            }
            reply.Add(error == null ? "OK:" : "ER: " + error);
            return reply;
        }

        private void Report(List<string> reply, List<Tag> found, Dictionary<string, string> p)
        {
            string v;
            // Each selected tag is reported exactly once, in data file order. In a real Gen2
            // inventory round, the order follows the tags' random slot choices.
            foreach (var tag in found)
            {
                reply.Add("EP: " + tag.Epc);
                if (!p.TryGetValue("-r", out v) || v == "on") reply.Add("RI: " + tag.Rssi);
                if (p.TryGetValue("-ip", out v) && v == "on") reply.Add("PC: " + tag.Banks["epc"].Substring(4, 4));
            }
        }

        private List<Tag> Selected(Dictionary<string, string> p)
        {
            string data, bank;
            if (!p.TryGetValue("-sd", out data) || (p.TryGetValue("-io", out var io) && io == "on"))
            {
                return tags.ToList();
            }
            bank = p.TryGetValue("-sb", out var b) ? b : "epc";
            int offset = p.TryGetValue("-so", out var o) ? int.Parse(o) : 32;
            int length = p.TryGetValue("-sl", out var l) ? int.Parse(l) : data.Length * 4;
            string mask = Bits(data).Substring(0, Math.Min(length, data.Length * 4)).PadRight(length, '0');
            // With a select action (-sa), as a reader does: every tag starts in A with SL deasserted; the select sets
            // matching tags to A and the others to B in its target session (-st), or asserts SL on matching tags
            // (-st SL); the query reads the tags in target -qt of session -qn whose SL state -qs asks for.
            string target = p.TryGetValue("-st", out var st) ? st : "S0", session = p.TryGetValue("-qn", out var qn) ? qn : "S0";
            string queryTarget = p.TryGetValue("-qt", out var qt) ? qt : "A", querySelect = p.TryGetValue("-qs", out var qs) ? qs : "SelectedAll";
            return tags.Where(t =>
            {
                string bits = Bits(t.Banks[bank]);
                bool match = offset + length <= bits.Length && bits.Substring(offset, length) == mask;
                if (!p.ContainsKey("-sa")) return match;
                string flag = target == session && !match ? "B" : "A";
                return flag == queryTarget && (querySelect == "SelectedAll" || (querySelect == "SelectedOnlyAsserted") == (target == "SL" && match));
            }).ToList();
        }

        private static string Bits(string hex)
        {
            return string.Concat(hex.Select(c => Convert.ToString(Convert.ToInt32(c.ToString(), 16), 2).PadLeft(4, '0')));
        }

        private string Access(string command, Dictionary<string, string> p, List<string> reply)
        {
            var found = Selected(p);
            if (found.Count == 0) return "005";
            string password = p.TryGetValue("-ap", out var ap) ? ap.ToLowerInvariant() : "00000000";
            string bank = p.TryGetValue("-db", out var db) ? db : "epc";
            int offset = p.TryGetValue("-do", out var o) ? int.Parse(o) : 0;
            int length = p.TryGetValue("-dl", out var l) ? int.Parse(l) : 0;
            string error = null;
            foreach (var tag in found)
            {
                reply.Add("EP: " + tag.Epc);
                // Here a nonzero access password must be given for every operation, reads
                // included. A Gen2 tag in the open state allows reads and writes of banks that are
                // not locked without the password.
                if (tag.Access != "00000000" && tag.Access != password) { error = "006"; continue; }
                string memory = tag.Banks[bank];
                switch (command)
                {
                    case ".rd":
                        if ((offset + length) * 4 > memory.Length) { error = "005"; break; }
                        reply.Add("RD: " + memory.Substring(offset * 4, length * 4));
                        break;
                    case ".wr": case ".ws":
                        string data = p["-da"];
                        if (tag.Locked || (bank == "user" && Enumerable.Range(offset, data.Length / 4).Any(tag.Permalocked.Contains))) { error = "007"; break; }
                        memory = memory.PadRight(offset * 4 + data.Length, '0');
                        tag.Banks[bank] = memory.Substring(0, offset * 4) + data + memory.Substring(offset * 4 + data.Length);
                        break;
                    case ".lk":
                        tag.Locked = p.TryGetValue("-lp", out var lp) && Convert.ToInt32(lp, 16) != 0;
                        break;
                    case ".kl":
                        if (tag.Kill == "00000000" || !p.TryGetValue("-kp", out var kp) || kp.ToLowerInvariant() != tag.Kill) { error = "006"; break; }
                        tags.Remove(tag);
                        break;
                    case ".bp":
                        if (tag.Locked) { error = "007"; break; }
                        if (p.TryGetValue("-pm", out var pm) && pm == "SetBlockPermalockBit")
                        {
                            string mask = Bits(p["-pk"]);
                            tag.Permalocked.UnionWith(Enumerable.Range(0, mask.Length).Where(i => mask[i] == '1').Select(i => offset * 16 + i));
                            break;
                        }
                        string status = string.Concat(Enumerable.Range(offset * 16, length * 16).Select(b => tag.Permalocked.Contains(b) ? '1' : '0'));
                        reply.Add("RD: " + string.Concat(Enumerable.Range(0, length * 4).Select(n => Convert.ToInt32(status.Substring(n * 4, 4), 2).ToString("X"))));
                        break;
                }
            }
            return error;
        }
    }
}
