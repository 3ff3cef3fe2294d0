// Stand-in for Windows' DisplaySwitch.exe, which can't be had here: it accepts /extend,
// /internal or /clone and ends. The displays themselves are the X server's.
using System;

static class DisplaySwitch
{
    static int Main(string[] args)
    {
        if (args.Length == 1 && (args[0] == "/extend" || args[0] == "/internal" || args[0] == "/clone"))
            return 0;
        Console.Error.WriteLine("usage: DisplaySwitch /extend | /internal | /clone");
        return 2;
    }
}
