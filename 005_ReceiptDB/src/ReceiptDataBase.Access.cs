/*
 * Instance-side data access for the receipt database: each data method takes a shared lock and
 * forwards to a static table manager, passing the single SqliteConnection this object owns. List
 * queries are copied into arrays before the lock is released. Most methods are single
 * pass-throughs. AddReceipt, DeleteReceipt, CombineReceipt and RemoveReceiptImage chain several
 * table-manager calls to keep receipts, their images and page references in step. The C# lock is
 * reentrant, which lets RemoveReceiptImage and VendorExtensionInfoDictionary call other locked
 * methods of this class from inside their own lock.
 */
using Microsoft.Data.Sqlite;
using ReceiptDB.Database.TableManager;
using ReceiptDB.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ReceiptDB
{
    partial class ReceiptDataBase
    {
        /// <summary>
        /// Guards every use of Connection by the data methods and by Open and Close; IsOpen reads
        /// the connection without taking it.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// The connection is opened here, so a file that cannot be opened throws from the
        /// constructor. The static initialisation methods rely on that and catch it. Pooling is
        /// off so that Dispose really closes the file before ReCreateDataBase deletes it.
        /// </summary>
        public ReceiptDataBase(string path)
        {
            Connection = new SqliteConnection($"Data Source={path};Pooling=False");
            if (Connection != null)
            {
                Open();
            }
        }
        /// <summary>
        /// On the finalizer path, Dispose(false) only marks the object disposed and neither closes
        /// nor disposes the connection.
        /// </summary>
        ~ReceiptDataBase()
        {
           Dispose(false);
        }
        /// <summary>
        /// True only when a connection exists and its state is exactly Open; Connecting, Broken or
        /// any other state gives false.
        /// </summary>
        public bool IsOpen()
        {
            return Connection != null && Connection.State == System.Data.ConnectionState.Open ? true : false;
        }
        /// <summary>
        /// Returns true only when this call moved a closed connection to open. An already open,
        /// missing or broken connection gives false, and an exception from Connection.Open
        /// propagates to the caller.
        /// </summary>
        public bool Open()
        {
            lock (_lock)
            {
                if (Connection != null && Connection.State == System.Data.ConnectionState.Closed)
                {
                    Connection.Open();
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Closing an already closed or missing connection does nothing.
        /// </summary>
        public void Close()
        {
            lock (_lock)
            {
                if (IsOpen())
                {
                    Connection.Close();
                }
            }
        }
        #region "Receipt"
        public ReceiptInfo ReceiptInfoAtId(long receiptId)
        {
            lock (_lock)
            {
                return ReceiptTableManager.ReceiptInfoAtId(Connection, receiptId);
            }
        }
        public IEnumerable<ReceiptInfo> Receipts()
        {
            lock (_lock)
            {
                // ToArray reads every row while the lock is held, so the caller never enumerates
                // the connection after the lock is released.
                return ReceiptTableManager.EnumInfos(Connection).ToArray();
            }
        }
        public ReceiptInfo AddReceipt(ReceiptInfo receiptInfo, ImageInfo[] images, bool isLoadLastVendor = false)
        {
            lock (_lock)
            {
                // A null result or an Id of 0 counts as failure; in that case no images are
                // written and null is returned.
                var addReceiptInfo = ReceiptTableManager.AddReceipt(Connection, receiptInfo, isLoadLastVendor);
                if (addReceiptInfo != null && addReceiptInfo.Id != 0)
                {
                    // Images are attached under the id returned by the insert, not under the id in
                    // the caller's receiptInfo.
                    ImageTableManager.AddReceiptImage(Connection, addReceiptInfo.Id, images);
                    return addReceiptInfo;
                }
                return null;
            }
        }
        public bool UpdateReceiptInfo(ReceiptInfo receiptInfo, string[] properties, bool isUpdateLastVendor = false)
        {
            lock (_lock)
            {
                return ReceiptTableManager.UpdateReceiptInfo(Connection, receiptInfo, properties, isUpdateLastVendor);
            }
        }
        public void DeleteReceipt(long receiptId)
        {
            lock (_lock)
            {
                // The receipt row and its image rows are removed by two separate calls, in this
                // order.
                ReceiptTableManager.DeleteAtId(Connection, receiptId);
                ImageTableManager.DeleteReceiptsImage(Connection, receiptId);
            }
        }

        public bool CombineReceipt(ReceiptInfo receiptInfo, List<ReceiptInfo> addReceipt)
        {
            lock (_lock)
            {
                // Null inputs or an empty list return false before anything is written.
                if (receiptInfo == null || addReceipt == null || addReceipt.Count <= 0)
                {
                    return false;
                }
                // CombineImages receives the target id and the source ids while the source
                // receipts still exist. Only after the target's info is saved, with a null
                // property list, are the source rows deleted.
                var ids = addReceipt.Select(x => x.Id).ToList();
                ImageTableManager.CombineImages(Connection, receiptInfo.Id, ids);
                ReceiptTableManager.UpdateReceiptInfo(Connection, receiptInfo, null, false);
                ReceiptTableManager.DeleteAtIds(Connection, ids);
                return true;
            }
        }
        public ReceiptInfo RemoveReceiptImage(long receiptId, long imageId)
        {
            lock (_lock)
            {
                try
                {
                    // A receipt keeps at least one image: with one image or none, the call returns
                    // null and changes nothing.
                    var images = EnumReceiptImages(receiptId).ToList();
                    if (images.Count <= 1)
                    {
                        return null;
                    }
                    var receiptInfo = ReceiptInfoAtId(receiptId);
                    if (receiptInfo == null)
                    {
                        return null;
                    }
                    var updatePageNumber = new Dictionary<long, long>();
                    // A value of -1 means the image has not been found yet. It stays -1 when
                    // imageId is not among the receipt's images, and the method then returns null
                    // before any write.
                    var removePageNumber = (long)-1;
                    // Images that come after the removed one, in the returned order, move one page
                    // down. Example: ids 10, 11 and 12 on pages 1, 2 and 3; removing 11 gives
                    // removePageNumber 2 and updatePageNumber {12: 2}, and image 10 is untouched.
                    foreach (var x in images.Select((value, index) => new { index, value }))
                    {
                        if (x.value.Id == imageId)
                        {
                            removePageNumber = x.value.PageNumber;
                        }
                        else if (removePageNumber != -1)
                        {
                            updatePageNumber[x.value.Id] = x.value.PageNumber - 1;
                        }
                    }
                    if (removePageNumber == -1)
                    {
                        return null;
                    }
                    // The remaining pages are renumbered first, and then the image row itself is
                    // deleted.
                    ImageTableManager.UpdatePageNumber(Connection, updatePageNumber);
                    ImageTableManager.DeleteItem(Connection, imageId);

                    var updateProps = new List<string>();
                    // Every ReceiptInfo property whose value is exactly of type DBRect, and points
                    // at the removed page or a later one, shifts one page down. A derived type
                    // would not pass the exact type test.
                    foreach (var item in receiptInfo.GetType().GetProperties())
                    {
                        var value = typeof(ReceiptInfo).GetProperty(item.Name)?.GetValue(receiptInfo);
                        if (value != null && value.GetType() == typeof(DBRect))
                        {
                            // DBRect is a reference type here, so decrementing Page changes the
                            // object held by receiptInfo; SetValue is still needed to store null.
                            var rect = (value as DBRect);
                            if (rect != null && rect.Page >= removePageNumber)
                            {
                                // Example with page 2 removed: a rectangle on page 3 moves to 2
                                // and one on page 2 moves to 1. With page 1 removed, a rectangle
                                // on page 1 reaches 0 and is cleared to null.
                                rect.Page -= 1;
                                if (rect.Page <= 0)
                                {
                                    rect = null;
                                }
                                typeof(ReceiptInfo).GetProperty(item.Name)?.SetValue(receiptInfo, rect);
                                updateProps.Add(item.Name);
                            }
                        }
                    }
                    if (updateProps.Count > 0)
                    {
                        // Only the changed property names are written back; this takes the lock
                        // again, which the reentrant lock allows.
                        UpdateReceiptInfo(receiptInfo, updateProps.ToArray());
                    }
                    return receiptInfo;
                }
                catch
                {
                }
            }
            // Reached only after an exception was swallowed inside the lock. Page and image
            // changes written before the failure are not undone.
            return null;
        }
        #region "Receipt Image"
        public IEnumerable<ImageInfo> EnumReceiptImages(long receiptId)
        {
            lock (_lock)
            {
                return ImageTableManager.EnumReceiptImages(Connection, receiptId).ToArray();
            }
        }
        /// <summary>
        /// Rotation is addressed by receipt id and page number rather than by image id.
        /// </summary>
        public void UpdateRotation(long receiptId, long page, RotateType rotate)
        {
            lock (_lock)
            {
                ImageTableManager.UpdateRotation(Connection, receiptId, page, rotate);
            }
        }
        #endregion
        #endregion
        #region "LastVendorSet"
        public IEnumerable<LastVendorSet> LastVendorSets(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return LastVendorSetTableManager.EnumInfos(Connection).ToArray();
            }
        }
        #endregion
        #region "Vendor"
        public IEnumerable<VendorInfo> Vendors(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return VendorTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        /// <summary>
        /// The count comes from the receipt table, as the number of receipts that refer to the
        /// given vendor.
        /// </summary>
        public int ReferenceCount(VendorInfo vendorInfo)
        {
            lock (_lock)
            {
                return ReceiptTableManager.ReferenceCount(Connection, vendorInfo);
            }
        }
        /// <summary>
        /// Returns the id for a vendor text; the create flag is passed through unchanged to the
        /// table manager.
        /// </summary>
        public long VendorValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return VendorTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        /// <summary>
        /// Returns false only for a null vendorInfo, and otherwise true after the call, whatever
        /// the table manager did. The IsVisible property of the passed object is not changed here.
        /// </summary>
        public bool UpdateVisible(VendorInfo vendorInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (vendorInfo != null)
                {
                    VendorTableManager.UpdateVisible(Connection, vendorInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        public Dictionary<string, Dictionary<string, List<string>>> VendorExtensionInfoDictionary(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                // Result shape: vendor text -> { Tel table name -> phone values, URL table name ->
                // URL values }. Both lists are filtered by the same visibility flag as the
                // vendors.
                var vendors = new Dictionary<string, Dictionary<string, List<string>>>();
                // Vendors() locks again on the same thread, which the reentrant lock allows.
                foreach (var item in Vendors(isVisbleOnly))
                {
                    // Vendors with a null or empty value are left out. When two vendors share a
                    // value, the later one in the enumeration replaces the earlier one.
                    if (!string.IsNullOrEmpty(item.Value))
                    {
                        var ext = new Dictionary<string, List<string>>();
                        var ext_tel = new List<string>();
                        var ext_url = new List<string>();
                        foreach (var tel in TelTableManager.EnumInfos(Connection, item.Id, isVisbleOnly))
                        {
                            ext_tel.Add(tel.Value);
                        }
                        foreach (var url in URLTableManager.EnumInfos(Connection, item.Id, isVisbleOnly))
                        {
                            ext_url.Add(url.Value);
                        }
                        ext[TelTableManager.TableName] = ext_tel;
                        ext[URLTableManager.TableName] = ext_url;
                        vendors[item.Value] = ext;
                    }
                }
                return vendors;
            }
        }
        #endregion
        #region "Category"
        public IEnumerable<CategoryInfo> Categories(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CategoryTableManager.EnumCategories(Connection, isVisbleOnly).ToArray();
            }
        }
        public IEnumerable<CategoryInfo> SubCategories(long categoryId, bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CategoryTableManager.EnumSubCategories(Connection, categoryId, isVisbleOnly).ToArray();
            }
        }
        /// <summary>
        /// Same lookup as the id overload, but keyed by a category string.
        /// </summary>
        public IEnumerable<CategoryInfo> SubCategories(string category, bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CategoryTableManager.EnumSubCategories(Connection, category, isVisbleOnly).ToArray();
            }
        }
        /// <summary>
        /// Resolves a category and sub-category text pair to a single id; the create flag is passed
        /// to the table manager.
        /// </summary>
        public long CategoryValuesId(string category, string subCategory, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return CategoryTableManager.ValuesId(Connection, category, subCategory, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(CategoryInfo categoryInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (categoryInfo != null)
                {
                    CategoryTableManager.UpdateVisible(Connection, categoryInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "Currency"
        public IEnumerable<CurrencyInfo> Currencies(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CurrencyTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        /// <summary>
        /// Same id lookup pattern as VendorValuesId, applied to the currency table; the card type,
        /// card number, payment account and payment method regions below repeat it for their own
        /// tables.
        /// </summary>
        public long CurrencyValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return CurrencyTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(CurrencyInfo currencyInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (currencyInfo != null)
                {
                    CurrencyTableManager.UpdateVisible(Connection, currencyInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "CardType"
        public IEnumerable<CardTypeInfo> CardTypes(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CardTypeTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        public long CardTypeValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return CardTypeTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(CardTypeInfo cardTypeInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (cardTypeInfo != null)
                {
                    CardTypeTableManager.UpdateVisible(Connection, cardTypeInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "Card Number"
        public IEnumerable<CardNumberInfo> CardNumbers(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return CardNumberTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        public long CardNumberValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return CardNumberTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(CardNumberInfo cardNumberInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (cardNumberInfo != null)
                {
                    CardNumberTableManager.UpdateVisible(Connection, cardNumberInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "PaymentAccount"
        public IEnumerable<PaymentAccountInfo> PaymentAccounts(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return PaymentAccountTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        public long PaymentAccountValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return PaymentAccountTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(PaymentAccountInfo paymentAccountInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (paymentAccountInfo != null)
                {
                    PaymentAccountTableManager.UpdateVisible(Connection, paymentAccountInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "PaymentMethod"
        public IEnumerable<PaymentMethodInfo> PaymentMethods(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return PaymentMethodTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        public long PaymentMethodValuesId(string value, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return PaymentMethodTableManager.ValuesId(Connection, value, isCreateIfNotExist);
            }
        }
        public bool UpdateVisible(PaymentMethodInfo paymentMethodInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (paymentMethodInfo != null)
                {
                    PaymentMethodTableManager.UpdateVisible(Connection, paymentMethodInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
        #region "SalesTax"
        public IEnumerable<SalesTaxInfo> SaleTaxes(bool isVisbleOnly = true)
        {
            lock (_lock)
            {
                return SalesTaxTableManager.EnumInfos(Connection, isVisbleOnly).ToArray();
            }
        }
        /// <summary>
        /// Looked up by tax name, unlike the other lists, which use a value string.
        /// </summary>
        public long SalesTaxNamesId(string name, bool isCreateIfNotExist)
        {
            lock (_lock)
            {
                return SalesTaxTableManager.NamesId(Connection, name, isCreateIfNotExist);
            }
        }
        /// <summary>
        /// Sets the rate for a tax name; the meaning of the returned number is defined by
        /// SalesTaxTableManager.UpdateRate.
        /// </summary>
        public long UpdateSalesTaxRate(string name, decimal rate)
        {
            lock (_lock)
            {
                return SalesTaxTableManager.UpdateRate(Connection, name, rate);
            }
        }
        public bool UpdateVisible(SalesTaxInfo saleTaxInfo, bool isVisible)
        {
            lock (_lock)
            {
                if (saleTaxInfo != null)
                {
                    SalesTaxTableManager.UpdateVisible(Connection, saleTaxInfo.Id, isVisible);
                    return true;
                }
                return false;
            }
        }
        #endregion
    }
}
