/*
 * Builds SQL text for the move and pick-list link tables and returns it as a string; no method
 * here runs a query. The select on TORDENIA_LPLM narrows by whichever keys are given. The MAX
 * query returns the highest LineNum of one document, which can supply a free number for the copy
 * insert, since that insert needs a newMoveLineNum that does not clash with lines already in the
 * same DocEntry. The link insert then records which pick-list line a move line belongs to. Every
 * table and column name passes through the escaping helpers, and every literal goes through
 * FormatAndEscapeColumnValue with the caller's database culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fensanix.Foundation.Data.SqlClient;
using System.Globalization;
using Fensanix.Foundation.Data.Sbo.Utilities;

namespace Fensanix.Sbo.Logex.Zaltano
{
    /// <summary>
    /// Contains the SBO commands support methods.
    /// </summary>
    public static class SboCommands
    {
        #region GetQueryGetLinkPickListMove ...

        /// <summary>
        /// Gets the query that gets the linked pick list line and move line.
        /// </summary>
        /// <param name="pickListDocEntry">Pick List ID.</param>
        /// <param name="pickListLineNum">Pick List Line Number (ID).</param>
        /// <param name="moveDocEntry">Move Document ID.</param>
        /// <param name="moveLineNum">Line Number (ID).</param>
        /// <param name="forceNULLForPickListLineNum">if set to <c>true</c> [force null for pick list line number].</param>
        /// <param name="cultureDatabase">The culture database.</param>
        /// <returns></returns>
        public static string GetQueryGetLinkPickListMove(int? pickListDocEntry, int? pickListLineNum, int? moveDocEntry, int? moveLineNum, bool forceNULLForPickListLineNum, CultureInfo cultureDatabase)
        {
            // init the string builder
            var sb = new StringBuilder();
            // start the statement
            sb.Append("SELECT ");
            // Each selected column is qualified with the table name, so the result has the key
            // plus both sides of the link: move document and line, and pick-list document and
            // line.
            sb.AddTableColumnName("TORDENIA_LPLM", "InternalKey");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_LPLM", "MoveDocEntry");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_LPLM", "MoveLineNum");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_LPLM", "PickListDocEntry");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_LPLM", "PickListLineNum");
            sb.Append(" FROM ");
            sb.Append(SqlCommandHelper.EscapeTableName("TORDENIA_LPLM"));

            // The first condition that gets appended opens with WHERE, and each later one with
            // AND. If every key is null and the force flag is false, no WHERE is written and the
            // query returns every link row.
            string whereKeyword = " WHERE ";

            // For example, pickListDocEntry = 10, pickListLineNum = null, force = true,
            // moveDocEntry = null and moveLineNum = 3 give WHERE PickListDocEntry = 10 AND
            // PickListLineNum IS NULL AND MoveLineNum = 3, followed by the ORDER BY (escaping left
            // out).
            if (pickListDocEntry != null)
            {
                sb.Append(whereKeyword);
                sb.AddTableColumnName("TORDENIA_LPLM", "PickListDocEntry");
                sb.Append(" = ");
                sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(pickListDocEntry.Value, cultureDatabase));

                whereKeyword = " AND ";
            }

            if (pickListLineNum != null)
            {
                sb.Append(whereKeyword);
                sb.AddTableColumnName("TORDENIA_LPLM", "PickListLineNum");
                sb.Append(" = ");
                sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(pickListLineNum.Value, cultureDatabase));

                whereKeyword = " AND ";
            }
            else if (forceNULLForPickListLineNum)
            {
                sb.Append(whereKeyword);
                sb.AddTableColumnName("TORDENIA_LPLM", "PickListLineNum");
                // The trailing space keeps this condition apart from the AND added by a later
                // filter.
                sb.Append(" IS NULL ");

                whereKeyword = " AND ";
            }


            if (moveDocEntry != null)
            {
                sb.Append(whereKeyword);
                sb.AddTableColumnName("TORDENIA_LPLM", "MoveDocEntry");
                sb.Append(" = ");
                sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveDocEntry.Value, cultureDatabase));

                whereKeyword = " AND ";
            }

            if (moveLineNum != null)
            {
                sb.Append(whereKeyword);
                sb.AddTableColumnName("TORDENIA_LPLM", "MoveLineNum");
                sb.Append(" = ");
                sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveLineNum.Value, cultureDatabase));

                whereKeyword = " AND ";
            }

            // Sorting descending puts the highest MoveDocEntry first, so a caller that reads only
            // the first row gets the link with the largest move document number.
            sb.Append(" ORDER BY ");
            sb.AddTableColumnName("TORDENIA_LPLM", "MoveDocEntry");
            sb.Append(" DESC ");

            return sb.ToString();
        }

        #endregion

        #region GetQueryGetMaxLineNum ...

        /// <summary>
        /// gets line number where new line should be inserted (based on max line according to doc entry)
        /// </summary>
        /// <param name="tableName">name of the data table</param>
        /// <param name="docEntry">document number of the data table</param>
        /// <param name="cultureDatabase">culture information of the database</param>
        /// <returns>query</returns>
        internal static string GetQueryGetMaxLineNum(string tableName, int docEntry, CultureInfo cultureDatabase)
        {
            //init the string builder
            var sb = new StringBuilder();

            // start the statement
            sb.Append(" SELECT MAX(");
            // The aggregate is aliased back to LineNum, so the reader can fetch the result under
            // the same column name. An aggregate with no GROUP BY still returns one row, which
            // holds NULL when the document has no lines.
            sb.AddTableColumnName(tableName, "LineNum");
            sb.AppendFormat(" ) AS {0}", SqlCommandHelper.EscapeColumnName("LineNum"));
            // tableName is used both in the FROM clause and to qualify LineNum and DocEntry, so
            // any table with those two columns works here.
            sb.AppendFormat(" FROM {0}", SqlCommandHelper.EscapeTableName(tableName));
            sb.Append(" WHERE ");
            sb.AddTableColumnName(tableName, "DocEntry");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(docEntry, cultureDatabase));

            return sb.ToString();
        }

        #endregion

        #region GetQueryInsertMoveLineNewQuantity ...

        /// <summary>
        /// Gets the create move lines query.
        /// </summary>
        /// <param name="moveDocEntry">Document ID.</param>
        /// <param name="moveLineNum">Line Number (ID).</param>
        /// <param name="newMoveLineNum">New Line Number (ID).</param>
        /// <param name="quantity">The quantity for new line.</param>
        /// <param name="cultureDatabase">The culture database.</param>
        /// <returns></returns>
        internal static string GetQueryInsertMoveLineNewQuantity(int moveDocEntry, int moveLineNum, int newMoveLineNum, double quantity, CultureInfo cultureDatabase)
        {
            // init string builder
            var sb = new StringBuilder();

            // begin generation
            sb.AppendFormat("INSERT INTO {0}", SqlCommandHelper.EscapeTableName("TORDENIA_MVLI"));
            // This is an INSERT ... SELECT that copies one existing line. The insert list and the
            // select list below are matched by position (24 entries each), so a column added to or
            // moved in one list has to change in the other at the same place.
            sb.Append(" ( ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DocEntry");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "LineNum");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseType");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseEntry");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseLine");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "LineStatus");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "ItemCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Dscription");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "OpenQty");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Quantity");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcStorLocCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcQualityStatusCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcLogUnitIdentKey");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestStorLocCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestQualityStatusCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestLogUnitIdentKey");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Version");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "IsLogisticCarrier");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Uom");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "QuantityPerUom");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Uom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "QuantityUom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "OpenQtyUom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "ItemTransactionalInfoKey");
            sb.Append(" ) ");

            sb.Append(" SELECT ");
            // DocEntry is copied from the source row, so the new line stays in the same move
            // document as the line it copies.
            sb.AddTableColumnName("TORDENIA_MVLI", "DocEntry");
            sb.Append(", ");
            // Only LineNum is replaced by a literal. newMoveLineNum must not already exist in this
            // DocEntry, or the new row would duplicate a line number.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(newMoveLineNum, cultureDatabase));
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseType");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseEntry");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "BaseLine");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "LineStatus");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "ItemCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Dscription");
            sb.Append(", ");
            // The same quantity fills OpenQty and Quantity, so the copied line starts fully open.
            // QuantityUom2 and OpenQtyUom2 further down are copied from the source line as they
            // are.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(quantity, cultureDatabase));
            sb.Append(", ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(quantity, cultureDatabase));
            sb.Append(", ");
            // The source and destination location, quality status and logistic unit keys are all
            // copied unchanged, so the new line moves stock between the same places as the
            // original.
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcStorLocCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcQualityStatusCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "SrcLogUnitIdentKey");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestStorLocCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestQualityStatusCode");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DestLogUnitIdentKey");
            sb.Append(", ");
            // Version is written as the literal 1, not copied from the source row.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(1, cultureDatabase));
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "IsLogisticCarrier");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Uom");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "QuantityPerUom");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "Uom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "QuantityUom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "OpenQtyUom2");
            sb.Append(", ");
            sb.AddTableColumnName("TORDENIA_MVLI", "ItemTransactionalInfoKey");
            sb.AppendFormat(" FROM {0}", SqlCommandHelper.EscapeTableName("TORDENIA_MVLI"));
            sb.Append(" WHERE ");
            sb.AddTableColumnName("TORDENIA_MVLI", "DocEntry");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveDocEntry, cultureDatabase));
            sb.Append(" AND ");
            sb.AddTableColumnName("TORDENIA_MVLI", "LineNum");
            sb.Append(" = ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveLineNum, cultureDatabase));
            return sb.ToString();
        }

        #endregion

        #region GetQueryInsertLinkPickListLastMove ...

        /// <summary>
        /// Gets the query insert link pick list last move.
        /// </summary>
        /// <param name="userSign">Identifies the SAP user. Should be transaction.Connection.UserSign()</param>
        /// <param name="pickListDocEntry">Pick List ID.</param>
        /// <param name="pickListLineNum">Pick List Line Number (ID).</param>
        /// <param name="moveDocEntry">Move Document ID.</param>
        /// <param name="moveLineNum">Line Number (ID).</param>
        /// <param name="quantity">Quantity to move, quantity that has been picked</param>
        /// <param name="cultureDatabase">The culture database.</param>
        /// <returns></returns>
        internal static string GetQueryInsertLinkPickListLastMove(int userSign, int pickListDocEntry, int pickListLineNum, int moveDocEntry,
            int moveLineNum, double quantity, CultureInfo cultureDatabase)
        {
            //init the string builder
            var sb = new StringBuilder();

            // get current date and time. If we are here, this is most current date and time of operation.
            DateTime dateTime = DateTime.Now;

            // start the statement
            sb.AppendFormat("INSERT INTO {0} (", SqlCommandHelper.EscapeTableName("TORDENIA_LPLM"));
            // The column list and the VALUES list are matched by position, so both must keep the
            // same order.
            sb.AddTableColumnName("TORDENIA_LPLM", "UserSign");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "Version");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "Canceled");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "CreateDate");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "CreateTime");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "UpdateDate");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "UpdateTime");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "PickListDocEntry");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "PickListLineNum");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "MoveDocEntry");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "MoveLineNum");
            sb.Append(" , ");
            sb.AddTableColumnName("TORDENIA_LPLM", "Quantity");
            sb.Append(" ) VALUES ( ");
            // userSign is written as given; nothing here checks it against the connection.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(userSign, cultureDatabase));
            sb.Append(" , ");
            // A new link starts with Version 1 and Canceled set to "N".
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(1, cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue("N", cultureDatabase));
            sb.Append(" , ");
            // DateTime.Now is read only once above, so the create and update stamps are identical.
            // The clock used is the local clock of the process that builds the query, not the
            // database server's. The helpers split the value into a separate SBO date and SBO
            // time.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(SboHelper.ConvertDateToSboDate(dateTime), cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(SboHelper.ConvertTimeToSboTime(dateTime), cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(SboHelper.ConvertDateToSboDate(dateTime), cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(SboHelper.ConvertTimeToSboTime(dateTime), cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(pickListDocEntry, cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(pickListLineNum, cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveDocEntry, cultureDatabase));
            sb.Append(" , ");
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(moveLineNum, cultureDatabase));
            sb.Append(" , ");
            // quantity is the amount picked for this link, formatted with the database culture
            // like every other literal.
            sb.Append(SqlCommandHelper.FormatAndEscapeColumnValue(quantity, cultureDatabase));
            sb.Append(" ) ");

            return sb.ToString();
        }

        #endregion
    }
}
