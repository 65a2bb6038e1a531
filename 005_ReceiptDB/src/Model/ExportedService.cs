using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ReceiptDB.Model
{
    /// <summary>
    /// エクスポート先サービス種別
    /// </summary>
    [Flags]
    public enum ExportedService
    {
        /// <summary>
        /// QuickBooks Online
        /// </summary>
        QuickBooks = 0x01,

        /// <summary>
        /// QuickBooks Desktop
        /// </summary>
        QuickDesktop = 0x02,

        /// <summary>
        /// Quicken
        /// </summary>
        Quicken = 0x04,

        /// <summary>
        /// TurboTax
        /// </summary>
        TurboTax = 0x08,

        /// <summary>
        /// Xero
        /// </summary>
        Xero = 0x10,

        /// <summary>
        /// MYOB
        /// </summary>
        Myob = 0x20,

        /// <summary>
        /// MYOB Desktop
        /// </summary>
        MyobDesktop = 0x40,

    }
}
