// Headless stand-in for CoreAnimation.CALayer. Placeholder: the imaging/animation part of the stand-in fills it.
using Foundation;

namespace CoreAnimation
{
    [Register("CALayer", true)]
    public partial class CALayer : NSObject
    {
    }
}
