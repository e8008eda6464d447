/*
 * Checks an installer program against a real company database by loading its assembly by name,
 * reading its private connection string by reflection and running its entry point. Results are
 * compared as strings: each helper aggregates one catalog source into a single '; '-joined line
 * through Read. The first test asserts the state after two installer runs, so a repeated run must
 * leave the same columns, field rows and valid values. The second test snapshots RDR1, reshapes
 * one field inside a transaction scope it never completes, and expects the snapshot unchanged
 * after disposal.
 */
using System;
using System.Reflection;
using System.Transactions;
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Data.Sbo.Utilities;
using Fensanix.Foundation.Diagnostics;
using Fensanix.Sbo.Logex.Data.Providers;
using Xunit;

namespace Fensanix.Sbo.Logex.Tests
{
    /// <summary>
    /// The installer against the stand-in company database (stubs/sbo-db.sh).
    /// </summary>
    public class InstallerTests
    {
        private static readonly ILog s_log = LogProvider.GetLogger(typeof(InstallerTests));
        /// <summary>
        /// Static readonly fields initialize in textual order, so this load must precede the type
        /// and field lookups below.
        /// </summary>
        private static readonly Assembly s_installer = Assembly.Load("AddUserFieldsAndUserQueries");
        private static readonly Type s_program = s_installer.GetType("AddUserFieldsAndUserQueries.Program");
        /// <summary>
        /// GetValue(null) works only because CONNECTION_STRING is static; the test shares the
        /// installer's own database.
        /// </summary>
        private static readonly string s_connectionString =
            (string)s_program.GetField("CONNECTION_STRING", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void Installer_AddsItsUserFields_AndASecondRunChangesNothing()
        {
            // The entry point takes a string[] as its single parameter, so the empty array is
            // wrapped in an object[].
            s_installer.EntryPoint.Invoke(null, new object[] { new string[0] });
            // The second run makes the assertions below also cover a repeated installation.
            s_installer.EntryPoint.Invoke(null, new object[] { new string[0] });

            using (SboConnection connection = Open())
            {
                Assert.Equal("U_TORDENIA_ITM_CODEBARS character varying 254; U_TORDENIA_ITM_DESCR character varying 254; U_TORDENIA_SAL_PRICE numeric 19 6",
                             UserFields(connection, "OSCN"));
                Assert.Equal("U_TORDENIA_PR_ITM_LBL character varying 1 'N'::character varying", UserFields(connection, "RDR1"));
                // Existing RDR1 rows are expected to carry the default N after installation; two
                // rows give "N,N".
                Assert.Equal("N,N", Read(connection, "SELECT string_agg(\"U_TORDENIA_PR_ITM_LBL\", ',') AS \"Value\" FROM \"RDR1\""));

                // Rows sort by FieldID, so the price field, ID 0, comes first here.
                Assert.Equal("0 TORDENIA_SAL_PRICE Sales Price Float Price 11; 1 TORDENIA_ITM_CODEBARS Item barcode Alphanumeric None 254; "
                             + "2 TORDENIA_ITM_DESCR Item description Alphanumeric None 254", FieldRows(connection, "OSCN"));
                Assert.Equal("0 TORDENIA_PR_ITM_LBL Print item label? Alphanumeric None 1 N", FieldRows(connection, "RDR1"));
                // All three valid values belong to field 0 and sort by FldValue: C, N, Y.
                Assert.Equal("0 C Customer Label; 0 N No; 0 Y Yes", ValidValues(connection, "RDR1"));
            }
        }

        [Fact]
        public void AddUpdateUserfield_BringsAnExistingFieldInLine_AndAnUncompletedScopeLeavesNothing()
        {
            // Taken on a separate connection before the scope starts, as the reference for the
            // final check.
            string before = Snapshot("RDR1");

            // The connection is opened inside the scope so its changes belong to the ambient
            // transaction.
            using (TransactionScope scope = TordeniaDbConnection.GetNewTransactionScope())
            using (SboConnection connection = Open())
            {
                var provider = new SboUserFieldMDProvider(connection);
                provider.AddUpdateUserfield("RDR1", new SboColumnDefinitionAttribute("TORDENIA_PR_ITM_LBL", "Print item label?", SboFieldType.Alphanumeric, 1, SboFieldSubType.None)
                {
                    SboBOColumnConverterType = s_program.GetNestedType("TordeniaPrintItemLabelConvertor"),
                    DefaultValue = "N",
                });
                // Same alias with a new description, size 10, default Y and no converter type.
                provider.AddUpdateUserfield("RDR1", new SboColumnDefinitionAttribute("TORDENIA_PR_ITM_LBL", "Label", SboFieldType.Alphanumeric, 10, SboFieldSubType.None)
                {
                    DefaultValue = "Y",
                });

                Assert.Equal("U_TORDENIA_PR_ITM_LBL character varying 10 'Y'::character varying", UserFields(connection, "RDR1"));
                Assert.Equal("0 TORDENIA_PR_ITM_LBL Label Alphanumeric None 10 Y", FieldRows(connection, "RDR1"));
                // With no UFD1 rows, string_agg yields NULL, so the earlier valid values must have
                // been removed.
                Assert.Null(ValidValues(connection, "RDR1"));
            }

            // The scope was disposed without Complete, so all changes above are expected to be
            // rolled back.
            Assert.Equal(before, Snapshot("RDR1"));
        }

        private static SboConnection Open()
        {
            var connection = new SboConnection(s_connectionString);
            connection.Open();
            return connection;
        }

        private static string Snapshot(string tableName)
        {
            using (SboConnection connection = Open())
            {
                // A null part concatenates as an empty string, so a missing list still compares
                // consistently.
                return UserFields(connection, tableName) + " | " + FieldRows(connection, tableName) + " | " + ValidValues(connection, tableName);
            }
        }

        private static string UserFields(SboConnection connection, string tableName)
        {
            // concat_ws skips NULLs, so text columns omit precision and scale; the escaped
            // underscore restricts matches to names beginning with "U_".
            return Read(connection, "SELECT string_agg(concat_ws(' ', column_name, data_type, character_maximum_length, numeric_precision, numeric_scale, column_default), '; ' "
                                    + "ORDER BY column_name) AS \"Value\" FROM information_schema.columns WHERE column_name LIKE 'U\\_%' AND table_name = '" + tableName + "'");
        }

        private static string FieldRows(SboConnection connection, string tableName)
        {
            return Read(connection, "SELECT string_agg(concat_ws(' ', \"FieldID\", \"AliasID\", \"Descr\", \"TypeID\", \"EditType\", \"SizeID\", \"Dflt\"), '; ' "
                                    + "ORDER BY \"FieldID\") AS \"Value\" FROM \"CUFD\" WHERE \"TableID\" = '" + tableName + "'");
        }

        private static string ValidValues(SboConnection connection, string tableName)
        {
            return Read(connection, "SELECT string_agg(concat_ws(' ', \"FieldID\", \"FldValue\", \"Descr\"), '; ' "
                                    + "ORDER BY \"FldValue\") AS \"Value\" FROM \"UFD1\" WHERE \"TableID\" = '" + tableName + "'");
        }

        private static string Read(SboConnection connection, string sql)
        {
            using (ISboRecordset recordset = SboRecordsetHelper.RunQuery(s_log, sql, connection))
            {
                // Each query aggregates to a single row whose "Value" column holds the whole
                // string.
                return recordset.GetTypedValue<string>("Value");
            }
        }
    }
}
