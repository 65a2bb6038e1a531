/*
 * Finds the amount actually paid. When a payment method is known, it looks for a price on the line
 * naming that method. For card payments it then falls back to brand aliases from CardType's name,
 * then from CardType's Value, then to the word CREDIT. If that gives no price or a zero one,
 * payment and purchase keywords in English and French are searched instead. The result's rectangle
 * is refreshed and it is stored on the parent as PurchasePrice, or null when nothing matched.
 */
using Mivolix.OCR.Helper;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mivolix.OCR.Receipt.EN {
    public class RecieptOcrENPayment_PurchasePriceAnalyzer : AbsReceiptOcrPaymentElementAnalyzer {
        #region プロパティ
        /// <summary>
        /// Covers PAYMENT, PAID and PURCHASE plus French Paiement, Paye and ACHAT, with ACHAI
        /// allowed for an OCR misread of the T.
        /// </summary>
        private string[] strPurchaseList { get { return new string[] { @"(PAYMENT|Paiement|PURCHASE|PAID|Paye|ACHA[TI]).*" + Parent.PRICE_EXPRESSION }; } }
        protected virtual string[] SearchPurchaseList { get { return strPurchaseList; } }

        protected virtual string[] IgnoreTotalList { get { return new string[] { @"ITEM", @"NUMBER", @"%", @"cash back", "saving", "save", "Tendered", @"Discount....", "Balance Added", "axable..", "Card Balance." }; } }
        protected virtual string[] IgnorePaymentMethodList {
            get {
                return new string[] { @"cash[ ]+back", "CASHIER", "gift card", "point card", "birthday card", "change", "GREETING CARD", "cards", "cash card", "Card Balance." };
            }
        }

        #endregion

        #region 関数
        public RecieptOcrENPayment_PurchasePriceAnalyzer(RecieptOcrENPaymentAnalyzer parent) : base(parent) { }
        /// <summary>
        /// Yields search words for a card name, compared ignoring case: blank input gives CREDIT, a
        /// known brand gives its aliases, and the input itself always comes last. E.g. "MasterCard"
        /// yields MSTRCARD, MASTERCARD, MASTER CARD, then MasterCard, and VISA yields VISA twice.
        /// </summary>
        protected virtual IEnumerable<string> GetCardNameCandidates(string cardNameType) {
            if (string.IsNullOrWhiteSpace(cardNameType)) {
                yield return "CREDIT";
            }

            if (string.Compare("VISA", cardNameType, true) == 0) {
                yield return cardNameType;
            }

            if (string.Compare("AMERICAN EXPRESS", cardNameType, true) == 0) {
                yield return "AMEX";
                yield return "AM EXPRESS";
                yield return "AMERICAN EXPRESS";
                yield return "AMERICAN EXP";
            }

            if (string.Compare("MASTERCARD", cardNameType, true) == 0) {
                yield return "MSTRCARD";
                yield return "MASTERCARD";
                yield return "MASTER CARD";
            }

            yield return cardNameType;
        }

        public override bool AnalyzeElementMethod() {
            AmountOcredObject price = null;

            // 支払い方法判別済み -> 支払い方法と同じ行
            var totalSearchLists = new string[] { string.Empty, };
            CFoundObject foundObj = null;
            if (this.Parent.PaymentMethod != null) {
                string searchString = this.Parent.PaymentMethodString;
                // The pattern is the method's text, an optional colon, anything, then a price.
                totalSearchLists[0] = searchString + @":?.*" + Parent.PRICE_EXPRESSION;

                foundObj = OcrHelper.SearchString(Parent.OcredString, totalSearchLists, IgnorePaymentMethodList, false, 0, ValidatePaymentMethodCandidate);
                if (foundObj == null && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard) {
                    foreach (var candidate in GetCardNameCandidates(this.Parent.CardType?.CardName)) {
                        // Skips empty candidates, such as the trailing copy of a null card name.
                        if (!string.IsNullOrEmpty(candidate)) {
                            // The lookbehind requires the card name somewhere before the price
                            // without making it part of the match; the name is passed through
                            // OcrHelper.ExcapeExpressionString before it goes into the pattern.
                            var candidateString = string.Format("(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(candidate));
                            totalSearchLists[0] = candidateString;

                            foundObj = OcrHelper.SearchString(Parent.OcredString, totalSearchLists, this.IgnoreTotalList, false, 0, ValidateCardNameCandidate);
                            if (foundObj != null) {
                                break;
                            }
                        }
                    }
                }
                if (foundObj == null && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard) {
                    // The second pass uses CardType.Value instead of CardName, with its own
                    // validator.
                    foreach (var candidate in GetCardNameCandidates(this.Parent.CardType?.Value)) {
                        if (!string.IsNullOrEmpty(candidate)) {
                            var candidateString = string.Format("(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(candidate));
                            totalSearchLists[0] = candidateString;

                            foundObj = OcrHelper.SearchString(Parent.OcredString, totalSearchLists, this.IgnoreTotalList, false, 0, ValidateCardValueCandidate);
                            if (foundObj != null) {
                                break;
                            }
                        }
                    }
                }
                // Last card fallback: any price that follows the word CREDIT.
                if (foundObj == null && this.Parent.PaymentMethod.PaymentMethod == PaymentMethodOcredObject.EnumPaymentMethod.eCard) {
                    var candidate = "CREDIT";
                    var candidateString = string.Format("(?<={0}.*)" + Parent.PRICE_EXPRESSION, OcrHelper.ExcapeExpressionString(candidate));
                    totalSearchLists[0] = candidateString;

                    foundObj = OcrHelper.SearchString(Parent.OcredString, totalSearchLists, this.IgnoreTotalList, false, 0, ValidateCreditCandidate);
                }

                if (foundObj != null) {
                    price = this.Parent.SearchPrice(foundObj.OcredObj);
                }
            }


            // 合計値の検索
            if (price == null || price.Amount == 0) {
                // Runs when the payment-method search gave nothing or a zero amount, so a matched
                // 0.00 line does not block the keyword search.
                foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPurchaseList, IgnoreTotalList, true, 0, ValidatePurchaseCandidate);
                if (foundObj != null) {
                    price = this.Parent.SearchPrice(foundObj.OcredObj);
                }
            }

            // 更新
            if (price != null) {
                OcredObject tmp = price;
                this.Parent.OcredData.UpdateOcredObjectRect(ref tmp);
            }

            this.Parent.PurchasePrice = price;

            return price != null;
        }

        private bool ValidatePaymentMethodCandidate(ref CFoundObject canInfo) {
            // Accepts only text with a two-decimal amount, spaces allowed around the point, and
            // only when the parent's IsFoundValueOverOneDoller check passes; e.g. "12 . 34" passes
            // but "12.3" does not.
            if (Regex.IsMatch(canInfo.OcredObj.Value, ".*\\d[ ]?[.][ ]?\\d[ ]?\\d(?:\\b|[ .])") && Parent.IsFoundValueOverOneDoller(canInfo.OcredObj)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The remaining validators each accept a candidate only when the parent's
        /// IsFoundValueOverOneDoller check passes.
        /// </summary>
        private bool ValidateCardNameCandidate(ref CFoundObject canInfo) {
            if (Parent.IsFoundValueOverOneDoller(canInfo.OcredObj)) {
                return true;
            }
            return false;
        }
        private bool ValidateCardValueCandidate(ref CFoundObject canInfo) {
            if (Parent.IsFoundValueOverOneDoller(canInfo.OcredObj)) {
                return true;
            }
            return false;
        }
        private bool ValidateCreditCandidate(ref CFoundObject canInfo) {
            if (Parent.IsFoundValueOverOneDoller(canInfo.OcredObj)) {
                return true;
            }
            return false;
        }
        private bool ValidatePurchaseCandidate(ref CFoundObject canInfo) {
            if (Parent.IsFoundValueOverOneDoller(canInfo.OcredObj)) {
                return true;
            }
            return false;
        }
        #endregion

    }
}
