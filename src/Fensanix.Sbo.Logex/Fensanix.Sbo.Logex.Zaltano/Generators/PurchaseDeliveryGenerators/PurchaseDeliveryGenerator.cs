/*
 * Builds one purchase delivery note from a set of received logistic units and adds it inside a
 * single transaction scope. Each public method walks the logistic units and the items on them. For
 * each unit it resolves or creates a logistic unit ID and its SSCC, and for each item it looks up
 * the reception quality status and item data. An item with a purchase order reference is spread
 * over that order's open lines, with already-assigned quantities tracked per order line for the
 * duration of the call; an item without one becomes a single unreferenced line. The collected
 * DocumentInfo is converted to a new business object and added, and the resulting document number
 * is returned together with the logistic unit IDs. The non-batch method also resolves item
 * transactional info keys, packaging types and serial number keys, and links the serials to the
 * note once it has been added.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data;
using System.Transactions;
using Fensanix.Foundation;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Generics;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Fensanix.Sbo.Logex.Data.Generators.PurchaseDeliveryGenerators;
using Fensanix.Sbo.Logex.Data.Providers;
using Fensanix.Sbo.Logex.Data.Utilities;

namespace Fensanix.Sbo.Logex.Zaltano.Generators.PurchaseDeliveryGenerators 
{
    /// <summary>
    /// Generates purchase delivery notes for goods receipt; every provider it creates is built on
    /// the connection held in Connection.
    /// </summary>
    public class PurchaseDeliveryGenerator : SboProvider, IPurchaseDeliveryGenerator
    {
        #region Constructors

        /// <summary>
        /// Assigns no connection here, unlike the overload below.
        /// </summary>
        public PurchaseDeliveryGenerator()
            : base()
        {
        }
        public PurchaseDeliveryGenerator(SboConnection conn)
            : base()
        {
            // The given connection is stored as Connection, from which the OSE, logistic unit,
            // item and command providers below are created.
            Connection = (TordeniaDbConnection)conn;
        }

        #endregion

        #region Members

        /// <summary>
        /// Logger for the declaring type; it is handed to the FensanixErrors factories so the
        /// errors thrown below are logged under this class.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region IPurchaseDeliveryGenerator Members

        /// <summary>
        /// Repeats the whole set of logistic units batchReceivingCount times into one delivery note
        /// and returns the note number with every logistic unit ID used, repeats included.
        /// </summary>
        public KeyValuePair<Int32, Collection<Int32>> AddPurchaseDeliveryNoteListOfLogisticUnitsBatchReceiving(Dictionary<String, TordeniaParameterValue> parameters, String cardCode, String storageLocationCode,
        Collection<LogisticUnitGoodsReceipt> logisticUnits, Double batchReceivingCount, String sscc, String supplierPalletNumber, String supplierRef)
        {
            Validate.IsNotNull(cardCode, "CardCode");
            Validate.IsNotNull(storageLocationCode, "StorageLocationCode");
            Int32 dldeNumber = -1;
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2
            // passes and 3.5 gives 4; zero or a negative count skips the loop, and the note is
            // built with no lines.
            Int32 batchReceivingCountCasted = Convert.ToInt32(batchReceivingCount);

            Collection<Int32> logisticUnitIds = new Collection<Int32>();
            // Maps "DocEntry|LineNum" to the quantity already put on lines in this call; the
            // recordset's open quantity does not yet reflect lines queued in dlde, so without this
            // two items could both take the same open quantity.
            Dictionary<String, Double> dictOPQtyConversion = new Dictionary<String, Double>();

            // The lookups, ID creation and the final AddBO all run before scope.Complete, so an
            // exception thrown anywhere below leaves the scope uncompleted.
            using (TransactionScope scope = TordeniaDbConnection.GetNewTransactionScope())
            {
                DocumentInfo dlde = new DocumentInfo();
                TordeniaPurchaseDeliveryNoteProvider tordeniaPurchaseDeliveryNoteProvider = new TordeniaPurchaseDeliveryNoteProvider(SboConnection);

                var oseProvider = new TordeniaOseProvider(Connection);
                // Looked up once; its SboWarehouseCode is written on every line of the note.
                TordeniaOseWarehouseInfo warehouse = oseProvider.GetTordeniaWarehouseInfo(storageLocationCode);
                
                var logisticUnitIDProvider = new TordeniaLogisticUnitIDProvider(Connection);
                TordeniaItemAllConnectionsProvider tordeniaItemAllConnectionsProvider = new TordeniaItemAllConnectionsProvider(Connection);

                dlde.CardCode = cardCode;
                // Each pass re-reads the same logistic units, so with a count of 3 and one unit
                // carrying ID 7, logisticUnitIds ends as {7, 7, 7}; a unit without an ID asks
                // NewLogisticUnitID for one on every pass.
                for (Int32 j = 0; j < batchReceivingCountCasted; j++)
                {
                    foreach (LogisticUnitGoodsReceipt logisticUnit in logisticUnits)
                    {
                        Int32? logisticUnitId = logisticUnit.LogisticUnitId;
                        if (logisticUnitId.HasValue)
                        {
                            logisticUnitId = logisticUnit.LogisticUnitId;
                        }
                        else if (!String.IsNullOrEmpty(sscc))
                        {
                            // Only reached when the unit has no ID; the method-level sscc and
                            // supplierPalletNumber are used for every such unit.
                            logisticUnitId = logisticUnitIDProvider.NewLogisticUnitID(sscc, supplierPalletNumber);
                        }
                        // Stays null when no ID could be resolved, so those lines carry neither a
                        // logistic unit key nor an SSCC.
                        string logisticUnitSSCC = null;
                        if (logisticUnitId.HasValue)
                        {
                            logisticUnitIds.Add(logisticUnitId.Value);
                            logisticUnitSSCC = logisticUnitIDProvider.GetSSCCByLUID(logisticUnitId.Value);
                        }

                        foreach (LogisticUnitItemGoodReceipt lugr in logisticUnit.ItemsOnLogisticUnit)
                        {
                            TordeniaItemInfo tordeniaItemInfo;
                            // Besides the quality status, this fills tordeniaItemInfo, whose
                            // purchase unit of measure and items per purchase unit are used for
                            // the lines below.
                            String qualityStatusCodeReception = tordeniaItemAllConnectionsProvider.GetQualityStatusCodeReception(lugr.ItemCode, lugr.BatchNumber1, out tordeniaItemInfo);

                            // Items referencing a purchase order are split over its open lines;
                            // all others fall through to the unreferenced line after the continue.
                            if (lugr.PODocEntry != null)
                            {
                                //Purchase delivery note with reference
                                var poCommand = new TordeniaCommandProviderInternal(Connection);
                                // Fetches the open lines of that order for this item and card
                                // code; each row supplies LineNum and OpenCreQty.
                                using (ISboRecordset poRecordSet = poCommand.RunQuery(SboCommands.GetQtyLineNumFromOpenPurchaseOrderLines(lugr.PODocEntry, lugr.ItemCode, cardCode, Connection.DbCultureInfo)))
                                {
                                    // Throws before AddBO, so no note is added when an item has no
                                    // open order line.
                                    if (poRecordSet.RecordCount == 0)
                                    {
                                        throw new FensanixException(FensanixErrors.NoOpenPOLineFoundForItemCode(s_log, lugr.PODocEntry, lugr.ItemCode, cardCode));
                                    }

                                    // Quantity still to be placed; it shrinks as earlier order
                                    // lines absorb part of it.
                                    Double quantity = lugr.Quantity;
                                    Int32 i = 1;
                                    // Example: 10 received against two rows open 4 and 20 gives a
                                    // line of 4 on the first row (remaining 6), then the last row
                                    // takes the remaining 6 and the loop breaks.
                                    while (!poRecordSet.EoF)
                                    {
                                        DocumentLineInfo dldl = new DocumentLineInfo();
                                        dldl.BaseType = SboLinkDocumentType.PurchaseOrder;
                                        dldl.BaseEntry = lugr.PODocEntry.Value;
                                        // BaseEntry comes from the item's own PODocEntry here, so
                                        // every line points to that one order.
                                        dldl.BaseLine = Convert.ToInt32(poRecordSet["LineNum"]);
                                        dldl.ItemCode = lugr.ItemCode;
                                        // A per-item override location wins over the method's
                                        // storage location.
                                        dldl.StorageLocationCode = (String.IsNullOrEmpty(lugr.OverrideLocationCode) ? storageLocationCode : lugr.OverrideLocationCode);
                                        dldl.LogisticUnitIdentKey = logisticUnitId;
                                        dldl.SSCC = logisticUnitSSCC;
                                        dldl.IsLogisticCarrier = lugr.IsLogisticCarrierForLogisticUnit;
                                        dldl.WarehouseCode = warehouse.SboWarehouseCode;
                                        dldl.QualityStatusCode = qualityStatusCodeReception;
                                        dldl.Uom = tordeniaItemInfo.PurchaseUom;
                                        dldl.QuantityPerUom = tordeniaItemInfo.NumberOfItemsPerPurchaseUnit;
                                        dldl.BestBeforeDate = lugr.BestBeforeDate;
                                        dldl.BatchNumber1 = lugr.BatchNumber1;
                                        dldl.BatchNumber2 = lugr.BatchNumber2;

                                        if (lugr.QuantityUom2 != null)
                                        {
                                            dldl.QuantityUom2 = lugr.QuantityUom2;
                                        }
                                        if (!String.IsNullOrEmpty(lugr.Uom2))
                                        {
                                            dldl.Uom2 = lugr.Uom2;
                                        }

                                        // computing the quantity, taking in account deliveries that do not have the entire line's quantity
                                        String currentKey = dldl.BaseEntry.Value.ToString() + "|" + dldl.BaseLine.Value.ToString();
                                        Double openPoQuantity = Convert.ToDouble(poRecordSet["OpenCreQty"]);

                                        // When an earlier item already used part of this line, its
                                        // open quantity is reduced by that amount; the first visit
                                        // registers the key with 0.
                                        if (dictOPQtyConversion.ContainsKey(currentKey))
                                        {
                                            openPoQuantity = openPoQuantity - dictOPQtyConversion[currentKey];
                                        }
                                        else
                                        {
                                            dictOPQtyConversion.Add(currentKey, 0);
                                        }

                                        // A row takes only its open quantity while further rows
                                        // remain and it cannot hold the whole rest; the last row
                                        // always takes all that remains, even beyond its open
                                        // quantity.
                                        if (poRecordSet.RecordCount > i && openPoQuantity < quantity)
                                        {
                                            quantity -= openPoQuantity;
                                            dldl.Quantity = openPoQuantity;
                                            // A row left with no open quantity gets no line;
                                            // quantity is reduced by that amount, which is 0 in
                                            // this case.
                                            if (openPoQuantity > 0)
                                            {
                                                dictOPQtyConversion[currentKey] += dldl.Quantity;
                                                dlde.DocumentLines.Add(dldl);
                                            }
                                        }
                                        else
                                        {
                                            // The remainder goes on this row and is recorded as
                                            // used, so later items see less open quantity here.
                                            dldl.Quantity = quantity;
                                            dictOPQtyConversion[currentKey] += dldl.Quantity;
                                            dlde.DocumentLines.Add(dldl);
                                            // Stops at the first row that absorbs the remainder;
                                            // rows after it are not visited.
                                            break;
                                        }

                                        poRecordSet.MoveNext();
                                        i++;
                                    }
                                }
                                // Skips the unreferenced-line code below for items that were
                                // placed on order lines.
                                continue;
                            }

                            // Purchase delivery note w/o reference

                            DocumentLineInfo dldl1 = new DocumentLineInfo();
                            // The line is added to the note first and filled afterwards.
                            dlde.DocumentLines.Add(dldl1);

                            dldl1.ItemCode = lugr.ItemCode;
                            dldl1.Quantity = lugr.Quantity;
                            dldl1.StorageLocationCode = (String.IsNullOrEmpty(lugr.OverrideLocationCode) ? storageLocationCode : lugr.OverrideLocationCode);
                            dldl1.LogisticUnitIdentKey = logisticUnitId;
                            dldl1.SSCC = logisticUnitSSCC;
                            dldl1.IsLogisticCarrier = lugr.IsLogisticCarrierForLogisticUnit;
                            dldl1.WarehouseCode = warehouse.SboWarehouseCode;
                            dldl1.QualityStatusCode = qualityStatusCodeReception;
                            // Items per unit comes from the item master here, not from the
                            // received item.
                            dldl1.QuantityPerUom = tordeniaItemInfo.NumberOfItemsPerPurchaseUnit;

                            if (lugr.QuantityUom2 != null)
                            {
                                dldl1.QuantityUom2 = lugr.QuantityUom2;
                            }
                            if (!String.IsNullOrEmpty(lugr.Uom2))
                            {
                                dldl1.Uom2 = lugr.Uom2;
                            }

                            dldl1.BestBeforeDate = lugr.BestBeforeDate;
                            dldl1.BatchNumber1 = lugr.BatchNumber1;
                            dldl1.BatchNumber2 = lugr.BatchNumber2;
                            dldl1.Uom = tordeniaItemInfo.PurchaseUom;
                        }
                    }
                }
                // The note is built only after all logistic units and passes have been processed,
                // so all lines land on a single document.
                using (TordeniaPurchaseDeliveryNote bo = tordeniaPurchaseDeliveryNoteProvider.GetNewBO())
                {
                    // Copies the collected header and lines from dlde onto the new business
                    // object.
                    DocumentInfoHelper.ConvertDocumentInfoToNewBO(dlde, bo, tordeniaPurchaseDeliveryNoteProvider);
                    if (!String.IsNullOrEmpty(supplierRef))
                    {
                        bo.SupplierRef = supplierRef;
                    }

                    // The value returned by AddBO is used as the note number in the result.
                    dldeNumber = Convert.ToInt32(tordeniaPurchaseDeliveryNoteProvider.AddBO(bo));
                }
                // Reached only when every step above succeeded.
                scope.Complete();
            }

            return new KeyValuePair<Int32, Collection<Int32>>(dldeNumber, logisticUnitIds);
        }

        /// <summary>
        /// Adds one delivery note for the given logistic units and returns its number with the
        /// distinct logistic unit IDs used; it also handles SSCC sharing between units, item
        /// transactional keys, packaging types and serial numbers.
        /// </summary>
        public KeyValuePair<Int32, Collection<Int32>> AddPurchaseDeliveryNoteListOfLogisticUnits(Dictionary<String, TordeniaParameterValue> parameters, String cardCode, String storageLocationCode,
            Collection<LogisticUnitGoodsReceipt> logisticUnits, String supplierRef)
        {
            Validate.IsNotNull(cardCode, "CardCode");
            Validate.IsNotNull(storageLocationCode, "StorageLocationCode");

            // When the parameter "PD-RFBD" is true, the document rate is copied from the
            // referenced purchase order rows; it defaults to false.
            Boolean isBaseDocumentReferenceManualySet = TordeniaParameterValueProvider.GetParameterValue<Boolean>(parameters, "PD-RFBD", false);
            Int32 dldeNumber = -1;
            Collection<Int32> logisticUnitIds = new Collection<Int32>();
            // Units that share an SSCC receive the ID created for the first of them, so only one
            // ID is created per SSCC in a call.
            Dictionary<String,Int32> sscc_LURelation = new Dictionary<String,Int32>();
            // Caches item transactional info keys by "ItemCode|Batch1|Batch2|yyyyMMdd" so each
            // combination is resolved or created only once per call.
            Dictionary<String, Int32> itemBatchBestbefore_ItemTrans = new Dictionary<String, Int32>();
            Dictionary<String, Double> dictOPQtyConversion = new Dictionary<String, Double>();
            // Distinct serial number keys gathered from all items; they are linked to the note
            // only after it has been added and its number is known.
            Collection<Int32> serialNumbersContainer = new Collection<int>();

            using (TransactionScope scope = TordeniaDbConnection.GetNewTransactionScope())
            {
                DocumentInfo dlde = new DocumentInfo();
                TordeniaPurchaseDeliveryNoteProvider tordeniaPurchaseDeliveryNoteProvider = new TordeniaPurchaseDeliveryNoteProvider(SboConnection);

                var oseProvider = new TordeniaOseProvider(Connection);
                TordeniaOseWarehouseInfo warehouse = oseProvider.GetTordeniaWarehouseInfo(storageLocationCode);
                var oseCompanyProvider = new TordeniaOseCompanyProvider(Connection);
                // Its flags decide below whether logistic carriers go to a dedicated storage
                // location.
                var oseCompanyInfo = oseCompanyProvider.GetCompanyInfo();
                var itemTransactionalPackagingTypeProvider = new TordeniaItemTransactionalPackagingTypeProvider(Connection);
                var itemTransactionalInfoProvider = new TordeniaItemTransactionalInfoProvider(Connection);
                TordeniaSerialNumberProvider tordeniaSerialNumberProvider = new TordeniaSerialNumberProvider(Connection);
                TordeniaSerialNumberLinkToDocumentProvider tordeniaSerialNumberLinkToDocumentProvider = new TordeniaSerialNumberLinkToDocumentProvider(Connection);
                TordeniaItemAllConnectionsProvider tordeniaItemAllConnectionsProvider = new TordeniaItemAllConnectionsProvider(Connection);

                dlde.CardCode = cardCode;

                foreach (LogisticUnitGoodsReceipt logisticUnit in logisticUnits)
                {
                    // Writes the already created ID back onto the caller's logistic unit object,
                    // which is then taken as a given ID below.
                    if(!String.IsNullOrEmpty(logisticUnit.SSCC) && sscc_LURelation.ContainsKey(logisticUnit.SSCC))
                    {
                        logisticUnit.LogisticUnitId = sscc_LURelation[logisticUnit.SSCC];
                    }

                    // A new provider is created for each logistic unit; it is used both for new
                    // IDs and for the SSCC lookup of each item.
                    var logisticUnitIDProvider = new TordeniaLogisticUnitIDProvider(Connection);
                    Int32? logisticUnitId = null;
                    if (logisticUnit.LogisticUnitId.HasValue)
                    {
                        logisticUnitId = logisticUnit.LogisticUnitId;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(logisticUnit.SSCC))
                        {
                            // Without an SSCC no ID is created and the unit's items get no
                            // logistic unit key.
                            logisticUnitId = logisticUnitIDProvider.NewLogisticUnitID(logisticUnit.SSCC, logisticUnit.SupplierPalletNumber);
                           
                        }
                        // logisticUnitId only has a value here when SSCC is non-empty, so the
                        // dictionary is never asked about a null key.
                        if (logisticUnitId.HasValue && !sscc_LURelation.ContainsKey(logisticUnit.SSCC))
                        {
                            sscc_LURelation.Add(logisticUnit.SSCC, logisticUnitId.Value);
                        }
                    }
                   
                    // Keeps the returned list free of duplicates, unlike the batch method.
                    if(logisticUnitId.HasValue && !logisticUnitIds.Contains(logisticUnitId.Value))
                    {
                        logisticUnitIds.Add(logisticUnitId.Value);
                    }

                    foreach (LogisticUnitItemGoodReceipt lugr in logisticUnit.ItemsOnLogisticUnit)
                    {
                        TordeniaItemInfo tordeniaItemInfo;
                        String qualityStatusCodeReception = tordeniaItemAllConnectionsProvider.GetQualityStatusCodeReception(lugr.ItemCode, lugr.BatchNumber1, out tordeniaItemInfo);
                        // Location precedence: the item's override, then the unit's locked-stock
                        // location, then the method's storage location.
                        String storageLocationCodeOu = (String.IsNullOrEmpty(lugr.OverrideLocationCode) ? (String.IsNullOrEmpty(logisticUnit.LocationCodeLockedStock) ? storageLocationCode : logisticUnit.LocationCodeLockedStock) : lugr.OverrideLocationCode);
                        Int32? logisticUnitIdOu = logisticUnitId;
                        // if there is a sscc (logisitc unit) in the warehouse that stores all the logisitc carriers for purchase delivery then overide stor location and sscc id for the lug
                        if (oseCompanyInfo.MoveAllLogisticCarriersToStorLocOnReception && oseCompanyInfo.AreLogisticCarriersStoredOnOneLocation && lugr.IsLogisticCarrier)
                        {
                            storageLocationCodeOu = warehouse.StorageLocationCodeLogisticCarriers;
                            logisticUnitIdOu = null;
                            // Changes the caller's item object; the false value is what the lines
                            // built below receive.
                            lugr.IsLogisticCarrierForLogisticUnit = false; //the united sscc (from the destination location) for the logistic unit shouldn't be overwrite
                        }
                        String logisticUnitSSCC = null;
                        // A carrier detached above has no ID, so its lines get no SSCC.
                        if (logisticUnitIdOu.HasValue)
                        {
                            logisticUnitSSCC = logisticUnitIDProvider.GetSSCCByLUID(logisticUnitIdOu.Value);
                        }

                        Int32? itemTransactionalInfoKey = null;
                        // Only items with packaging types, and of those only items with a batch,
                        // second batch or best-before date, go through the cached lookup and
                        // packaging-type creation below.
                        if (lugr.ListOfPackagingTypes.Count > 0) // serials packaging type
                        {
                            // item managed by serials, omit saving the item transactional info 
                            if (tordeniaItemInfo.HasBatchnumber || tordeniaItemInfo.HasSecondBatchNumber || tordeniaItemInfo.HasBestBeforeDate)
                            {
                                // Example: item "A1", batch "B7", no second batch and no date give
                                // the key "A1|B7||".
                                string itemTransInfoKey = String.Format("{0}|{1}|{2}|{3}", lugr.ItemCode, lugr.BatchNumber1, lugr.BatchNumber2, lugr.BestBeforeDate.HasValue ? lugr.BestBeforeDate.Value.ToString("yyyyMMdd") : "");
                                if(itemBatchBestbefore_ItemTrans.ContainsKey(itemTransInfoKey))
                                {
                                    itemTransactionalInfoKey = itemBatchBestbefore_ItemTrans[itemTransInfoKey];
                                }
                                // Cache miss: asks the provider for an existing key before
                                // creating one.
                                if (!itemTransactionalInfoKey.HasValue)
                                {
                                    itemTransactionalInfoKey = itemTransactionalInfoProvider.GetItemTransactionalInfoKey(lugr.ItemCode, lugr.BatchNumber1, lugr.BatchNumber2, lugr.BestBeforeDate);
                                    if (itemTransactionalInfoKey.HasValue)
                                    {
                                        itemBatchBestbefore_ItemTrans.Add(itemTransInfoKey, itemTransactionalInfoKey.Value);
                                    }
                                }
                                // Only a newly created key gets packaging type records, so an
                                // existing key does not receive them a second time.
                                if (!itemTransactionalInfoKey.HasValue)
                                {
                                    itemTransactionalInfoKey = itemTransactionalInfoProvider.GetCreateItemTransactionalInfoKey(lugr.ItemCode, lugr.BatchNumber1, lugr.BatchNumber2, lugr.BestBeforeDate);
                                    if (itemTransactionalInfoKey.HasValue)
                                    {
                                        // One packaging type record is added per entry, each tied
                                        // to the new key with its code and quantity.
                                        foreach (ItemTransactionalPackagingTypeInfo pack in lugr.ListOfPackagingTypes)
                                        {
                                            using (TordeniaItemTransactionalPackagingType newPackagingBO = itemTransactionalPackagingTypeProvider.GetNewBO())
                                            {
                                                newPackagingBO.ItemTransactionalInfoKey = itemTransactionalInfoKey.Value;
                                                newPackagingBO.PackagingTypeCode = pack.PackagingTypeCode;
                                                newPackagingBO.Quantity = pack.Quantity;
                                                itemTransactionalPackagingTypeProvider.AddBO(newPackagingBO);
                                            }
                                        }
                                        itemBatchBestbefore_ItemTrans.Add(itemTransInfoKey, itemTransactionalInfoKey.Value);
                                    }
                                }
                            }
                        }
                        // Items without packaging types, or without batch or date attributes, get
                        // their key here through the get-or-create call.
                        if (!itemTransactionalInfoKey.HasValue)
                        {
                            itemTransactionalInfoKey = itemTransactionalInfoProvider.GetCreateItemTransactionalInfoKey(lugr.ItemCode, lugr.BatchNumber1, lugr.BatchNumber2, lugr.BestBeforeDate);
                            string itemTransInfoKey = String.Format("{0}|{1}|{2}|{3}", lugr.ItemCode, lugr.BatchNumber1, lugr.BatchNumber2, lugr.BestBeforeDate.HasValue ? lugr.BestBeforeDate.Value.ToString("yyyyMMdd") : "");
                            // Guarded by ContainsKey because the key may already be cached from an
                            // earlier item.
                            if (!itemBatchBestbefore_ItemTrans.ContainsKey(itemTransInfoKey) && itemTransactionalInfoKey.HasValue)
                            {
                                itemBatchBestbefore_ItemTrans.Add(itemTransInfoKey, itemTransactionalInfoKey.Value);
                            }
                        }

                        Collection<String> serialNumbers = lugr.ListOfSerialNumbers;
                        // A null list skips all serial handling; an empty list still goes through
                        // the checks below.
                        if (serialNumbers != null)
                        {
                            //it can not add the same sn two times when a new SN is created multiple times in multiple DLDE
                            Collection<FensanixError> availabilityErrors = tordeniaSerialNumberProvider.IsSerialNumberAllowedForPurchaseDelivery(null, serialNumbers, itemTransactionalInfoKey, true, warehouse.TordeniaWarehouseCode, lugr.ItemCode);
                            if (availabilityErrors != null)
                            {
                                //serial numbers already exist
                                throw new FensanixException(FensanixErrors.SerialNumberAlreadyInStock(s_log, null, availabilityErrors));
                            }
                            //the count of serials must be the same with the quantity
                            if (lugr.Quantity != serialNumbers.Count)
                            {
                                throw new FensanixException(FensanixErrors.SerialNumberQuantityDoesNotMatch(s_log, lugr.ItemCode, lugr.Quantity, serialNumbers.Count, availabilityErrors));
                            }
                            
                            //the serial keys container have to be added for every dlde serial link
                            Dictionary<string, int> serialsContainer = tordeniaSerialNumberProvider.GetCreateSerialNumberKeyList(lugr.ItemCode, serialNumbers, itemTransactionalInfoKey, true, warehouse.TordeniaWarehouseCode, true);
                            foreach (int keyValue in serialsContainer.Values)
                            {
                                if (!serialNumbersContainer.Contains(keyValue))
                                {
                                    serialNumbersContainer.Add(keyValue);
                                }
                            }
                        }

                        // AutoSelectPO lets an item without a PODocEntry be matched against open
                        // order lines for its item and card code.
                        if (lugr.PODocEntry != null || lugr.AutoSelectPO)
                        {
                            //Purchase delivery note with reference
                            var poCommand = new TordeniaCommandProviderInternal(Connection);
                            // The same open-lines query as in the batch method; PODocEntry may be
                            // null here when AutoSelectPO is set.
                            using (ISboRecordset poRecordSet = poCommand.RunQuery(SboCommands.GetQtyLineNumFromOpenPurchaseOrderLines(lugr.PODocEntry, lugr.ItemCode, cardCode, Connection.DbCultureInfo)))
                            {
                                if (poRecordSet.RecordCount == 0)
                                {
                                    throw new FensanixException(FensanixErrors.NoOpenPOLineFoundForItemCode(s_log, lugr.PODocEntry, lugr.ItemCode, cardCode));
                                }

                                Double quantity = lugr.Quantity;
                                Int32 i = 1;
                                while (!poRecordSet.EoF)
                                {
                                    DocumentLineInfo dldl = new DocumentLineInfo();
                                    dldl.BaseType = SboLinkDocumentType.PurchaseOrder;
                                    // BaseEntry is read from the row, so auto-selected lines can
                                    // point to different orders.
                                    dldl.BaseEntry = Convert.ToInt32(poRecordSet["DocEntry"]);
                                    dldl.BaseLine = Convert.ToInt32(poRecordSet["LineNum"]);
                                    dldl.ItemCode = lugr.ItemCode;
                                    dldl.StorageLocationCode = storageLocationCodeOu;
                                    dldl.LogisticUnitIdentKey = logisticUnitIdOu;
                                    dldl.SSCC = logisticUnitSSCC;
                                    dldl.IsLogisticCarrier = lugr.IsLogisticCarrierForLogisticUnit;
                                    dldl.WarehouseCode = warehouse.SboWarehouseCode;
                                    dldl.QualityStatusCode = qualityStatusCodeReception;
                                    dldl.Uom = tordeniaItemInfo.PurchaseUom;
                                    // Items per unit comes from the received item here, not from
                                    // the item master.
                                    dldl.QuantityPerUom = lugr.QuantityPerUom;
                                    dldl.BestBeforeDate = lugr.BestBeforeDate;
                                    dldl.BatchNumber1 = lugr.BatchNumber1;
                                    dldl.BatchNumber2 = lugr.BatchNumber2;
                                    
                                    if(isBaseDocumentReferenceManualySet)
                                    {
                                        // Set again for every row visited, so the note keeps the
                                        // rate of the last row read.
                                        dlde.DocRate = Convert.ToDouble(poRecordSet["DocRate"]);
                                    }
                                    if (lugr.QuantityUom2 != null)
                                    {
                                        dldl.QuantityUom2 = lugr.QuantityUom2;
                                    }
                                    if (!String.IsNullOrEmpty(lugr.Uom2))
                                    {
                                        dldl.Uom2 = lugr.Uom2;
                                    }

                                    // computing the quantity, taking in account deliveries that do not have the entire line's quantity
                                    String currentKey = dldl.BaseEntry.Value.ToString() + "|" + dldl.BaseLine.Value.ToString();
                                    Double openPoQuantity = Convert.ToDouble(poRecordSet["OpenCreQty"]);
                                    // Same shared bookkeeping as in the batch method: open
                                    // quantity minus what earlier items in this call already
                                    // placed on this order line.
                                    if (dictOPQtyConversion.ContainsKey(currentKey)) // general computed quantity conversion from lines
                                    {
                                        openPoQuantity = openPoQuantity - dictOPQtyConversion[currentKey];
                                    }
                                    else
                                    {
                                        dictOPQtyConversion.Add(currentKey, 0);
                                    }
                                    
                                    // Rows short of the remainder are filled to their open
                                    // quantity while further rows remain; the last row takes
                                    // whatever is left.
                                    if (poRecordSet.RecordCount > i && openPoQuantity < quantity)
                                    {
                                        quantity -= openPoQuantity;
                                        dldl.Quantity = openPoQuantity;
                                        if (openPoQuantity > 0)
                                        {
                                            dictOPQtyConversion[currentKey] += dldl.Quantity;
                                            dlde.DocumentLines.Add(dldl);
                                        }
                                    }
                                    else
                                    {
                                        // The remainder is placed on this row and recorded, then
                                        // the loop ends.
                                        dldl.Quantity = quantity; 
                                        dictOPQtyConversion[currentKey] += dldl.Quantity;
                                        dlde.DocumentLines.Add(dldl);
                                        break;
                                    }
                                    
                                    poRecordSet.MoveNext();
                                    i++;
                                }
                            }
                            // Items placed on order lines skip the unreferenced line below.
                            continue;
                        }
                        
                        // Purchase delivery note w/o reference

                        DocumentLineInfo dldl1 = new DocumentLineInfo();
                        // Unreferenced line carrying the full received quantity and the resolved
                        // location, logistic unit and SSCC.
                        dlde.DocumentLines.Add(dldl1);
                        
                        dldl1.ItemCode = lugr.ItemCode;
                        dldl1.Quantity = lugr.Quantity;
                        dldl1.StorageLocationCode = storageLocationCodeOu;
                        dldl1.LogisticUnitIdentKey = logisticUnitIdOu;
                        dldl1.SSCC = logisticUnitSSCC;
                        dldl1.IsLogisticCarrier = lugr.IsLogisticCarrierForLogisticUnit; 
                        dldl1.WarehouseCode = warehouse.SboWarehouseCode;
                        dldl1.QualityStatusCode = qualityStatusCodeReception;
                        dldl1.QuantityPerUom = lugr.QuantityPerUom;
                        if (lugr.QuantityUom2 != null)
                        {
                            dldl1.QuantityUom2 = lugr.QuantityUom2;
                        }
                        if (!String.IsNullOrEmpty(lugr.Uom2))
                        {
                            dldl1.Uom2 = lugr.Uom2;
                        }
                        dldl1.BestBeforeDate = lugr.BestBeforeDate;
                        dldl1.BatchNumber1 = lugr.BatchNumber1;
                        dldl1.BatchNumber2 = lugr.BatchNumber2;
                        dldl1.Uom = tordeniaItemInfo.PurchaseUom;
                    }
                }
                
                // All items of all units go on this single note.
                using (TordeniaPurchaseDeliveryNote bo = tordeniaPurchaseDeliveryNoteProvider.GetNewBO())
                {
                    DocumentInfoHelper.ConvertDocumentInfoToNewBO(dlde, bo, tordeniaPurchaseDeliveryNoteProvider);
                    if (!String.IsNullOrEmpty(supplierRef))
                    {
                        bo.SupplierRef = supplierRef;
                    }

                    // The note number is needed before the serial links below can reference it.
                    dldeNumber = Convert.ToInt32(tordeniaPurchaseDeliveryNoteProvider.AddBO(bo));
                    // Link SNs with DLDE

                    if (serialNumbersContainer != null && serialNumbersContainer.Count > 0)
                    {
                        foreach (int serialID in serialNumbersContainer)
                        {
                            using (TordeniaSerialNumberLinkToDocument tordeniaSNLDLDE = tordeniaSerialNumberLinkToDocumentProvider.GetNewBO())
                            {
                                tordeniaSNLDLDE.BaseEntry = dldeNumber;
                                tordeniaSNLDLDE.BaseLine = null;
                                tordeniaSNLDLDE.BaseType = "20";
                                tordeniaSNLDLDE.SerialKey = serialID;
                                tordeniaSerialNumberLinkToDocumentProvider.AddBO(tordeniaSNLDLDE);
                            }
                        }
                    }
                }
                // Committing here covers the note, the packaging types, the serial keys and the
                // serial links together.
                scope.Complete();
            }
            // logisticUnitIds holds each ID once, in the order first seen.
            return new KeyValuePair<Int32, Collection<Int32>>(dldeNumber, logisticUnitIds);
        }

        /// <summary>
        /// Always returns false; the parameters are not read.
        /// </summary>
        public Boolean ReceiveAllItemsOnOnePurchaseDelivery(Dictionary<String, TordeniaParameterValue> parameters)
        {
            return false; // default value
        }
        #endregion
    }
}
