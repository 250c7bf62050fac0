-- Objects that only the tests use (procedures and functions of the data-access jobs).

-- J16-J21 (data access core, tests/Draverix.Tests/DataAccess): TestArticol has every kind of column
-- the DAL reads and writes (identity key, nVersion, a unique code, image, ntext and text); each test
-- keeps its rows apart by sGrup. V_TestArticol is the view its query metadata reads. The function
-- and the procedures serve the table-function, stored-procedure and FOR XML tests; TestSecventa is
-- a second table for SequenceManager.
CREATE TABLE TestArticol
(
	IdTestArticol INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_TestArticol PRIMARY KEY,
	nVersion INT NOT NULL CONSTRAINT DF_TestArticol_nVersion DEFAULT 1,
	sGrup NVARCHAR(20) NOT NULL,
	sCod NVARCHAR(50) NOT NULL CONSTRAINT UQ_TestArticol_sCod UNIQUE,
	sNume NVARCHAR(100) NULL,
	nCantitate INT NULL,
	nPret DECIMAL(18, 2) NULL,
	bImagine IMAGE NULL,
	sNota NTEXT NULL,
	sNotaAnsi TEXT NULL
)
GO

CREATE VIEW V_TestArticol
AS
SELECT IdTestArticol, nVersion, sGrup, sCod, sNume, nCantitate, nPret, bImagine, sNota, sNotaAnsi
FROM TestArticol
GO

CREATE FUNCTION fn_TestArticolPeste (@sGrup NVARCHAR(20), @nCantitate INT)
RETURNS TABLE
AS
RETURN (SELECT IdTestArticol, nVersion, sGrup, sCod, sNume, nCantitate, nPret FROM TestArticol
	WHERE sGrup = @sGrup AND nCantitate > @nCantitate)
GO

CREATE PROCEDURE sp_TestArticolNumara
	@sGrup NVARCHAR(20),
	@nNumar INT OUTPUT,
	@sPrimul NVARCHAR(50) OUTPUT
AS
BEGIN
	SELECT @nNumar = COUNT(*), @sPrimul = MIN(sCod) FROM TestArticol WHERE sGrup = @sGrup
	SELECT sCod, nCantitate FROM TestArticol WHERE sGrup = @sGrup ORDER BY sCod
	RETURN 7
END
GO

CREATE PROCEDURE sp_TestArticolXml
	@sGrup NVARCHAR(20)
AS
	SELECT sCod, nCantitate FROM TestArticol WHERE sGrup = @sGrup ORDER BY sCod FOR XML AUTO, ROOT('Articole')
GO

-- The hooks that DefaultDalEventsSqlServer runs around a delete (DataAccess/CoreFaultTests.cs); both
-- let the delete go on.
CREATE PROCEDURE DAL_OnBeforeDelete
	@sTabel NVARCHAR(128),
	@Id INT
AS
	RETURN 0
GO

CREATE PROCEDURE DAL_OnAfterDelete
	@sTabel NVARCHAR(128),
	@Id INT
AS
	RETURN 0
GO

CREATE TABLE TestSecventa
(
	IdTestSecventa INT NOT NULL CONSTRAINT PK_TestSecventa PRIMARY KEY
)
GO

-- J14 (RaportTests): the user and the site that the generated report of the test belongs to.
INSERT INTO Utilizator (IdUtilizator, sNume) VALUES (1401, N'J14 utilizator')
INSERT INTO Site (IdSite, sNume) VALUES (1401, N'J14 site')
GO

-- J8-J12 (tests/Draverix.Tests/BusinessRules/Alert*Tests.cs, DataAccess/AlertDataTests.cs): the alert
-- recipients (801-803 have e-mail addresses; 1001, 1101 and 1201 own the inboxes of the J10, J11 and
-- J12 tests) and the operations of a test entity that the J8 and J9 alerts belong to (J11 uses the
-- example's IProdusManager.Modify).
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (801, N'J8 Ana', N'ana@draverix.test')
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (802, N'J8 Ion', N'ion@draverix.test')
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (803, N'J8 Maria', N'maria@draverix.test')
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (1001, N'J10 utilizator', NULL)
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (1101, N'J11 utilizator', NULL)
INSERT INTO Utilizator (IdUtilizator, sNume, sEmail) VALUES (1201, N'J12 utilizator', NULL)
INSERT INTO PEntity (IdPEntity, sName) VALUES (801, N'AlertaTest')
INSERT INTO POperation (IdPOperation, sName, IdPEntity, sFullMethodName, sAssembly, bForAlerts) VALUES (801, N'J8 Adaugare', 801, N'IAlertaTestManager.Add', N'Draverix.Tests', 1)
INSERT INTO POperation (IdPOperation, sName, IdPEntity, sFullMethodName, sAssembly, bForAlerts) VALUES (901, N'J9 Stergere', 801, N'IAlertaTestManager.Delete', N'Draverix.Tests', 1)
GO

-- J22 (DataAccess/QueryStatementTests.cs): one stored query over V_TestArticol with a parameter, and
-- the stored query metadata it reads into.
INSERT INTO QueryMetadataDB (IdQueryMetadataDB, sXmlQueryMetadata, sName) VALUES (2201, N'<xml><QueryMetadata><QueryMembers><QueryMember MemberName="IdPK" ColumnName="IdTestArticol" ColumnCaption="IdPK" Visible="True" DataType="Int" PrimaryKey="True"><Filter Type="None" /></QueryMember><QueryMember MemberName="Cod" ColumnName="sCod" ColumnCaption="Cod" Visible="True" DataType="VarWString"><Filter Type="None" /></QueryMember><QueryMember MemberName="Grup" ColumnName="sGrup" ColumnCaption="Grup" Visible="True" DataType="VarWString"><Filter Type="None" /></QueryMember></QueryMembers><TableName Name="V_TestArticol" /></QueryMetadata></xml>', N'J22ArticolMetadata')
INSERT INTO QueryStatementDB (IdQueryStatementDB, sQueryXml, sName, IdQueryMetadataDB) VALUES (2201, N'<xml><QueryStatement SelectType="Select" ColumnsList="IdTestArticol, sCod, sGrup" From="V_TestArticol" Where="sGrup = @@sGrup" OrderBy="sCod" /><Parameters><Parameter MemberName="Grup" ColumnName="sGrup" ColumnCaption="Grup" Visible="True" DataType="VarWString"><Filter Type="None" /></Parameter></Parameters></xml>', N'J22ArticoleDinGrup', 2201)
GO

-- J23 (DataAccess/LanguageTests.cs): a child language falling back to its parent; one key has text in
-- both, one only in the parent, one an empty text in the child.
INSERT INTO Language (IdLanguage, sName, IdParent) VALUES (2301, N'J23P', NULL)
INSERT INTO Language (IdLanguage, sName, IdParent) VALUES (2302, N'J23C', 2301)
INSERT INTO LanguageKey (IdLanguageKey, sKey, sDescription) VALUES (2301, N'J23.Copil', NULL)
INSERT INTO LanguageKey (IdLanguageKey, sKey, sDescription) VALUES (2302, N'J23.Parinte', NULL)
INSERT INTO LanguageText (IdLanguageText, sText, IdLanguage, IdLanguageKey) VALUES (2301, N'Text în copil', 2302, 2301)
INSERT INTO LanguageText (IdLanguageText, sText, IdLanguage, IdLanguageKey) VALUES (2302, N'Copil în părinte', 2301, 2301)
INSERT INTO LanguageText (IdLanguageText, sText, IdLanguage, IdLanguageKey) VALUES (2303, N'Text în părinte', 2301, 2302)
INSERT INTO LanguageKey (IdLanguageKey, sKey, sDescription) VALUES (2303, N'J23.Gol', NULL)
INSERT INTO LanguageText (IdLanguageText, sText, IdLanguage, IdLanguageKey) VALUES (2304, NULL, 2302, 2303)
INSERT INTO LanguageText (IdLanguageText, sText, IdLanguage, IdLanguageKey) VALUES (2305, N'Gol în părinte', 2301, 2303)
GO
