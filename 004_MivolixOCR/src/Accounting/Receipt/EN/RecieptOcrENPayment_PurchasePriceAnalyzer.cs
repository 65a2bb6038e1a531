/*
 * Finds the amount actually paid. With a known payment method it first looks for the parent's
 * payment-method label followed by a price. For card payments it then tries prices after
 * brand-name variants of the card type's name, then of its value, then after "CREDIT", stopping at
 * the first hit. With no amount, a zero amount or no payment method, it falls back to generic
 * payment and purchase words. The result is registered for its rectangle and stored as the
 * parent's purchase price, or null. Every candidate filter applies the parent's over-one-dollar
 * check.
 */
using System.Collections.Generic;

namespace Mivolix.OCR.Accounting.Receipt.EN
{

    public class RecieptOcrENPayment_PurchasePriceAnalyzer : AbsReceiptOcrPaymentElementAnalyzer
    {
        private string[] strPurchaseList
        {
            get
            {
                // Covers English and French payment words; ACHA[TI] also accepts ACHAI alongside
                // ACHAT.
                return new string[]
                {
                    @"(PAYMENT|Paiement|PURCHASE|PAID|Paye|ACHA[TI]).*"+ Parent.PRICE_EXPRESSION
                };
            }
        }

        protected virtual string[] SearchPurchaseList
        {
            get { return this.strPurchaseList; }
        }

        /// <summary>
        /// Used by the card fallbacks and the generic search to skip lines such as item counts,
        /// percentages, cash back, savings, tendered amounts and card balances.
        /// </summary>
        protected virtual string[] IgnoreTotalList
        {
            get {
                 return new string[]
                {
                     "ITEM"
                    , "NUMBER"
                    , "%"
                    , "cash back"
                    , "saving"
                    , "save"
                    , "Tendered"
                    , "Discount...."
                    , "Balance Added"
                    , "axable.."
                    , "Card Balance."
                };
            }
        }

        /// <summary>
        /// Same entries as the payment-method analyzer's ignore list plus "Card Balance.".
        /// </summary>
        protected virtual string[] IgnorePaymentMethodList
        {
            get
            {
                return new string[]
                {
                     "cash[ ]+back"
                    , "CASHIER"
                    , "gift card"
                    , "point card"
                    , "birthday card"
                    , "change"
                    , "GREETING CARD"
                    , "cards"
                    , "cash card"
                    , "Card Balance."
                };
            }
        }


        public RecieptOcrENPayment_PurchasePriceAnalyzer( RecieptOcrENPaymentAnalyzer parent )
            : base( parent )
        {
        }
        /// <summary>
        /// Returns the search words for a card name, compared without regard to case. Empty or
        /// whitespace gives only "CREDIT". Known brands give their spellings and then the name
        /// itself, so "MasterCard" gives MSTRCARD, MASTERCARD, MASTER CARD and MasterCard, and
        /// "VISA" gives VISA twice. Any other name gives just itself.
        /// </summary>
        protected virtual IEnumerable<string> GetCardNameCandidates( string cardNameType )
        {
            if (string.IsNullOrWhiteSpace(cardNameType))
            {
                yield return "CREDIT";
                yield break;
            }
            else if (string.Compare(cardNameType, "VISA", true) == 0)
            {
                yield return cardNameType;
            }
            else if (string.Compare(cardNameType, "AMERICAN EXPRESS", true) == 0)
            {
                yield return "AMEX";
                yield return "AM EXPRESS";
                yield return "AMERICAN EXPRESS";
                yield return "AMERICAN EXP";
            }
            else if (string.Compare(cardNameType, "MASTERCARD", true) == 0)
            {
                yield return "MSTRCARD";
                yield return "MASTERCARD";
                yield return "MASTER CARD";
            }

            yield return cardNameType;
            yield break;
        }

        public override bool AnalyzeElementMethod()
        {
            AmountOcredObject amountObj = null;
            CFoundObject found = null;
            if ( null != this.Parent.PaymentMethod )
            {
                string paymentString = this.Parent.PaymentMethodString;
                // The single-element array is reused: later card searches overwrite its one
                // pattern in place.
                string[] strSearch = new string[]
                {
                    paymentString +":?.*"+this.Parent.PRICE_EXPRESSION
                };

                found = OcrHelper.SearchString(this.Parent.OcredString
                    , strSearch
                    , this.IgnorePaymentMethodList
                    , false
                    , 0
                    , IsValidPaymentPriceCandidate
                );

                // First card fallback: a price after any spelling of the detected brand, or after
                // "CREDIT" when no brand was found.
                if (null == found && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
                {
                    foreach (string searchWord in GetCardNameCandidates(Parent.CardType?.CardName))
                    {
                        if (string.IsNullOrEmpty(searchWord))
                        {
                            continue;
                        }
                        // The word, passed through OcrHelper.ExcapeExpressionString, sits in a
                        // lookbehind, so with VISA the hit covers only the price part and not the
                        // label.
                        string searchString = $"(?<={OcrHelper.ExcapeExpressionString(searchWord)}.*){this.Parent.PRICE_EXPRESSION}";
                        strSearch[0] = searchString;

                        found = OcrHelper.SearchString(this.Parent.OcredString
                                                       , strSearch
                                                       , this.IgnoreTotalList
                                                       , false
                                                       , 0
                                                       , IsValidCardNamePriceCandidate
                                                    );
                        if (null != found)
                        {
                            break;
                        }
                    }
                }

                if (null == found && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
                {
                    // Second fallback repeats the variants using the card type's value instead of
                    // its name.
                    foreach (string searchWord in GetCardNameCandidates(Parent.CardType?.Value))
                    {
                        if (string.IsNullOrEmpty(searchWord))
                        {
                            continue;
                        }
                        string searchString = $"(?<={OcrHelper.ExcapeExpressionString(searchWord)}.*){this.Parent.PRICE_EXPRESSION}";
                        strSearch[0] = searchString;

                        found = OcrHelper.SearchString(this.Parent.OcredString
                                                       , strSearch
                                                       , this.IgnoreTotalList
                                                       , false
                                                       , 0
                                                       , IsValidCardValuePriceCandidate
                                                    );
                        if (null != found)
                        {
                            break;
                        }
                    }
                }

                // Last card attempt: any price after "CREDIT".
                if (null == found && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard)
                {
                    string searchString = $"(?<={OcrHelper.ExcapeExpressionString("CREDIT")}.*){this.Parent.PRICE_EXPRESSION}";
                    strSearch[0] = searchString;

                    found = OcrHelper.SearchString(this.Parent.OcredString
                                                   , strSearch
                                                   , this.IgnoreTotalList
                                                   , false
                                                   , 0
                                                   , IsValidCreditPriceCandidate
                                                );
                }

                if (null != found)
                {
                    amountObj = Parent.SearchPrice(found.OcredObj);
                }
            }


            // A zero amount from the steps above counts as not found; if the generic search then
            // finds nothing, the zero amount is kept.
            if (null == amountObj || amountObj.Amount == 0)
            {
                found = OcrHelper.SearchString(this.Parent.OcredString
                    , this.SearchPurchaseList
                    , this.IgnoreTotalList
                    , true
                    , 0
                    , IsValidPurchasePriceCandidate
                );

                if (null != found)
                {
                     amountObj = Parent.SearchPrice(found.OcredObj);
                }
            }

            if (null != amountObj)
            {
                OcredObject obj = amountObj;
                this.Parent.OcredData.UpdateOcredObjectRect(obj);
            }

            // Only a found amount is registered, but the purchase price is set either way, so a
            // failed run leaves it null.
            this.Parent.PurchasePrice = amountObj;


            return ( null != amountObj );
        }

        /// <summary>
        /// Needs a decimal price with at most one space on each side of the point and between the
        /// cents digits, such as "12.34" or "12 . 3 4", plus the over-one-dollar check; "1234" with
        /// no point fails.
        /// </summary>
        private bool IsValidPaymentPriceCandidate(ref CFoundObject canInfo)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(canInfo.OcredObj.Value, ".*\\d[ ]?[.][ ]?\\d[ ]?\\d(?:\\b|[ .])") && this.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
        }

        /// <summary>
        /// This and the next three filters apply only the parent's over-one-dollar check.
        /// </summary>
        private bool IsValidCardNamePriceCandidate(ref CFoundObject canInfo)
        {
            return this.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
        }

        private bool IsValidCardValuePriceCandidate(ref CFoundObject canInfo)
        {
            return this.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
        }

        private bool IsValidCreditPriceCandidate(ref CFoundObject canInfo)
        {
            return this.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
        }

        private bool IsValidPurchasePriceCandidate(ref CFoundObject canInfo)
        {
            return this.Parent.IsFoundValueOverOneDoller(canInfo.OcredObj);
        }

    }
}
