/*
 * Cross-checks tax against the subtotal, total and purchase price found by the earlier element
 * analyzers, acting only when all three exist. A tax larger than a positive total is zeroed. A
 * missing tax is derived from total minus subtotal when total equals purchase price.
 */
using Mivolix.OCR.Receipt.EN;
using System;

namespace Mivolix.OCR.Receipt.ENCA
{
    class RecieptOcrENCAPayment_AnalizeFinalizer : AbsReceiptOcrPaymentElementAnalyzer
    {
        public RecieptOcrENCAPayment_AnalizeFinalizer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }


        /// <summary>
        /// Analyzes the element method
        /// </summary>
        /// <returns>The <see cref="bool"/></returns>
        public override bool AnalyzeElementMethod()
        {
            if (Parent.SubTotal != null &&
                Parent.Total != null &&
                Parent.PurchasePrice != null)
            {
                //---------------------------------------------------
                // Ver40.01
                // case for  Total&SubTotal&PurchasePrice = 9.35
                //            Tax = 8.35
                //---------------------------------------------------
                if (Parent.Tax?.Amount > Parent.Total.Amount
                    && Parent.Tax?.Amount > 0 && Parent.Total.Amount > 0)
                {
                    // Example: total 9.35 and tax 12.00 give tax 0 with Value "0". Tax is then not
                    // null, so the derivation below is skipped.
                    Parent.Tax.Amount = 0;
                    Parent.Tax.Value = "0";
                }

                //---------------------------------------------------

                if (Parent.Tax == null && Parent.SubTotal.Amount != 0 && Parent.Total.Amount == Parent.PurchasePrice.Amount && Parent.SubTotal?.Amount < Parent.Total?.Amount)
                {
                    Parent.Tax = new AmountOcredObject();
                    // Derived only when the gap is under half the total: subtotal 10.00 and total
                    // 11.30 give 1.30/11.30 ≈ 0.115, so tax is 1.30. Otherwise Tax stays a freshly
                    // constructed object.
                    if ((Parent.Total.Amount - Parent.SubTotal.Amount) / Parent.Total.Amount < 0.5m)
                    {
                        Parent.Tax.Amount = Math.Round(Parent.Total.Amount - Parent.SubTotal.Amount, 2);
                        Parent.Tax.Value = Parent.Tax.Amount.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        Parent.Tax.AdjustReliability(-30, "Tax is calculated");

                        // The whole derived tax is treated as HST, and the GST, PST, QST and other
                        // components are cleared.
                        Parent.Tax_HST = new AmountOcredObject(Parent.Tax);
                        if (Parent.Tax_Other != null)
                            Parent.Tax_Other = null;
                        if (Parent.Tax_GST != null)
                            Parent.Tax_GST = null;
                        if (Parent.Tax_PST != null)
                            Parent.Tax_PST = null;
                        if (Parent.Tax_QST != null)
                            Parent.Tax_QST = null;
                    }

                    // Applies in both branches, so a derived tax ends 80 lower in reliability.
                    Parent.Tax.AdjustReliability(-50, "Parent Tax is null");
                }

            }

            // Always reports success.
            return true;
        }
    }
}
