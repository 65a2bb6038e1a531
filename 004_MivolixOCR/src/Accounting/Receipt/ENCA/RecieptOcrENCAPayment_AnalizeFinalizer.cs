/*
 * Listed last among the payment analyzers, this checks tax against the subtotal, total and
 * purchase price, and acts only when all three were found. A tax larger than a positive total is
 * set to zero. A missing tax is derived from the total minus the subtotal when that gap is under
 * half the total. The derived value replaces any GST, PST, QST or other tax with a single HST
 * value. The method always returns true.
 */
using System;
using System.Globalization;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    /// <summary>
    /// レシート解析用のクラス
    /// 納付情報を探す
    /// </summary>
    internal class RecieptOcrENCAPayment_AnalizeFinalizer : EN.AbsReceiptOcrPaymentElementAnalyzer
    {
        #region Constructors
        public RecieptOcrENCAPayment_AnalizeFinalizer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }
        #endregion

        public override bool AnalyzeElementMethod()
        {
            if (Parent.SubTotal != null && Parent.Total != null && Parent.PurchasePrice != null)
            {
                if (Parent.Tax?.Amount > Parent.Total.Amount && Parent.Tax?.Amount > 0)
                {
                    var tOCR = Parent.Tax;
                    if (tOCR != null && tOCR.Amount > 0 && Parent.Total.Amount > 0)
                    {
                        Parent.Tax.Amount = 0;
                        Parent.Tax.Value = 0.ToString();
                    }
                }
                if (Parent.Tax == null
                   && Parent.SubTotal.Amount != 0
                   && (Parent.Total.Amount == Parent.PurchasePrice.Amount)
                    && (Parent.SubTotal?.Amount < Parent.Total?.Amount)

                   )
                {
                    Parent.Tax = new AmountOcredObject();
                    // A subtotal of 10.00 and a total of 11.30 give a ratio near 0.115, so tax
                    // becomes 1.30 minus 30 points. At a ratio of 0.5 or more, the new object
                    // keeps its default amount.
                    if (((Parent.Total.Amount - Parent.SubTotal.Amount) / Parent.Total.Amount) < 0.5M)
                    {
                        Parent.Tax.Amount = Math.Round(Parent.Total.Amount - Parent.SubTotal.Amount, 2);
                        Parent.Tax.Value = Parent.Tax.Amount.ToString(CultureInfo.InvariantCulture);
                        Parent.Tax.AdjustReliability(-30, "Tax is calculated");
                        Parent.Tax_HST = new AmountOcredObject(Parent.Tax);
                        if (Parent.Tax_Other != null)
                        {
                            Parent.Tax_Other = null;
                        }
                        if (Parent.Tax_GST != null)
                        {
                            Parent.Tax_GST = null;
                        }
                        if (Parent.Tax_PST != null)
                        {
                            Parent.Tax_PST = null;
                        }
                        if (Parent.Tax_QST != null)
                        {
                            Parent.Tax_QST = null;
                        }
                    }
                    // Every tax object created here loses 50 points, whether or not its amount was
                    // computed.
                    Parent.Tax.AdjustReliability(-50, "Parent Tax is null");
                }

            }

            return true;
        }
    }
}
