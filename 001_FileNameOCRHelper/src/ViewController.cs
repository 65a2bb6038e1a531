/*
 * A view controller registered for the storyboard that adds no behavior of its own; each override
 * only forwards to the base class.
 */
using System;
using AppKit;
using Foundation;

namespace FileNameOCRHelper
{
    [Register ("ViewController")]
    public class ViewController : NSViewController
    {
        /// <summary>
        /// The runtime passes the native object's handle when it creates this controller.
        /// </summary>
        public ViewController (nint handle) : base (handle)
        {
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad ();
        }

        #region Utilities

        public override NSObject RepresentedObject {
            get {
                return base.RepresentedObject;
            }
            set {
                base.RepresentedObject = value;
            }
        }

        #endregion

        void ReleaseDesignerOutlets ()
        {
        }
    }
}
