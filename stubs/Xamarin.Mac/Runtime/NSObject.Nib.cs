// Headless stand-in: the hooks the nib loader (AppKit/NibLoader.cs) calls on the objects it creates. Each AppKit
// class overrides them for the relations and attributes Interface Builder files give it.
using System.Xml.Linq;

namespace Foundation
{
    public partial class NSObject
    {
        /// <summary>
        /// The loader made <paramref name="child"/> inside this object's element: <paramref name="key"/> is the
        /// child's key attribute ("contentView", "cell", "menu"...), <paramref name="container"/> the name of the
        /// element between them ("subviews", "items", "tableColumns"...) or null.
        /// </summary>
        internal virtual void NibAttach(string key, string container, NSObject child)
        {
        }

        /// <summary>Applies the element's attributes (title, tag, hidden...).</summary>
        internal virtual void NibApply(XElement element)
        {
        }

        internal static string NibAttr(XElement e, string name) => (string)e.Attribute(name);

        internal static bool NibYes(XElement e, string name) => (string)e.Attribute(name) == "YES";

        internal static bool NibNo(XElement e, string name) => (string)e.Attribute(name) == "NO";
    }
}

namespace Foundation
{
    public partial class NSObject
    {
        /// <summary>An action connection from this control or menu item to a target (null: the first responder).</summary>
        internal virtual void NibConnectAction(NSObject target, ObjCRuntime.Selector action)
        {
        }
    }
}

namespace Foundation
{
    public partial class NSObject
    {
        /// <summary>Outlets that AppKit sets itself (view, window, delegate...); true when handled.</summary>
        internal virtual bool NibSetOutlet(string property, NSObject destination) => false;
    }
}
