/*
 * A console installer that opens an SBO connection inside a transaction scope and adds or updates
 * user fields. It registers three fields on OSCN (sales price, item barcode, item description) and
 * a one-character print-label flag on RDR1, which has a default value and a converter type. The
 * scope is completed only after all of these calls return. The two private helpers follow one
 * upsert pattern: look up the record, create a new one if none exists, set its fields, then call
 * AddBO or UpdateBO, and dispose what was looked up in a finally block.
 */
using Fensanix.Foundation.Data.Sbo;
using Fensanix.Foundation.Data.Sbo.Attributes;
using Fensanix.Foundation.Data.Sbo.BusinessObjects;
using Fensanix.Foundation.Data.Sbo.BusinessObjects.Definitions;
using Fensanix.Foundation.Data.Sbo.Providers;
using Fensanix.Foundation.Reflection;
using Fensanix.Sbo.Logex.Data.BusinessObjects;
using Fensanix.Sbo.Logex.Data.Providers;
using System;
using System.Data.Common;
using System.Transactions;

namespace AddUserFieldsAndUserQueries
{
    class Program
    {
        /// <summary>
        /// Semicolon-separated key=value settings, passed to SboConnection in Main as they are.
        /// </summary>
        private static string CONNECTION_STRING = @"Server=localhost;CompanyDB=SBODemo_US;UseTrusted=False;DbUserName=sa;DbPassword=<db-password>;UserName=manager;Password=<password>;Pooling=True;MinPoolSize=2;MaxPoolSize=10;ServerType=MSSQL2005;DBCultureInfo=en-US;LicenseServer=localhost:30000;ExtraDb=TORDENIA_SBODemo_US";        

        static void Main(string[] args)
        {
            // If any AddUpdateUserfield call throws, Complete is skipped, and disposing the scope
            // rolls back the work enlisted in the ambient transaction.
            using (TransactionScope transaction = TordeniaDbConnection.GetNewTransactionScope())
            {
                using (SboConnection connection = new SboConnection(CONNECTION_STRING))
                {
                    connection.Open();
                    Console.WriteLine("Connection is open to database");

                    SboUserFieldMDProvider sboUserFieldsProvider = new SboUserFieldMDProvider(connection);
                    sboUserFieldsProvider.AddUpdateUserfield("OSCN", new SboColumnDefinitionAttribute("TORDENIA_SAL_PRICE", "Sales Price", SboFieldType.Float, 11, SboFieldSubType.Price));
                    sboUserFieldsProvider.AddUpdateUserfield("OSCN", new SboColumnDefinitionAttribute("TORDENIA_ITM_CODEBARS", "Item barcode", SboFieldType.Alphanumeric, 254, SboFieldSubType.None));
                    sboUserFieldsProvider.AddUpdateUserfield("OSCN", new SboColumnDefinitionAttribute("TORDENIA_ITM_DESCR", "Item description", SboFieldType.Alphanumeric, 254, SboFieldSubType.None));

                    // The size of 1 fits the one-letter codes Y, N and C that are declared on the
                    // converter class.
                    SboColumnDefinitionAttribute colPrintLabel = new SboColumnDefinitionAttribute("TORDENIA_PR_ITM_LBL",
                                                                                                  "Print item label?", SboFieldType.Alphanumeric, 1, SboFieldSubType.None);
                    // The converter type and the default are set before the definition is passed
                    // to AddUpdateUserfield, so that call sees them.
                    colPrintLabel.SboBOColumnConverterType = typeof(TordeniaPrintItemLabelConvertor);
                    colPrintLabel.DefaultValue = "N";

                    sboUserFieldsProvider.AddUpdateUserfield("RDR1", colPrintLabel);
                }
                // Complete runs after the connection block has been disposed but still inside the
                // scope.
                transaction.Complete();
                Console.WriteLine("Done ...");
            }
        }

        private static void AddUpdateWindowsWorkflow(string executionType, string name, string workflowType, SboConnection dbConn)
        {
            //'executionType' the UDO name (aka workflow execution type) must be string
            TordeniaWorkflowProvider workflowProvider = null;
            TordeniaWorkflow workflowUDT = null;
            try
            {
                workflowProvider = new TordeniaWorkflowProvider(dbConn);
                workflowUDT = workflowProvider.GetWorkflowByTypeName(workflowType);
                TordeniaWorkflowWwfProvider workflowDLLProvider = new TordeniaWorkflowWwfProvider(dbConn);

                // The specialized workflow is fetched only when a workflow of that type name
                // exists. The as-cast gives null if the result is not a TordeniaWorkflowWwf, and
                // that null case takes the insert path.
                TordeniaWorkflowWwf workflowWwf = workflowUDT != null ? workflowProvider.GetSpecializedWorkflow(workflowUDT.InternalKey) as TordeniaWorkflowWwf : null;
                bool insertRequired;
                if (workflowWwf == null)
                {
                    workflowWwf = workflowDLLProvider.GetNewBO();
                    insertRequired = true;
                }
                else
                {
                    insertRequired = false;
                }

                workflowWwf.Name = name;
                workflowWwf.TypeName = workflowType;
                workflowWwf.ExecutionType = executionType;

                if (insertRequired)
                {
                    workflowDLLProvider.AddBO(workflowWwf);
                }
                else
                {
                    // The existing record is updated in place. The false argument is passed
                    // through to UpdateBO as it stands.
                    workflowDLLProvider.UpdateBO(workflowWwf, false);
                }
            }
            finally
            {
                // Only the looked-up workflowUDT is disposed here.
                if (workflowUDT != null)
                {
                    workflowUDT.Dispose();
                    workflowUDT = null;
                }
            }
        }

        private static void AddUpdateExtension(string code, string name, Type type, string extensionTypeCode, SboConnection dbConn)
        {
            TordeniaExtensionProvider extensionProvider = new TordeniaExtensionProvider(dbConn);
            TordeniaExtension boExt = null;

            try
            {
                bool insert = false;
                // Records are keyed by code. Code is set only on a new record, and an existing
                // record keeps its code while its other fields are overwritten.
                boExt = extensionProvider.GetBO(code);
                if (boExt == null)
                {
                    insert = true;
                    boExt = extensionProvider.GetNewBO();
                    boExt.Code = code;
                }

                boExt.Name = name;
                boExt.ExtensionTypeCode = extensionTypeCode;
                // The type is stored as the type-and-assembly name string built by
                // ReflectionHelper.
                boExt.Type = ReflectionHelper.GetTypeAndAssemblyName(type);

                if (insert)
                {
                    extensionProvider.AddBO(boExt);
                }
                else
                {
                    extensionProvider.UpdateBO(boExt, false);
                }
            }
            finally
            {
                if (boExt != null)
                {
                    boExt.Dispose();
                    boExt = null;
                }
            }
        }

        /// <summary>
        /// The attributes list the column values Y, N and C together with their display labels.
        /// Both conversion methods below return null for any input.
        /// </summary>
        [SboColumnValue("Y", "Yes")]
        [SboColumnValue("N", "No")]
        [SboColumnValue("C", "Customer Label")]
        public class TordeniaPrintItemLabelConvertor : ISboBOPropertyColumnConvertor
        {
            public object ConvertColumnToBOProperty(object columnValue)
            {
                return null;
            }

            public object ConvertBOPropertyToColumn(object propertyValue)
            {
                return null;
            }
        }

    }
}
