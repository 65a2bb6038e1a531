/*
 * Identifies the card brand by running each card search entry against the receipt text. The French
 * ignore phrases are passed to every search. A brand is recorded only when exactly one entry
 * matches; a second match discards the result as ambiguous.
 */
using Mivolix.OCR.Receipt.EN;
using Mivolix.OCR.Receipt.ENCA;

namespace Mivolix.OCR.Receipt.FR
{
    /// <summary>
    /// カード種を解析します。
    /// </summary>
    public class RecieptOcrFRPayment_CardTypeAnalyzer : RecieptOcrENCAPayment_CardTypeAnalyzer
    {
        #region プロパティ

        /// <summary>
        /// 無視する文字です。
        /// </summary>
        protected string[] strIgnoreCardStr = new string[]{
            "CARTE MASTER CARD PC",
            @"PC A[UV]E[C\:] LA CARTE MASTERCARD",
        };

        #endregion

        public RecieptOcrFRPayment_CardTypeAnalyzer(RecieptOcrFRPaymentAnalyzer parent) : base(parent)
        {
        }

        /// <summary>
        /// 解析を実行します。
        /// </summary>
        /// <returns></returns>
        public override bool AnalyzeElementMethod()
        {
            CardTypeOcredObject cardTypeOcred = null;

            foreach (RecieptOcrENPayment_CardTypeAnalyzer.CardSearchInfo cardSearchInfo in SearchCardInfoList)
            {
                CFoundObject foundObj = OcrHelper.SearchString(Parent.OcredString, cardSearchInfo.SearchList, strIgnoreCardStr, false, 0, null, null, 1);

                if (foundObj != null)
                {
                    if (cardTypeOcred == null)
                    {
                        cardTypeOcred = new CardTypeOcredObject(foundObj.OcredObj, cardSearchInfo.CardName);
                        // Value is overwritten with the brand name; the payment-method analyzer
                        // compares Value with "Interac".
                        cardTypeOcred.Value = cardSearchInfo.CardName;

                    }
                    else
                    {
                        // A second brand match makes the result ambiguous, so nothing is recorded
                        // and the remaining entries are not searched.
                        cardTypeOcred = null;
                        break;
                    }
                }
            }

            if (cardTypeOcred != null)
            {
                OcredObject ocredObject = cardTypeOcred;
                Parent.OcredData.UpdateOcredObjectRect(ref ocredObject);
            }
            // Set to null when no brand or several brands matched.
            Parent.CardType = cardTypeOcred;
            return cardTypeOcred != null;
        }
    }
}
