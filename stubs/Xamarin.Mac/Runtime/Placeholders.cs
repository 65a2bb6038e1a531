// Headless stand-in: the namespaces 007 imports without naming a type there (CoreFoundation, CoreServices) each get
// one type so that their using directives resolve.
namespace CoreFoundation
{
    /// <summary>Dispatch queues are not used headless; the type exists so "using CoreFoundation" resolves.</summary>
    public static class CFRunLoopMode
    {
    }
}

namespace CoreServices
{
    /// <summary>Placeholder so "using CoreServices" resolves.</summary>
    public static class LaunchServices
    {
    }
}
