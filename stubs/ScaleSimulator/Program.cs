/*
 * Stand-in for a Mettler Toledo bench scale (a Panda terminal or a BBA242) speaking MT-SICS on a
 * serial line. It opens the scale's end of a pseudo-terminal pair with System.IO.Ports, answers
 * what the program sends from its own state (the load on the pan, the zero point, the tare and
 * the displayed texts), and prints what the scale's display shows. Standard input
 * takes `put <grams>` (the load), `key <n>` and `longkey <n>` (a short or long press of key n,
 * reported as K C n or K R n).
 * Usage: ScaleSimulator <port, e.g. /tmp/ttyUSB7-scale> <serial number> <Panda|BBA242>
 */
using System.Globalization;
using System.IO.Ports;
using System.Text.RegularExpressions;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: ScaleSimulator <port> <serial number> <Panda|BBA242>");
    return 2;
}

var scale = new Scale(args[1], args[2]);
using var port = new SerialPort(args[0], 19200) { NewLine = "\r\n" };
var received = "";
port.DataReceived += (_, _) =>
{
    lock (scale)
    {
        received += port.ReadExisting();
        int end;
        while ((end = received.IndexOf('\n')) >= 0)
        {
            var command = received.Substring(0, end).Trim('\r', '\n', '\0', ' ');
            received = received.Substring(end + 1);
            if (command.Length == 0) continue;
            var reply = scale.Answer(command);
            Console.WriteLine($"<< {command}    >> {reply}");
            port.WriteLine(reply);
            scale.PrintDisplayIfChanged();
        }
    }
};
port.Open();
Console.WriteLine($"{args[2]} scale {args[1]} on {args[0]}");
scale.PrintDisplayIfChanged();

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length != 2) continue;
    lock (scale)
    {
        switch (words[0])
        {
            case "put":
                scale.Load = decimal.Parse(words[1], CultureInfo.InvariantCulture);
                break;
            case "key":
            case "longkey":
                var report = $"K {(words[0] == "longkey" ? "R" : "C")} {words[1]}";
                Console.WriteLine(">> " + report);
                port.WriteLine(report);
                break;
        }
        scale.PrintDisplayIfChanged();
    }
}
return 0;

class Scale
{
    private readonly string _serialNumber;
    private readonly string _model;
    private decimal _zero;
    private decimal _tare;
    private string _text;
    private string _secondary = "";
    private string _shown;

    public Scale(string serialNumber, string model)
    {
        _serialNumber = serialNumber;
        _model = model;
    }

    public decimal Load { get; set; }
    private decimal Net => Load - _zero - _tare;
    private static string Grams(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(10) + " g";

    public string Answer(string command)
    {
        var match = Regex.Match(command, "^(\\S+)\\s*(.*)$");
        var argument = match.Groups[2].Value;
        var text = argument.Trim('"');
        switch (match.Groups[1].Value)
        {
            case "I4": return $"I4 A \"{_serialNumber}\"";
            case "I2": return $"I2 A \"{_model}\"";
            case "@":
                _tare = 0; _text = null; _secondary = "";
                return $"I4 A \"{_serialNumber}\"";
            case "Z": _zero = Load; _tare = 0; return "Z A";
            case "S": return "S S " + Grams(Net);
            case "T": _tare = Load - _zero; return "T S " + Grams(_tare);
            case "TA":
                if (!decimal.TryParse(argument.Split(' ')[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var preset)) return "TA L";
                _tare = preset;
                return "TA A " + Grams(_tare);
            case "TAC": _tare = 0; return "TAC A";
            case "D": _text = text.Length == 0 ? null : text; return "D A";
            case "D2": _secondary = text; return "D2 A";
            case "DW": _text = null; return "DW A";
            case "K":
                return int.TryParse(argument, out var mode) && mode >= 1 && mode <= 4 ? "K A" : "K L";
            default: return "ES";
        }
    }

    public void PrintDisplayIfChanged()
    {
        var shown = $"[{_text ?? Grams(Net).Trim()}] [{_secondary}]";
        if (shown == _shown) return;
        _shown = shown;
        Console.WriteLine("display " + shown);
    }
}
