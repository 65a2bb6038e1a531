/*
 * Finds the amount actually paid and stores it in Parent.PurchasePrice, or null when none is
 * found. It first looks for a price after the payment-method word or a cash label. For card
 * payments it then searches after each card name candidate, each card value candidate and finally
 * the word CREDIT. If that yields nothing or a zero amount, it searches SearchPurchaseList over
 * the whole text. Matches become amounts through Parent.SearchPrice, so its normalization and
 * reliability rules apply.
 */
using Mivolix.OCR.Receipt.EN;
using System;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_PurchasePriceAnalyzer : RecieptOcrENPayment_PurchasePriceAnalyzer
    {
        public RecieptOcrENCAPayment_PurchasePriceAnalyzer(RecieptOcrENCAPaymentAnalyzer parent) : base(parent)
        {
        }


        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject purchase = null;
            CFoundObject foundPurchaseString = null;

            if (Parent.PaymentMethod != null)
            {
                string method = Parent.PaymentMethodString;

                // [CL]ash also accepts an L read in place of C; both entries need the parent's
                // price pattern after the label.
                string[] searchList = new string[] {
                    method + @"\:?.*" + Parent.PRICE_EXPRESSION,
                    @"[CL]ash\:?.*" + Parent.PRICE_EXPRESSION
                };

                // Keeps only candidates with a digit, a dot and two digits whose value the parent
                // judges to be over one dollar.
                foundPurchaseString = OcrHelper.SearchString(Parent.OcredString, searchList, IgnorePaymentMethodList, false, 0, delegate (ref CFoundObject canInfo) {
                    return (Regex.IsMatch(canInfo.OcredObj.Value, @".*\d[ ]?[.][ ]?\d[ ]?\d(?:\b|[ .])") && Parent.IsFoundValueOverOneDoller(canInfo.OcredObj));
                });

                if (foundPurchaseString == null && Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
                {
                    foreach (string cardName in GetCardNameCandidates(Parent.CardType?.CardName))
                    {
                        // Only entry 0 is replaced, so the cash pattern at index 1 stays in every
                        // retry; the lookbehind places the price after the escaped card name.
                        var orgdate = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardName));
                        searchList[0] = orgdate;
                        foundPurchaseString = OcrHelper.SearchString(Parent.OcredString, searchList, IgnoreTotalList, false, 0, delegate (ref CFoundObject canInfo) {
                            return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                        });

                        if (foundPurchaseString != null)
                        { break; }
                    }

                    if (foundPurchaseString == null)
                    {
                        foreach (string cardValue in GetCardNameCandidates(Parent.CardType?.Value))
                        {
                            var orgdate = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(cardValue));

                            searchList[0] = orgdate;
                            foundPurchaseString = OcrHelper.SearchString(Parent.OcredString, searchList, IgnoreTotalList, false, 0, delegate (ref CFoundObject canInfo) {
                                return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                            });

                            if (foundPurchaseString != null)
                            { break; }
                        }
                    }

                    if (foundPurchaseString == null)
                    {
                        // Last resort for card payments: a price after the literal word CREDIT.
                        var orgdate = string.Format(@"(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString("CREDIT"));

                        searchList[0] = orgdate;
                        foundPurchaseString = OcrHelper.SearchString(Parent.OcredString, searchList, IgnoreTotalList, false, 0, delegate (ref CFoundObject canInfo) {
                            return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                        });
                    }
                }

                if (null != foundPurchaseString)
                {
                    // NormalizePurchase runs before SearchPrice so that an S read in place of $ is
                    // fixed first.
                    foundPurchaseString.OcredObj.Value = NormalizePurchase(foundPurchaseString.OcredObj.Value);
                    purchase = Parent.SearchPrice(foundPurchaseString.OcredObj);
                }
            }

            // A zero amount counts as not found and triggers the global search, which also runs
            // when PaymentMethod is null.
            if (null == purchase || purchase.Amount == 0)
            {
                //     検索する優先順から先に検索、見付かればその場で終了
                foundPurchaseString = OcrHelper.SearchString(Parent.OcredString, SearchPurchaseList, IgnoreTotalList, globalMode: true, 0, delegate (ref CFoundObject canInfo) {
                    return Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
                });

                if (null != foundPurchaseString)
                {
                    purchase = Parent.SearchPrice(foundPurchaseString.OcredObj);
                }
            }

            if (null != purchase)
            {
                OcredObject tmp = purchase;
                // Goes through a temporary because a ref argument must be a variable of exactly
                // type OcredObject.
                Parent.OcredData.UpdateOcredObjectRect(ref tmp);
            }

            // Assigned even when null, replacing any earlier value.
            Parent.PurchasePrice = purchase;
            return null != purchase;
        }


        /// <summary>
        /// 克服のヒットしたパターンを調整
        /// </summary>
        /// <param name="purchaseStr">The <see cref="string"/></param>
        /// <returns>The <see cref="string"/></returns>
        protected virtual string NormalizePurchase(string purchaseStr)
        {
            // "DEBIT TEND S 12.50" becomes "$ 12.50", and " S 12.50" becomes " $ 12.50"; the
            // second replacement changes every "S ".
            if (!string.IsNullOrEmpty(purchaseStr))
            {
                if (OcrHelper.IsMatchExact(purchaseStr, @"DEBIT TEND S \d{1,2}\.\d{1,2}\s*"))
                    purchaseStr = Regex.Replace(purchaseStr, "DEBIT TEND S", "$");
                if (OcrHelper.IsMatchExact(purchaseStr, @" S \d{1,2}\.\d{1,2}\s*"))
                    purchaseStr = Regex.Replace(purchaseStr, "S ", "$ ");

            }


            return purchaseStr;
        }
    }
}
