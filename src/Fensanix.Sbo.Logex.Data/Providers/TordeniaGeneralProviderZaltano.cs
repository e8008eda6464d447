/*
 * Records the packing of a batch of picked items into one logistic unit. Inside one transaction
 * scope it books a completed production receipt at the destination location, links any serial
 * numbers to the pick list, adds closed pick list lines that carry the logistic unit, and marks
 * the pick list shipped. When a user sign is given, it also logs pick operations and adds lines to
 * the move documents linked to the original pick list lines. PackMoreItemsWithUser drives the
 * whole flow and uses GetPickListLine to find the existing line for each item code. Per-item
 * results are gathered during a first pass and handled only after the pick list has been saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Transactions;

using Fensanix.Foundation.Data;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Collections;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Sbo.Logex.Data.Utilities;
using Fensanix.Sbo.Logex.Data.DataObjects;
using Fensanix.Sbo.Logex.Data.BusinessObjects;

namespace Fensanix.Sbo.Logex.Data.Providers
{
    /// <summary>
    /// Provider that combines the receipt, pick list, serial number and move providers into a
    /// single packing operation over one connection.
    /// </summary>
    public class TordeniaGeneralProviderZaltano : SboProvider
    {
        /// <summary>
        /// Logger for this type, passed to every query helper and error builder below.
        /// </summary>
        private static readonly ILog s_log = LogProvider.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="TordeniaGeneralProviderZaltano"/> class.
        /// </summary>
        public TordeniaGeneralProviderZaltano()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TordeniaGeneralProviderZaltano"/> class.
        /// </summary>
        /// <param name="conn">The connection.</param>
        public TordeniaGeneralProviderZaltano(TordeniaDbConnection conn)
            : base()
        {
            // The serial number providers below are built from Connection, while the other
            // providers use SboConnection.
            Connection = conn;
        }



        /// <summary>
        /// Adds every item to the pick list of the first item, whose PickListDocEntry must be set
        /// because its Value is read. Returns the logistic unit key that was used: the given luid,
        /// a newly generated one when luid is null, or the unchanged argument when the collection
        /// is null or empty, in which case nothing is written.
        /// </summary>
        public int? PackMoreItemsWithUser(Collection<PackingItemInfo> packingItemInfos, int? luid, string destinationLocationCode, string logisticCarrierCode, int? userSign)
        {
            if (packingItemInfos != null && packingItemInfos.Count > 0)
            {
                // Supplies the internal warehouse code, used for serial number work, and the SBO
                // warehouse code, stamped on the receipt lines.
                TordeniaOseWarehouseInfo warehouseInfo = (new TordeniaOseProvider(SboConnection)).GetTordeniaWarehouseInfo(destinationLocationCode);

                int? pickListDocEntry = packingItemInfos[0].PickListDocEntry;

                // All writes below share this scope and are committed only if the end of the block
                // is reached.
                using (TransactionScope trans = TordeniaDbConnection.GetNewTransactionScope())
                {
                    TordeniaLogisticUnitIDProvider luidProvider = new TordeniaLogisticUnitIDProvider(SboConnection);

                    // Generating a unit here means every receipt line and pick list line below
                    // shares one logistic unit.
                    if (!luid.HasValue)
                    {
                        luid = luidProvider.GenerateNewLogisticUnit();
                    }

                    string ssccToSet = null;
                    // GenerateNewLogisticUnit returns a nullable key, so the SSCC stays null when
                    // no key is available; otherwise it is looked up once and copied onto each
                    // receipt line.
                    if (luid.HasValue)
                    { 
                        ssccToSet = luidProvider.GetSSCCByLUID(luid.Value);
                    }


                    TordeniaProductionReceiptProvider productionReceiptProvider = new TordeniaProductionReceiptProvider(SboConnection);


                    TordeniaPickListProvider pickListProvider = new TordeniaPickListProvider(SboConnection);
                    TordeniaPickOperationProvider pickOperationProvider = new TordeniaPickOperationProvider(SboConnection);
                    // Maps each newly added pick list line to the move document entry and move
                    // line linked to the matching existing pick list line; a default pair (0, 0)
                    // means no link was found.
                    TordeniaDictionary<TordeniaPickListLine, KeyValuePair<int, int>> linkPickListToPickTask = new TordeniaDictionary<TordeniaPickListLine, KeyValuePair<int, int>>();

                    using (var pickList = pickListProvider.GetBO(pickListDocEntry.Value))
                    {
                        using (var prcBO = productionReceiptProvider.GetNewBO())
                        {
                            #region for packing
                            // Loads the pick-list-to-move links for this pick list once, so each
                            // item can look up its move line without another query.
                            var sql = SboCommands.GetQueryGetLinkPickListMove(pickListDocEntry, null, null, null, false, SboConnection.DbCultureInfo);

                            DataSet dsLinks = Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.ConvertRecordsetToDataSet(s_log, Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunQuery(s_log, sql, SboConnection));



                            foreach (PackingItemInfo packingItemInfo in packingItemInfos)
                            {
                                if (packingItemInfo.ListOfSerialNumbers != null)
                                {

                                    var provider = new TordeniaSerialNumberProvider(Connection);
                                    var slProvider = new TordeniaSerialNumberLinkToDocumentProvider(Connection);

                                    // Gets or creates the serial number records for the item in
                                    // the given logistic unit and warehouse, keyed by serial
                                    // number.
                                    TordeniaDictionary<string, SerialNumberDetails> itemSerNums = provider.GetCreateSerialNumberKeyList(packingItemInfo.ItemCode, packingItemInfo.ListOfSerialNumbers, packingItemInfo.ItemTransactionalInfoKey, true, true, luid, warehouseInfo.TordeniaWarehouseCode);

                                    Collection<FensanixError> serialNumberErrors
                                        = provider.IsSerialNumberAllowed("TORDENIA_PLHE", packingItemInfo.PickListDocEntry, lineNumber: null, serialNumberList: packingItemInfo.ListOfSerialNumbers, itemTransInfoKey: packingItemInfo.ItemTransactionalInfoKey, allowVirtual: true, warehouseCode: warehouseInfo.TordeniaWarehouseCode, sourceLocationCode: null, destinationLocationCode: destinationLocationCode, luidSourceCode: null, luidDestinationCode: null, itemCode: packingItemInfo.ItemCode, luidDestinationKey: packingItemInfo.LogisticUnitIdentKey, userTerminalKey: null);
                                    // A non-null error collection aborts the whole pack before any
                                    // serial link is written, and the exception leaves the
                                    // transaction scope uncompleted.
                                    if (serialNumberErrors != null)
                                    {
                                        throw new FensanixException(FensanixErrors.SerialNumberNotValidForPickList(s_log, packingItemInfo.PickListDocEntry, "LIST", packingItemInfo.ItemCode, serialNumberErrors));
                                    }

                                    // Each serial number gets its own link record pointing at the
                                    // packing item's pick list line, with the same base type
                                    // string used in the validation call.
                                    foreach (var serialNumber in itemSerNums.Keys)
                                    {
                                        using (var serialNumberLink = slProvider.GetNewBO())
                                        {
                                            serialNumberLink.BaseEntry = packingItemInfo.PickListDocEntry;
                                            serialNumberLink.BaseLine = packingItemInfo.PickListLineNum;
                                            serialNumberLink.BaseType = "TORDENIA_PLHE";
                                            serialNumberLink.SerialKey = itemSerNums[serialNumber].TordeniaInternalKey;

                                            slProvider.AddBO(serialNumberLink);
                                        }
                                    }

                                }

                                if (pickListDocEntry == null)
                                {
                                    pickListDocEntry = packingItemInfo.PickListDocEntry;
                                }

                                var info = new DocumentLineInfo
                                {
                                    ItemCode = packingItemInfo.ItemCode,
                                    ItemDescription = packingItemInfo.ItemDescription,

                                    BatchNumber1 = packingItemInfo.BatchNumber,

                                    BestBeforeDate = packingItemInfo.BestBeforeDate,
                                    ItemTransactionalInfoKey = packingItemInfo.ItemTransactionalInfoKey,
                                    LogisticUnitIdentKey = luid,
                                    QualityStatusCode = packingItemInfo.QualityStatusCode,
                                    Quantity = packingItemInfo.Quantity,
                                    QuantityUom2 = packingItemInfo.QuantityUom2,

                                    QuantityPerUom = packingItemInfo.QuantityPerUom,
                                    Uom = packingItemInfo.Uom,
                                    Uom2 = packingItemInfo.Uom2,

                                    StorageLocationCode = destinationLocationCode,
                                    WarehouseCode = warehouseInfo.SboWarehouseCode,
                                    SSCC = ssccToSet,
                                };


                                // Each packing item becomes one production receipt line at the
                                // destination location, marked as a complete transaction. The
                                // receipt itself is saved only after the loop.
                                DocumentInfoHelper.AddDocumentLineInfoToBO<TordeniaProductionReceipt, TordeniaProductionReceiptLine>(info, prcBO, productionReceiptProvider).TransactionType = SAPbobsCOM.BoTransactionTypeEnum.botrntComplete;


                                // Takes the first existing line with the same item code. Its base
                                // document reference is copied to the new line, and its line
                                // number is the key for the move link lookup.
                                var pickListLine = GetPickListLine(pickList, packingItemInfo.ItemCode);

                                var newPickListLine = pickListProvider.GetNewAddedLine(pickList);
                                newPickListLine.ItemCode = packingItemInfo.ItemCode;
                                newPickListLine.ItemDescription = packingItemInfo.ItemDescription;
                                newPickListLine.BaseType = pickListLine.BaseType;
                                newPickListLine.BaseEntry = pickListLine.BaseEntry;
                                newPickListLine.BaseLine = pickListLine.BaseLine;
                                newPickListLine.ItemTransactionalInfoKey = packingItemInfo.ItemTransactionalInfoKey;
                                newPickListLine.LogisticUnitIdentKey = luid;
                                newPickListLine.QualityStatusCode = packingItemInfo.QualityStatusCode;
                                newPickListLine.Quantity = packingItemInfo.Quantity;
                                newPickListLine.QuantityPerUom = packingItemInfo.QuantityPerUom;
                                newPickListLine.Uom = packingItemInfo.Uom;
                                newPickListLine.Uom2 = packingItemInfo.Uom2;
                                newPickListLine.StorageLocationCode = destinationLocationCode;

                                // The new line starts closed, already fully picked and packed for
                                // the item quantity, with stock locked at logistic unit level.
                                newPickListLine.PickListLineStatus = Fensanix.Sbo.Logex.Data.BusinessObjects.TordeniaPickListStatus.Closed;
                                newPickListLine.InventoryLockingLevel = Fensanix.Sbo.Logex.Data.BusinessObjects.TordeniaInventoryLockingLevel.LogisticUnit;
                                newPickListLine.QuantityPacked = packingItemInfo.Quantity;
                                newPickListLine.QuantityPicked = packingItemInfo.Quantity;
                                newPickListLine.QuantityPickedUom2 = packingItemInfo.QuantityUom2;
                                newPickListLine.QuantityPackedUom2 = packingItemInfo.QuantityUom2;

                                KeyValuePair<int, int> linkPickMove = new KeyValuePair<int, int>();
                                if (dsLinks != null && dsLinks.Tables.Count > 0)
                                {
                                    // For an existing line with LineNum 3, the filter is
                                    // "PickListLineNum = 3". Only the first matching row is used.
                                    var rows = dsLinks.Tables[0].Select(string.Format("{0} = {1}", "PickListLineNum", pickListLine.LineNum));
                                    if (rows.Length > 0)
                                    {
                                        linkPickMove = new KeyValuePair<int, int>(Convert.ToInt32(rows[0]["MoveDocEntry"]), Convert.ToInt32(rows[0]["MoveLineNum"]));
                                    }
                                }

                                // Each new line object is a fresh key, so every packing item adds
                                // one entry.
                                linkPickListToPickTask.Add(newPickListLine, linkPickMove);
                            }

                            // Saved after the loop so that all item lines go into a single
                            // receipt.
                            productionReceiptProvider.AddBO(prcBO);


                            // The pick list, including the lines added above, is saved as shipped
                            // before the second pass reads those lines.
                            pickList.PickListStatus = TordeniaPickListStatus.Shipped;
                            pickListProvider.UpdateBO(pickList);


                            // This second pass reads DocEntry and LineNum of the new lines through
                            // Value, so those must be set once UpdateBO has run. Without a user
                            // sign, nothing further is recorded for any line.
                            foreach (var item in linkPickListToPickTask.Keys)
                            {
                                if (userSign.HasValue)
                                {
                                    pickOperationProvider.AddPickOperation(pickListDocEntry.Value, item.LineNum.Value, userSign.Value);

                                    #region Move
                                    KeyValuePair<int, int> linkPickMove;
                                    linkPickMove = linkPickListToPickTask[item];
                                    if (linkPickMove.Key == 0)
                                    {
                                        // no move line is linked to the pick list line
                                        continue;
                                    }
                                    // Next free move line number: if the largest LineNum found is
                                    // 4, the new line gets 5; if the query returns no row, it
                                    // stays 0.
                                    int lineNum = 0;
                                    sql = Fensanix.Sbo.Logex.Zaltano.SboCommands.GetQueryGetMaxLineNum("TORDENIA_MVLI", linkPickMove.Key, SboConnection.DbCultureInfo);
                                    using (ISboRecordset rec = Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunQuery(s_log, sql, SboConnection))
                                    {
                                        if (!rec.EoF)
                                        {
                                            lineNum = rec.GetTypedValue<int>("LineNum") + 1;
                                        }
                                    }
                                    // Inserts a move line built from the linked move entry and
                                    // line, the new line number and the packed quantity. It then
                                    // records a link from the new pick list line to that move line
                                    // under the user sign.
                                    sql = Fensanix.Sbo.Logex.Zaltano.SboCommands.GetQueryInsertMoveLineNewQuantity(linkPickMove.Key, linkPickMove.Value, lineNum, item.Quantity, SboConnection.DbCultureInfo);
                                    Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunQueryNoReturn(s_log, sql, SboConnection);

                                    sql = Fensanix.Sbo.Logex.Zaltano.SboCommands.GetQueryInsertLinkPickListLastMove(userSign.Value, item.DocEntry.Value, item.LineNum.Value, linkPickMove.Key, lineNum, item.Quantity, SboConnection.DbCultureInfo);
                                    Fensanix.Foundation.Data.Sbo.Utilities.SboRecordsetHelper.RunQueryNoReturn(s_log, sql, SboConnection);
                                    #endregion
                                }
                            }
                            #endregion

                        }
                    }
                    
                    // Reached only when every step above succeeded; an exception skips it, so the
                    // scope is disposed without completing.
                    trans.Complete();
                }
            }
            return luid;
        }

        /// <summary>
        /// Linear search through the lines in order, returning the first whose item code equals
        /// itemCode exactly. Returns null when the pick list is null or no line matches.
        /// </summary>
        private TordeniaPickListLine GetPickListLine(TordeniaPickList pickList, string itemCode)
        {
            if (pickList != null)
            {
                foreach (TordeniaPickListLine pickListLine in pickList.Lines)
                {
                    if (pickListLine.ItemCode == itemCode)
                    {
                        return pickListLine;
                    }
                }
            }
    
            return null;      
        }

    }
}
