// Stand-in for the DetectOpenFiles helper programs that 004 starts (not in the repository):
// it only shows that it was started, under which name, in started.log beside itself.
using System;
using System.IO;
using System.Reflection;

class Program
{
    static void Main(string[] args)
    {
        string path = Assembly.GetEntryAssembly().Location;
        string line = Path.GetFileName(path) + " started";
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(path), "started.log"), line + Environment.NewLine);
    }
}
