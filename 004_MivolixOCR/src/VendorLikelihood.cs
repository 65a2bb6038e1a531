/*
 * Pairs a name with a likelihood score and a CFoundObject.
 */
namespace Mivolix.OCR
{
    internal class VendorLikelihood
    {
        public string Name { get; set; }

        public double Likelihood { get; set; }

        public CFoundObject FoundObject { get; set; }
    }
}
