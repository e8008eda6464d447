-- The Tordenia tables that this build uses: the workflows and the extensions.
CREATE TABLE "TORDENIA_WKFL" (
    "InternalKey" serial PRIMARY KEY,
    "Name" varchar(100),
    "TypeName" varchar(254),
    "ExecutionType" varchar(50)
);

CREATE TABLE "TORDENIA_EXTN" (
    "Code" varchar(50) PRIMARY KEY,
    "Name" varchar(100),
    "ExtensionTypeCode" varchar(50),
    "Type" varchar(254)
);
