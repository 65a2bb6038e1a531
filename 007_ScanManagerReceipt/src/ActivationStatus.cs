/*
 * Holds app-wide activation and trial flags as static, freely settable properties.
 */
namespace ScanManagerReceipt
{
  static class ActivationStatus
  {
    public static bool IsAvailable { get; set; }

    public static bool IsShowTraial { get; set; }

    public static int traialDateRemains { get; set; }

    public static bool CanActivate { get; set; }
  }
}
