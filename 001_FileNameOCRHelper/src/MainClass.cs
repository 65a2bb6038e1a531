/*
 * Initializes AppKit, then runs the Cocoa event loop that launches AppDelegate.
 */
using AppKit;

namespace FileNameOCRHelper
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
