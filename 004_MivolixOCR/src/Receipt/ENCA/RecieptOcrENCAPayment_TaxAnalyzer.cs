using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Mivolix.OCR.Receipt.EN;
using Logic;

namespace Mivolix.OCR.Receipt.ENCA
{
    public class RecieptOcrENCAPayment_TaxAnalyzer : RecieptOcrENPayment_TaxAnalyzer
	{
        protected override string[] SearchTaxList
        {
            get
            {
                return(base.SearchTaxList
                    .Concat((new[]
                    {
                        // CA
                        "Sales T[ea]x " + Parent.PRICE_EXPRESSION_FORTAX
                    }))
                    .ToArray());
            }
        }

        protected override string[] IgnoreTexList
        {
            get
            {

                return(base.IgnoreTexList
                    .Concat((new[]
                    {
                        // for CA-EN_Receipt_Sample (3).jpg
                        "PURCHASE",
                        // for CA-EN_Receipt_Sample (20).jpg
                        "NON [Tl]AX ",
                        "TAX PRODUCT",
                        // for CA-EN_Receipt_Sample (29).png
                        "Cake",
                        // for CA-EN_Receipt_Sample (30).jpg
                        "Tax Free",
                        "TA\\d",
                        "TX\\d",
                        "TPS\\s\\(.{1,3}\\)\\sTAXE",
                        "TVQ\\s\\(.{1,7}\\)\\sTAXE",

                        //#0662
                        "T\\.P\\.S\\.\\s\\(Taxe\\)",
                        "T\\.V\\.[QO]\\.\\s\\(Taxe\\)",
                        "HST\\s\\(.{1,8}\\)\\sTax",
                        "RAKE",
                        "TAXE\\. FEDE[RP]AL[EL]"
                    }))
                    .ToArray());
            }
        }

        protected string[] IgnoreQSTTexList
        {
            get
            {

                // QST patterns must not take lines that match GST/TPS or other taxes. The extra
                // warehouse word is needed because its "OST" part reads like the start of a QST
                // label.
                return(
                    SearchGSTTPSTaxList
                    .Concat(
                        SearchOtherTaxList
                    .Concat(new[]
                    {
                        "COSTCO",
                        // V0 is mis-recognized for the QST start "OST" (Sample 2-155.png)
                        "OSTCO"
                    }))
                    .ToArray());
            }
        }

        protected string[] IgnoreOtherTaxList
        {
            get
            {

                // Other-tax matches exclude every named kind, so a line is never counted both as a
                // named tax and as other.
                return(
                    SearchHSTTaxList
                    .Concat(
                        SearchGSTTPSTaxList
                    .Concat(
                        SearchPSTTaxList
                    .Concat(SearchQSTTVQTaxList)))
                    .ToArray());
            }
        }

        private string[] SearchTPSTaxList
        {
            get
            {
                // ABCDEE for CA taxList with GST/QST/TPS/TVD pattern
                // TAX expression
                // T   (A|1|L|,,)
                // P   (B|6|,,1,2)
                // S   (C|S|,,5|Â,,s,Â,,,1,ChS)
                // G   (GIG)
                // S   (,,5)

                // TPS and everyting except TVQ , TVH , TVO
                // T   (But not same as TVQ)
                // P   (B|6|,,1|P0)
                //              None       (,,5|C,,9|Â,,s|Â,,,1)
                //             (ChS)       because confuse as TVD
                //               G         (GSig|GSi|GS|G,,5)
                //               S         (,,,,5)

                // T[.]P[.]S - T[.]V[.]Q  (need for JA-EN_Receipt_Sample(21).png)

                return(new string[]
                    {                            // move '.' to Parent.PRICE_EXPRESSION_FORTAX 
                        "\\b[TUI]PS((?!TV[QO0]|TVP).)*" + Parent.PRICE_EXPRESSION_FORTAX,  // <- CA sample(18)
                        "T[.]P[.]S((?!TV[QO0]).)*" + Parent.PRICE_EXPRESSION_FORTAX,// requried for EN CA Sample6 : T.P.S-T.V.Q
                        "\\bTPS\\/T[VU][RH]((?!TV[QO0]).)*" + Parent.PRICE_EXPRESSION_FORTAX,   // same as T.P.S NOTE::Sample2-254 WAS Not Found when I wrote "TPS." (need period spacefiller)
                        "\\bTPS((?!TV[QO0]).)*TAXE " + Parent.PRICE_EXPRESSION_FORTAX,

                        // use for JA-EN_Receipt_Sample(83).jpg 
                        // matches TPS/GST where the DFB-L-GST-SALESTAX pattern is null
                        "\\bTPS\\/GST((?!TV[QO0]).)*\\d{1,3}[\\,\\.]?\\d{1,2}\\b",   // TPS/GST must not cross another price!

                        // add match for things like JA sample16 .. where all we  have to match against is
                        "TPS - Carb[^VQ\\n]*" + Parent.PRICE_EXPRESSION_FORTAX

                }
                 );
            }
        }

        protected virtual string[] IgnoreTVQTaxList
        {
            get
            {
                // These keys are not joined onto any base list. A brace-like group such as
                // "[GST|PST|HST]" is a character class in regex, not a list of alternatives.
                return((new[]
                    {
                        "[GST|PST|HST] Reg" ,
                        "TOTAL",
                        "OST",
                        "TVH",
                    }));
            }
        }


        protected override string[] IgnoreTPSTaxList
        {
            get
            {
                // These words keep a TPS search off total lines, pressure units and PST or TV*
                // labels.
                return(base.IgnoreTPSTaxList
                    .Concat(new[]
                    {
                        // TPS - Carb.( 2.92 psi ... although looks like should be "HST" txt (#1384)
                        "TOTAL", "psi", "PST","TV[CQOU]"
                    })
                    .ToArray());
            }
        }

        public RecieptOcrENCAPayment_TaxAnalyzer(RecieptOcrENCAPaymentAnalyzer parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Method : AnalyzeElementMethod
        /// </summary>
        /// TP_GST
        /// TVQ_PST_HST
        /// TVH_PST_HST
        /// other
        public override bool AnalyzeElementMethod()
        { 
            CFoundObject foundObj = null;
            AmountOcredObject pTax = null;
            // The generic "sales tax" result is used only as a fallback total when no provincial
            // or federal part is found.
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchTaxList, IgnoreTexList, false, 0, null, "tax", 1); 
            if (foundObj != null)
            {    
                // Reliability drops by 3 per keyword index, so a match on a later, looser pattern
                // scores lower than one on the first.
                foundObj.OcredObj.AdjustReliability(-foundObj.KeywordIndex * 3, "Search Expression Index");
                pTax = Parent.SearchPrice(foundObj.OcredObj);
            }
            
            AmountOcredObject totalPrice = null;

            AmountOcredObject pHST = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchHSTTaxList, IgnoreHSTTexList);
            if (foundObj != null)
            {
                pHST = Parent.SearchPrice(foundObj.OcredObj);
            }

            AmountOcredObject pGST = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchGSTTPSTaxList, IgnoreGSTTexList);
            if (foundObj != null)
            {
                pGST = Parent.SearchPrice(foundObj.OcredObj);
            }

            AmountOcredObject pPST = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchPSTTaxList, IgnorePSTTexList);
            if (foundObj != null)
            {
                pPST = Parent.SearchPrice(foundObj.OcredObj);
            }
            // TVD may be replaced with TVQ, so calulate QST at first
            AmountOcredObject pQST = null;
            // This must run after the PST search so that the reset below can clear a PST value
            // taken from the same line.
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchQSTTVQTaxList, IgnoreQSTTexList);
            if (foundObj != null)
            {
                pQST = Parent.SearchPrice(foundObj.OcredObj);
                // The PST patterns can also catch the QST line, so a QST hit drops the PST value
                // and keeps it from being counted twice in the total.
                pPST = null;//When TVQ is found, TVD will be regarded as QST.
            }


            AmountOcredObject pOther = null;
            foundObj = OcrHelper.SearchString(Parent.OcredString, SearchOtherTaxList, IgnoreOtherTaxList);
            if (foundObj != null)
            {
                pOther = Parent.SearchPrice(foundObj.OcredObj);
                //We cannot create valid Others list because there are no enough information. 
            }

            if (pHST != null)
            {
                AddTaxValue(ref totalPrice, pHST);
                Parent.Tax_HST = pHST;
            }
            if (pGST != null)
            {
                AddTaxValue(ref totalPrice, pGST);
                Parent.Tax_GST = pGST;
            }
            if (pPST != null)
            {
                AddTaxValue(ref totalPrice, pPST);
                Parent.Tax_PST = pPST;
            }
            if (pQST != null)
            {
                AddTaxValue(ref totalPrice, pQST);
                Parent.Tax_QST = pQST;
            }
            if (pOther != null)
            {
                AddTaxValue(ref totalPrice, pOther);
                Parent.Tax_Other = pOther;
            }
            if (totalPrice == null)
            {
                // With no parts found, this may still be null. The method then returns false and
                // Parent.Tax becomes null.
                totalPrice = pTax;
            }

            // Rule: the kept parts must add up to the total, compared with exact equality. This
            // holds on a normal path, since the total is the sum of the parts. It fails when no
            // part was found and the total fell back to the generic sales tax, for example a total
            // of 1.30 against parts of 0. Then all split kinds are dropped and the whole total
            // stays as one HST amount.
            if ((totalPrice?.Amount ?? 0) !=
                ((Parent.Tax_HST?.Amount ?? 0) +
                (Parent.Tax_GST?.Amount ?? 0) +
                (Parent.Tax_PST?.Amount ?? 0) +
                (Parent.Tax_QST?.Amount ?? 0) +
                (Parent.Tax_Other?.Amount ?? 0)))
            {
                Parent.Tax_GST = null;
                Parent.Tax_PST = null;
                Parent.Tax_QST = null;
                Parent.Tax_Other = null;
                if (totalPrice != null)
                {
                    // The total is copied into a new object so that Tax_HST and Parent.Tax do not
                    // share one instance.
                    Parent.Tax_HST = new AmountOcredObject(totalPrice);
                }
            }
            if (Parent.Tax_HST != null)
            {
                OcredObject tempOcredObj = Parent.Tax_HST;
                Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObj);
            }
            if (Parent.Tax_GST != null)
            {
                OcredObject tempOcredObj = Parent.Tax_GST;
                Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObj);
            }
            if (Parent.Tax_PST != null)
            {
                OcredObject tempOcredObj = Parent.Tax_PST;
                Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObj);
            }
            if (Parent.Tax_QST != null)
            {
                OcredObject tempOcredObj = Parent.Tax_QST;
                Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObj);
            }
            if (Parent.Tax_Other != null)
            {
                OcredObject tempOcredObj = Parent.Tax_Other;
                Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObj);
            }
            // The total gets its rectangle updated on its own, because after summing it is a
            // separate object from every part.
            OcredObject tempOcredObjTot = totalPrice;
            Parent.OcredData?.UpdateOcredObjectRect(ref tempOcredObjTot);

            Parent.Tax = totalPrice;
            if (Parent?.Tax?.Amount != null)
            {
                Parent.Tax.Value = totalPrice?.Amount.ToString();
                // Each missing tax part counts as zero reliability in the sum.
                Parent.Tax.AdjustReliability((Parent.Tax_HST?.Reliability ?? 0) + (Parent.Tax_GST?.Reliability ?? 0) + (Parent.Tax_PST?.Reliability ?? 0) + (Parent.Tax_QST?.Reliability ?? 0) + (Parent.Tax_Other?.Reliability ?? 0), "Concat releabilith");
            }

            return ( totalPrice != null);
        }

    

        protected virtual void AddTaxValue(ref AmountOcredObject result, AmountOcredObject Price)
        {
            // Every found tax part sets the currency to Canadian dollars, even the first one
            // alone. No currency is set when nothing is found.
            Parent.Currency = new CurrencyOcredObject(CurrencyOcredObject.EnumCurrencyType.eCAD);
            if (result == null)
            {
                // The first part is copied, so later sums never change the object stored in
                // Parent.Tax_*.
                result = new AmountOcredObject(Price);
                result.Value=result.Amount.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                result.Amount += Price.Amount;
                result.Value = result.Amount.ToString(CultureInfo.InvariantCulture);
                // This is the gap between the two text spans, as the later start minus the
                // earlier end. Spans with Begin 100/End 110 and Begin 125/End 130 give 125 -
                // 110 = 15, so they merge into 100..130. Overlapping spans give a negative gap
                // and also merge. A gap of 30 or more drops the position info instead of
                // spanning unrelated text.
                if ((Math.Max(result.Begin, Price.Begin) -  Math.Min(result.End, Price.End)) < 30)
                {
                    result.Begin = Math.Min(result.Begin, Price.Begin);
                    result.End = Math.Max(result.End, Price.End);
                }
                else
                {
                    result.ResetRectInfo();
                }
            }
        }

        protected virtual string NormalizeReplaceHSTValue(string hstString)
        {
            if (!string.IsNullOrEmpty(hstString))
            {
                // The comma is turned into a dot before the numeric parse. "57,92" would otherwise
                // not read as 57.92.
                if (hstString.IndexOf(",") != -1)
                {
                    // We catch value as double.But double is not culture invariant.So convert "," to ".".
                    // Ex1 Fail in Case "HST ON B13% 57,92 7.53"
                    // French Canada uses "," as the decimal expression.
                    hstString = hstString.Replace(",", ".");
                }
                if (hstString.IndexOf("'") != -1)
                {
                    // in JA-EN_Receipt_Sample(11).jpg HST have  strange "H S T" as the "H ST" value will be up to "%ｚ(1384)"
                    hstString = hstString.Replace("\'", "");
                }
                if (OcrHelper.IsMatchExact(hstString, @"HST\sS\s\d\.[0-9][0-9]"))
                {
                    // Ex1 (@eom.01.jgp Fail in Case "HST S 2.20")
                    hstString = Regex.Replace(hstString, @"HST\sS\s", "");
                }
                // The check matches only the digit 5, but the replace removes any single digit
                // after "HST".
                if (OcrHelper.IsMatchExact(hstString, @"HST\s5\s0\.[0-9][0-9]"))
                {
                    // Ex1 (@eom.03.jgp Fail in Case "HST 5 0.08")
                    hstString = Regex.Replace(hstString, @"HST\s\d\s", "");
                }
                if (OcrHelper.IsMatchExact(hstString, @"HST\s8\-\s[1-9]\.[0-9][0-9]"))
                {
                    // Ex1 Fail in Case "HST 8- 0.07"
                    hstString = Regex.Replace(hstString, @"HST\s8\-\s", "");
                }
                // #0531 Delete values between different prices. Such as 'HST 7% 63 4.41'(Sample2-290.png)
                if (OcrHelper.IsMatchExact(hstString, @"HST.*\d\%\s\d{1,6}.*\d\.\d{2}"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s\d\%\s\d{1,6}\s", "");
                }
                // #0540 Delete values between different prices. Such as 'HST on $28.67 3.73'(Sample2-187.jpg)
                if (OcrHelper.IsMatchExact(hstString, @"HST.*\son\s\$\d{1,2}\.\d{1,2}\s*\d{1,2}\.\d{1,2}"))
                {
                    hstString = Regex.Replace(hstString, @"HST.*\son\s\$\d{1,2}\.\d{1,2}\s*", "");
                }
                // #0606 Delete values between different prices. Such as 'HST 3/ 0.03'(Sample2-418.jpg)
                if (OcrHelper.IsMatchExact(hstString, @"HST\s\d{1,2}\/\s\d{1,2}\.\d{1,2}"))
                {
                    hstString = Regex.Replace(hstString, @"HST\s\d{1,2}\/\s", "");
                }


            }


            return hstString;
        }

        protected virtual bool SearchSameHSTValue(List<string> addedHSTValueList, CFoundObject HSTFoundObj)
        {
            // This uses ordinal, case-sensitive comparison against the found object's raw text
            // Value, not its parsed amount.
            for (int i = 0; i < addedHSTValueList.Count; i++)
            {
                if (string.Equals(addedHSTValueList[i], HSTFoundObj.OcredObj.Value))
                {
                    return true;
                }
            }
            return false;
        }

}
}
