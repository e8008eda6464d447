-- Stand-in for the SBO company database SBODemo_US: only the tables that the installer touches, in their plainest form.
-- OSCN: alternate catalog numbers; RDR1: sales order lines; CUFD: user fields; UFD1: their valid values.
CREATE TABLE "OSCN" (
    "ItemCode" varchar(50) NOT NULL,
    "CardCode" varchar(15) NOT NULL,
    "Substitute" varchar(50),
    PRIMARY KEY ("ItemCode", "CardCode")
);
INSERT INTO "OSCN" VALUES ('A00001', 'V10000', 'IBM-4029'), ('A00002', 'V10000', 'IBM-4030');

CREATE TABLE "RDR1" (
    "DocEntry" int NOT NULL,
    "LineNum" int NOT NULL,
    "ItemCode" varchar(50),
    "Quantity" numeric(19,6),
    PRIMARY KEY ("DocEntry", "LineNum")
);
INSERT INTO "RDR1" VALUES (1, 0, 'A00001', 10), (1, 1, 'A00002', 5);

CREATE TABLE "CUFD" (
    "TableID" varchar(20) NOT NULL,
    "FieldID" int NOT NULL,
    "AliasID" varchar(50) NOT NULL,
    "Descr" varchar(30),
    "TypeID" varchar(20),
    "EditType" varchar(20),
    "SizeID" int,
    "Dflt" varchar(254),
    PRIMARY KEY ("TableID", "FieldID")
);

CREATE TABLE "UFD1" (
    "TableID" varchar(20) NOT NULL,
    "FieldID" int NOT NULL,
    "IndexID" int NOT NULL,
    "FldValue" varchar(254),
    "Descr" varchar(254),
    PRIMARY KEY ("TableID", "FieldID", "IndexID")
);
