/*
 * Starts the macOS AppKit application by initialising it and running its event loop.
 */
using AppKit;

namespace ScanManagerReceipt
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            NSApplication.Init();
            NSApplication.Main(args);
        }
    }
}
