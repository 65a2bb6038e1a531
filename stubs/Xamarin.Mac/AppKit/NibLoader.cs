// Headless stand-in for AppKit's nib and storyboard loading: reads Interface Builder XML (Resources/<name>.xib,
// Resources/<name>.storyboard) holding the objects, their hierarchy, outlets and actions (no geometry), creates the
// objects, connects outlets, then actions, then sends AwakeFromNib. The format is described in the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    internal sealed class NibLoader
    {
        static readonly Dictionary<string, string> ElementClasses = new Dictionary<string, string>
        {
            ["window"] = "NSWindow", ["customView"] = "NSView", ["view"] = "NSView",
            ["textField"] = "NSTextField", ["button"] = "NSButton", ["popUpButton"] = "NSPopUpButton",
            ["comboBox"] = "NSComboBox", ["datePicker"] = "NSDatePicker", ["imageView"] = "NSImageView",
            ["tableView"] = "NSTableView", ["outlineView"] = "NSOutlineView", ["tableColumn"] = "NSTableColumn",
            ["scrollView"] = "NSScrollView", ["clipView"] = "NSClipView", ["textView"] = "NSTextView",
            ["splitView"] = "NSSplitView", ["box"] = "NSBox", ["tabView"] = "NSTabView", ["tabViewItem"] = "NSTabViewItem",
            ["slider"] = "NSSlider", ["matrix"] = "NSMatrix", ["progressIndicator"] = "NSProgressIndicator",
            ["menu"] = "NSMenu", ["menuItem"] = "NSMenuItem",
            ["webView"] = "WebView", ["customObject"] = "NSObject", ["viewController"] = "NSViewController",
            ["windowController"] = "NSWindowController",
            ["buttonCell"] = "NSButtonCell", ["popUpButtonCell"] = "NSPopUpButtonCell",
            ["tableHeaderCell"] = "NSTableHeaderCell",
        };

        /// <summary>Elements that carry an id but are not objects of their own.</summary>
        static readonly HashSet<string> NotObjects = new HashSet<string>
        {
            "outlet", "action", "segue", "binding", "outletCollection", "connections", "scene", "document", "rect",
            "point", "size", "color", "font", "image", "attributedString", "fragment", "textContainer", "nil",
            "userDefinedRuntimeAttribute", "userDefinedRuntimeAttributes", "dependencies", "plugIn", "capability",
            "deployment", "resources", "placeholder", "exit", "textInputTraits",
        };

        readonly Dictionary<string, XElement> elements = new Dictionary<string, XElement>();
        readonly Dictionary<string, Type> inferred = new Dictionary<string, Type>();
        readonly Dictionary<string, NSObject> objects = new Dictionary<string, NSObject>();
        readonly List<NSObject> created = new List<NSObject>();
        readonly List<(NSObject source, XElement connection)> connections = new List<(NSObject, XElement)>();
        readonly NSObject owner;
        readonly string fileName;

        NibLoader(string fileName, NSObject owner)
        {
            this.fileName = fileName;
            this.owner = owner;
        }

        /// <summary>Path of a bundle resource file, or null.</summary>
        internal static string ResourceFile(string name, string extension)
        {
            var path = Path.Combine(NSBundle.MainBundle.ResourcePath, name + "." + extension);
            return File.Exists(path) ? path : null;
        }

        /// <summary>Loads Resources/&lt;nibName&gt;.xib with the owner as File's Owner; the top-level objects, or null.</summary>
        internal static List<NSObject> LoadNib(string nibName, NSObject owner)
        {
            var path = ResourceFile(nibName, "xib") ?? ResourceFile(nibName, "nib");
            if (path == null)
            {
                Console.Error.WriteLine($"[nib] {nibName}.xib not found in {NSBundle.MainBundle.ResourcePath}");
                return null;
            }
            var doc = XDocument.Load(path);
            var loader = new NibLoader(Path.GetFileName(path), owner);
            var objectsElement = doc.Root?.Element("objects");
            if (objectsElement == null)
            {
                return new List<NSObject>();
            }
            var top = loader.Load(new[] { objectsElement });
            loader.Finish();
            return top;
        }

        /// <summary>Loads a storyboard: the given scenes' objects; returns the loader so callers can look objects up.</summary>
        internal static NibLoader LoadScenes(string fileName, IEnumerable<XElement> objectsElements)
        {
            var loader = new NibLoader(fileName, null);
            loader.Load(objectsElements.ToArray());
            return loader;
        }

        internal NSObject this[string id] => id != null && objects.TryGetValue(id, out var o) ? o : null;

        List<NSObject> Load(XElement[] roots)
        {
            foreach (var root in roots)
            {
                Index(root);
            }
            foreach (var root in roots)
            {
                Infer(root);
            }
            var top = new List<NSObject>();
            foreach (var root in roots)
            {
                foreach (var child in root.Elements())
                {
                    var o = Visit(child, null, null);
                    if (o != null && o != owner && !(o is NSApplication))
                    {
                        top.Add(o);
                    }
                }
            }
            ConnectOutlets();
            ConnectActions();
            return top;
        }

        /// <summary>AwakeFromNib on every created object, then the owner.</summary>
        internal void Finish()
        {
            foreach (var o in created)
            {
                o.AwakeFromNib();
            }
            owner?.AwakeFromNib();
        }

        void Index(XElement e)
        {
            foreach (var c in e.Elements())
            {
                var id = (string)c.Attribute("id");
                if (id != null && IsObject(c))
                {
                    elements[id] = c;
                }
                Index(c);
            }
        }

        static bool IsObject(XElement e)
        {
            return e.Attribute("id") != null && !NotObjects.Contains(e.Name.LocalName) && e.Parent?.Name.LocalName != "connections";
        }

        /// <summary>The class for an element: customClass, else by element name.</summary>
        Type ClassOf(XElement e)
        {
            var id = (string)e.Attribute("id");
            if (id == "-2")
            {
                return owner?.GetType();
            }
            if (id != null && inferred.TryGetValue(id, out var t))
            {
                return t;
            }
            var custom = (string)e.Attribute("customClass");
            if (custom != null)
            {
                var c = Messaging.FindClass(custom);
                if (c == null)
                {
                    Warn($"[nib] {fileName}: unknown class {custom} (id {id}), using the element's class");
                }
                else
                {
                    return c;
                }
            }
            var name = e.Name.LocalName;
            if (ElementClasses.TryGetValue(name, out var cls))
            {
                return Messaging.FindClass(cls) ?? (e.Parent?.Name.LocalName == "subviews" ? typeof(NSView) : typeof(NSObject));
            }
            return e.Parent?.Name.LocalName == "subviews" ? typeof(NSView) : typeof(NSObject);
        }

        /// <summary>
        /// An object without customClass whose outlet is typed as a subclass of the element's class is made as that
        /// subclass (a file that names only the element still gives the project's control).
        /// </summary>
        void Infer(XElement root)
        {
            foreach (var outlet in root.Descendants().Where(d => d.Name.LocalName == "outlet" && d.Parent?.Name.LocalName == "connections"))
            {
                var sourceElement = outlet.Parent.Parent;
                var destId = (string)outlet.Attribute("destination");
                if (destId == null || !elements.TryGetValue(destId, out var dest) || dest.Attribute("customClass") != null)
                {
                    continue;
                }
                var sourceType = ClassOf(sourceElement);
                var prop = FindOutletProperty(sourceType, (string)outlet.Attribute("property"));
                var destType = ClassOf(dest);
                if (prop != null && destType != null && prop.PropertyType != destType && destType.IsAssignableFrom(prop.PropertyType) && !prop.PropertyType.IsAbstract)
                {
                    // AppKit creates only the class the file names (customClass, else the
                    // element's class). Swapping in the outlet's property type is this loader's
                    // own behaviour.
                    inferred[destId] = prop.PropertyType;
                }
            }
        }

        NSObject Visit(XElement e, NSObject parent, string container)
        {
            var name = e.Name.LocalName;
            if (name == "connections")
            {
                foreach (var c in e.Elements())
                {
                    if (parent != null)
                    {
                        connections.Add((parent, c));
                    }
                }
                return null;
            }
            if (!IsObject(e))
            {
                foreach (var c in e.Elements())
                {
                    Visit(c, parent, name);
                }
                return null;
            }
            var id = (string)e.Attribute("id");
            NSObject obj;
            if (id == "-1")
            {
                return null;
            }
            else if (id == "-2")
            {
                obj = owner;
            }
            else if (id == "-3" || name == "application")
            {
                obj = NSApplication.SharedApplication;
            }
            else
            {
                obj = Instantiate(ClassOf(e));
                if (obj != null)
                {
                    created.Add(obj);
                    obj.NibApply(e);
                }
            }
            if (obj == null)
            {
                return null;
            }
            objects[id] = obj;
            foreach (var c in e.Elements())
            {
                Visit(c, obj, null);
            }
            parent?.NibAttach((string)e.Attribute("key"), container, obj);
            return obj;
        }

        /// <summary>Creates an object through its (IntPtr) constructor, else (NSCoder), else the parameterless one.</summary>
        internal static NSObject Instantiate(Type t)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            try
            {
                var c = t.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
                if (c != null)
                {
                    return (NSObject)c.Invoke(new object[] { IntPtr.Zero });
                }
                c = t.GetConstructor(flags, null, new[] { typeof(NSCoder) }, null);
                if (c != null)
                {
                    return (NSObject)c.Invoke(new object[] { new NSCoder() });
                }
                return (NSObject)Activator.CreateInstance(t, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        void ConnectOutlets()
        {
            foreach (var (source, c) in connections)
            {
                if (c.Name.LocalName != "outlet")
                {
                    continue;
                }
                var property = (string)c.Attribute("property");
                var dest = this[(string)c.Attribute("destination")];
                if (dest == null)
                {
                    continue;
                }
                SetOutlet(source, property, dest, fileName);
            }
        }

        void ConnectActions()
        {
            foreach (var (source, c) in connections)
            {
                if (c.Name.LocalName != "action")
                {
                    continue;
                }
                var targetId = (string)c.Attribute("target");
                var target = targetId == "-1" ? null : this[targetId];
                source.NibConnectAction(target, new Selector((string)c.Attribute("selector")));
            }
        }

        static readonly HashSet<string> warned = new HashSet<string>();

        static void Warn(string message)
        {
            lock (warned)
            {
                if (!warned.Add(message))
                {
                    return;
                }
            }
            Console.Error.WriteLine(message);
        }

        internal static PropertyInfo FindOutletProperty(Type type, string name)
        {
            if (type == null || name == null)
            {
                return null;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            PropertyInfo fallback = null;
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var p in t.GetProperties(flags))
                {
                    if (!p.CanWrite || p.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    var outlet = p.GetCustomAttribute<OutletAttribute>();
                    var connect = p.GetCustomAttribute<ConnectAttribute>();
                    if ((outlet?.Selector ?? connect?.Name) == name || p.Name == name)
                    {
                        return p;
                    }
                    if (fallback == null && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        fallback = p;
                    }
                }
            }
            return fallback;
        }

        internal static void SetOutlet(NSObject source, string property, NSObject dest, string fileName)
        {
            if (source.NibSetOutlet(property, dest))
            {
                return;
            }
            var p = FindOutletProperty(source.GetType(), property);
            if (p == null)
            {
                // AppKit stops the load with an unknown-key exception when an object lacks the key
                // for an outlet. This loader instead prints the warning once per distinct message
                // and goes on with the next connection.
                Warn($"[nib] {fileName}: {source.GetType().Name} has no outlet {property}");
                return;
            }
            if (!p.PropertyType.IsInstanceOfType(dest))
            {
                Warn($"[nib] {fileName}: outlet {source.GetType().Name}.{property} is {p.PropertyType.Name}, the file gives {dest.GetType().Name}");
                return;
            }
            p.SetValue(source, dest);
        }
    }
}
