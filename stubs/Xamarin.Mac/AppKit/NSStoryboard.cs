// Headless stand-in for Xamarin.Mac's AppKit.NSStoryboard: reads Resources/<name>.storyboard (Interface Builder XML,
// no geometry). The application scene gives the app delegate and main menu; controllers are made scene by scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
    [Register("NSStoryboard", true)]
    public class NSStoryboard : NSObject
    {
        readonly XDocument doc;
        readonly string fileName;

        NSStoryboard(XDocument doc, string fileName)
        {
            this.doc = doc;
            this.fileName = fileName;
        }

        public static NSStoryboard MainStoryboard { get; private set; }

        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil)
        {
            var path = NibLoader.ResourceFile(name, "storyboard");
            // A missing storyboard gives null after one stderr line here, whereas AppKit raises an
            // exception for a name it cannot find.
            if (path == null)
            {
                Console.Error.WriteLine($"[nib] {name}.storyboard not found in {NSBundle.MainBundle.ResourcePath}");
                return null;
            }
            var sb = new NSStoryboard(XDocument.Load(path), Path.GetFileName(path));
            // MainStoryboard is simply the first storyboard loaded through FromName. In AppKit it
            // is the storyboard named in the app's Info.plist, and it is null until one has been
            // loaded.
            MainStoryboard = MainStoryboard ?? sb;
            return sb;
        }

        IEnumerable<XElement> Scenes => doc.Root?.Element("scenes")?.Elements("scene") ?? Enumerable.Empty<XElement>();

        XElement SceneOf(Func<XElement, bool> match)
        {
            return Scenes.FirstOrDefault(s => s.Element("objects")?.Elements().Any(match) ?? false);
        }

        /// <summary>The application scene: NSApplication's delegate and main menu.</summary>
        internal void LoadApplicationScene()
        {
            var scene = SceneOf(e => e.Name.LocalName == "application");
            if (scene != null)
            {
                var loader = NibLoader.LoadScenes(fileName, new[] { scene.Element("objects") });
                loader.Finish();
            }
        }

        public NSObject InstantiateInitialController()
        {
            var id = (string)doc.Root?.Attribute("initialViewController");
            return id == null ? null : Instantiate(id);
        }

        /// <summary>
        /// Makes the controller with the id and the controllers its relationship segues name (a window controller's
        /// content view controller), then: outlets, actions, AwakeFromNib, ViewDidLoad, WindowDidLoad.
        /// </summary>
        NSObject Instantiate(string id)
        {
            var scenes = new List<XElement>();
            Collect(id, scenes);
            var loader = NibLoader.LoadScenes(fileName, scenes.Select(s => s.Element("objects")));
            loader.Finish();
            var controller = loader[id];
            Wire(controller, loader, scenes);
            return controller;
        }

        void Collect(string id, List<XElement> scenes)
        {
            var scene = SceneOf(e => (string)e.Attribute("id") == id);
            if (scene == null || scenes.Contains(scene))
            {
                return;
            }
            scenes.Add(scene);
            var element = scene.Element("objects").Elements().First(e => (string)e.Attribute("id") == id);
            foreach (var segue in element.Elements("connections").Elements("segue").Where(s => (string)s.Attribute("kind") == "relationship"))
            {
                Collect((string)segue.Attribute("destination"), scenes);
            }
        }

        void Wire(NSObject controller, NibLoader loader, List<XElement> scenes)
        {
            var element = scenes.SelectMany(s => s.Element("objects").Elements()).FirstOrDefault(e => loader[(string)e.Attribute("id")] == controller);
            var content = element?.Elements("connections").Elements("segue")
                .Where(s => (string)s.Attribute("kind") == "relationship")
                .Select(s => loader[(string)s.Attribute("destination")] as NSViewController)
                .FirstOrDefault(c => c != null);
            switch (controller)
            {
                case NSViewController vc:
                    vc.Storyboard = this;
                    if (vc.LoadedView != null)
                    {
                        vc.ViewDidLoad();
                    }
                    break;
                case NSWindowController wc:
                    if (content != null)
                    {
                        content.Storyboard = this;
                        if (content.LoadedView != null)
                        {
                            content.ViewDidLoad();
                        }
                        var w = wc.Window ?? new NSWindow();
                        w.ContentViewController = content;
                        wc.Window = w;
                    }
                    wc.WindowDidLoad();
                    break;
            }
        }
    }
}
