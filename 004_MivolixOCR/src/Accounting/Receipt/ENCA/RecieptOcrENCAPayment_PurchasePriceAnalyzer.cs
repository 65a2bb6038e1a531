/*
 * Finds the amount actually paid on a receipt, stores it in Parent.PurchasePrice and updates its
 * rectangle in the OCR data when found. When a payment method is known, it first looks for a price
 * after the payment-method text or after "Cash"/"Lash". For card payments only, it then tries each
 * candidate card name, then the card type's Value, then the word CREDIT. Hits from this branch are
 * normalised before parsing. If none yields a non-zero price, generic purchase keywords are
 * searched instead, and every search rejects values not over one dollar.
 */
using System.Text.RegularExpressions;
using Mivolix.OCR.Accounting.Receipt.EN;

namespace Mivolix.OCR.Accounting.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_PurchasePriceAnalyzer : RecieptOcrENPayment_PurchasePriceAnalyzer
    {
        public RecieptOcrENCAPayment_PurchasePriceAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }

        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject Price = null;
            CFoundObject foundObj = null;
            if (Parent.PaymentMethod != null)
            {
                string targetString = Parent.PaymentMethodString;
                // Slot 0 holds the payment-method pattern and slot 1 the cash pattern; the card
                // retries below overwrite only slot 0, so the cash pattern stays as a second
                // chance in each retry.
                string[] InstantSearchValues = 
                { 
                    targetString + @"\:?.*" + Parent.PRICE_EXPRESSION,
                    @"[CL]ash\:?.*" + Parent.PRICE_EXPRESSION
                };

                //Normarl search routine
                foundObj = OcrHelper.SearchString(Parent.OcredString, InstantSearchValues, IgnorePaymentMethodList,
                                        validationMethod: (ref CFoundObject canInfo) => {
                                            // Requires a decimal amount whose digits and point may
                                            // be separated by single spaces, e.g. "12.34" and "12
                                            // . 3 4" pass while "12" fails.
                                            return Regex.IsMatch(canInfo.OcredObj.Value, @".*\d[ ]?[.][ ]?\d[ ]?\d(?:\b|[ .])")
                                                && Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                                        }
                                        );
                //special search logic for Credit Card
                if ((foundObj == null)
                    && (Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard))
                {
                    // The lookbehind requires the escaped card name somewhere before the price,
                    // and the first name that produces a valid price ends the loop.
                    foreach (var cardName in GetCardNameCandidates(Parent.CardType?.CardName))
                    {
                        //escape special characters for Regex process!
                        var CardTypeExpression = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardName));
                        InstantSearchValues[0] = CardTypeExpression;
                        // These retries switch to IgnoreTotalList and drop the decimal-shape
                        // check, keeping only the over-one-dollar test.
                        foundObj = OcrHelper.SearchString(Parent.OcredString, InstantSearchValues, IgnoreTotalList,
                                    validationMethod: (ref CFoundObject canInfo) => {
                                        return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                                    }
                                    );
                        if (foundObj != null)
                        {
                            break;
                        }
                    }
                }
                //special search logic for Credit Card
                if ((foundObj == null)
                    && (Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard))
                {
                    // Same loop as above, but the candidates come from the card type's Value
                    // instead of its CardName.
                    foreach (var cardName in GetCardNameCandidates(Parent.CardType?.Value))
                    {
                        //escape special characters for Regex process!
                        var CardTypeExpression = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardName));
                        InstantSearchValues[0] = CardTypeExpression;
                        foundObj = OcrHelper.SearchString(Parent.OcredString, InstantSearchValues, IgnoreTotalList,
                                    validationMethod: (ref CFoundObject canInfo) => {
                                        return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                                    }
                                    );
                        if (foundObj != null)
                        {
                            break;
                        }
                    }
                }
                //special search logic for Credit Card
                if ((foundObj == null)
                    && (Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard))
                {
                    //escape special characters for Regex process!
                    var CardTypeExpression = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString("CREDIT"));
                    // Last card attempt anchors the price on the literal word CREDIT.
                    InstantSearchValues[0] = CardTypeExpression;
                    foundObj = OcrHelper.SearchString(Parent.OcredString, InstantSearchValues, IgnoreTotalList,
                                validationMethod: (ref CFoundObject canInfo) =>
                                {
                                    return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                                }
                                );
                }

                if (foundObj != null)
                {
                    // Only hits from the payment-method branch are normalised; the generic
                    // fallback below parses its hit unchanged.
                    foundObj.OcredObj.Value = NormalizePurchase(foundObj.OcredObj.Value);
                    Price = Parent.SearchPrice(foundObj.OcredObj);
                }
            }

            // A zero amount counts as no match, so a payment line parsed as 0.00 still falls back
            // to the purchase keywords.
            if ((Price == null) || (Price.Amount == decimal.Zero))
            {
                foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPurchaseList, IgnoreTotalList,
                                        validationMethod: (ref CFoundObject canInfo) => {
                                            return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                                        }
                                    );
                if (foundObj != null)
                {
                    Price = Parent.SearchPrice(foundObj.OcredObj);
                }
            }

            if (Price != null)
            {
                Parent.OcredData.UpdateOcredObjectRect(Price);
            }
            // Assigned even when null, so any earlier price on the parent is replaced by null when
            // nothing is found.
            Parent.PurchasePrice = Price;
            return Price != null;
        }

        /// <summary>
        /// Replaces an OCR "S" standing for a dollar sign: "DEBIT TEND S 5.25" becomes "$ 5.25",
        /// and " S 5.25" becomes " $ 5.25"; both checks allow only one or two digits on each side
        /// of the point.
        /// </summary>
        protected virtual string NormalizePurchase(string purchaseStr)
        {
            if (!string.IsNullOrEmpty(purchaseStr))
            {
                if (OcrHelper.IsMatchExact(purchaseStr, @"DEBIT TEND S \d{1,2}\.\d{1,2}\s*"))
                {
                    purchaseStr = Regex.Replace(purchaseStr, "DEBIT TEND S", "$");
                }
                if (OcrHelper.IsMatchExact(purchaseStr, @" S \d{1,2}\.\d{1,2}\s*"))
                {
                    purchaseStr = Regex.Replace(purchaseStr, "S ", "$ ");
                }

            }
            return purchaseStr;
        }
    }
}
