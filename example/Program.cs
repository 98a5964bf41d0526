// The library's example: it plays the wider program that calls Module1, on input made here.
using System;

internal static unsafe class Program
{
    private static void Main()
    {
        // Zeroed memory leaves every text offset empty, so the messages at byte 72 start as an
        // empty string and the server fields start blank.
        AppSettings* settings = (AppSettings*)System.Runtime.InteropServices.NativeMemory.AllocZeroed((nuint)sizeof(AppSettings));
        byte* fields = (byte*)settings;
        fixed (char* first = "Log loaded. ", second = "Window set.")
        {
            Module1.AppendMessage(settings, first);
            Module1.AppendMessage(settings, second);
        }
        // Reads the UTF-16 text at byte 72 up to its NUL; after the two appends it holds both
        // messages in call order.
        Console.WriteLine("Messages: " + new string((char*)(fields + 72)));

        fixed (char* address = "http://localhost:8080/witsml", user = "driller", password = "secret", target = "well-1", plain = "", compressed = "compress")
        {
            *(int*)(fields + 10044) = 1;
            // The int at 10044 was just set to 1. The server fields were blank, so this call
            // counts as a new server and the tests expect it to reset that int to 0.
            Module1.SetServerSettings(settings, address, user, password, target, 1, plain);
            Console.WriteLine("New server, int at 10044: " + *(int*)(fields + 10044));
            *(int*)(fields + 10044) = 1;
            // Address, user, password, target and mode are unchanged and only the options differ,
            // so the 1 stays and the options at 9004 read compress.
            Module1.SetServerSettings(settings, address, user, password, target, 1, compressed);
            Console.WriteLine("Same server, other options, int at 10044: " + *(int*)(fields + 10044) + ", options: " + new string((char*)(fields + 9004)));
        }

        DepthData* depths = (DepthData*)System.Runtime.InteropServices.NativeMemory.AllocZeroed((nuint)sizeof(DepthData));
        Module1.ResetDepthData(depths);
        Console.WriteLine("After reset, 1500 in range: " + Module1.IsDepthInRange(depths, 0, 1500d));
        *(double*)((byte*)depths + 79408) = 1000d;
        *(double*)((byte*)depths + 79416) = 2000d;
        *(double*)((byte*)depths + 79496) = 1d;
        // The window 1000 to 2000 sits at 79408 and 79416, with curve 0's scale of 1 at 79496.
        // With useAbsoluteDepth at 0, 999.99996 is expected to count as in range.
        foreach (double depth in new[] { 999.99996, 1500d, 2100d })
        {
            Console.WriteLine("Window 1000-2000, " + depth + " in range: " + Module1.IsDepthInRange(depths, 0, depth));
        }
        Console.WriteLine("Interval 900-2100 overlaps 1000-2000: " + Module1.IsIntervalInRange(1000d, 2000d, 900d, 2100d, 1));

        GeoDotNet.WitsML_Xml.obj_logs logs = new GeoDotNet.WitsML_Xml.obj_logs();
        logs.log = new[] { new GeoDotNet.WitsML_Xml.obj_log { logData = new[] { "1000,12.5" } } };
        Console.WriteLine("Log with one data row has data: " + Module1.HasLogData(logs));

        System.Runtime.InteropServices.NativeMemory.Free(depths);
        System.Runtime.InteropServices.NativeMemory.Free(settings);
    }
}
