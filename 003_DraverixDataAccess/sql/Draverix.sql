-- ============================================================================================
-- Draverix.sql: the database schema that the back end reads and writes (Microsoft SQL Server).
--
-- Run it once on an empty database (the connection's Initial Catalog, e.g. Draverix). It makes
-- every table, view and seed row that the code of 003_DraverixDataAccess and
-- 001_DraverixBusinessRules names, with the table, view and column names that the SQL text in
-- 003 and the metadata classes in 002 (Draverix.InterProj.Common.Data.*,
-- Draverix.ERP.Common.Data.*) use:
--   - key generator:         AutoNumberMgr                  (SequenceManager)
--   - stored query texts:    QueryMetadataDB, QueryStatementDB, V_QueryStatementDB
--                                                           (QueryStatementManager)
--   - localised texts:       Language, LanguageKey, LanguageText, V_Language, V_LanguageKey,
--                            V_LanguageText                 (DbLanguageProvider)
--   - users and sites:       Utilizator, Site (the host application's users and sites; the code
--                            names only their columns in the views: user name, e-mail, site name)
--   - operations:            PEntity, POperation, V_EntityOperation
--                                                           (POperationQuery, 001 Operations)
--   - saved grid filters:    FiltruGrid                     (FiltruGridDAL)
--   - alerts:                AlertaCategorie, Alerta, AlertaDestinatar, AlertaInstanta and the
--                            views V_AlertaCategorie, V_Alerta, V_AlertaFull, V_AlertaMissed,
--                            V_AlertaDestinatar, V_AlertaInstanta
--                                                           (Alerta*DAL, Alerta*Query, 001 Alerts)
--   - reports:               CategorieRaport, Raport, RaportGenerat and the views
--                            V_CategorieRaport, V_Raport, V_RaportGenerat
--                                                           (CategorieRaport*, Raport*)
-- Keys: tables whose DAL reads the new key back (IdentityPk) have IDENTITY(1,1) keys; the keys of
-- CategorieRaport and FiltruGrid come from SequenceManager; catalogue tables that the code only
-- reads take the key their rows are inserted with.
-- Needs SQL Server 2017 or later (STRING_AGG in V_AlertaFull); the rest is SQL Server 2005 T-SQL.
-- The tables of the entities (GenericDal, GenericQuery, BaseQueryRows: an int key, an int
-- nVersion column, image/text/ntext columns for large values) belong to the application that
-- defines those entities, and so do its stored procedures and table-valued functions.
-- ============================================================================================

-- SequenceManager: one row per table; the next free key of that table.
CREATE TABLE AutoNumberMgr
(
	TableName NVARCHAR(128) NOT NULL CONSTRAINT PK_AutoNumberMgr PRIMARY KEY,
	NextValue INT NOT NULL
)
GO

-- QueryStatementManager: query metadata as XML, read by name.
CREATE TABLE QueryMetadataDB
(
	IdQueryMetadataDB INT NOT NULL CONSTRAINT PK_QueryMetadataDB PRIMARY KEY,
	sXmlQueryMetadata NVARCHAR(MAX) NULL,
	sName NVARCHAR(255) NOT NULL CONSTRAINT UQ_QueryMetadataDB_sName UNIQUE
)
GO

-- QueryStatementManager: query statements as XML (<xml><QueryStatement .../></xml>), read by name.
CREATE TABLE QueryStatementDB
(
	IdQueryStatementDB INT NOT NULL CONSTRAINT PK_QueryStatementDB PRIMARY KEY,
	sQueryXml NVARCHAR(MAX) NULL,
	sName NVARCHAR(255) NOT NULL CONSTRAINT UQ_QueryStatementDB_sName UNIQUE,
	IdQueryMetadataDB INT NOT NULL,
	CONSTRAINT FK_QueryStatementDB_QueryMetadataDB FOREIGN KEY (IdQueryMetadataDB) REFERENCES QueryMetadataDB (IdQueryMetadataDB)
)
GO

CREATE VIEW V_QueryStatementDB
AS
SELECT S.IdQueryStatementDB, S.sQueryXml, S.sName, M.sName AS QueryMetadataDBName, S.IdQueryMetadataDB
FROM QueryStatementDB S
	INNER JOIN QueryMetadataDB M ON M.IdQueryMetadataDB = S.IdQueryMetadataDB
GO

-- DbLanguageProvider: languages (sName is the language id, e.g. RO) with the parent they fall
-- back to.
CREATE TABLE Language
(
	IdLanguage INT NOT NULL CONSTRAINT PK_Language PRIMARY KEY,
	sName NVARCHAR(50) NOT NULL CONSTRAINT UQ_Language_sName UNIQUE,
	IdParent INT NULL,
	CONSTRAINT FK_Language_Language FOREIGN KEY (IdParent) REFERENCES Language (IdLanguage)
)
GO

CREATE TABLE LanguageKey
(
	IdLanguageKey INT NOT NULL CONSTRAINT PK_LanguageKey PRIMARY KEY,
	sKey NVARCHAR(255) NOT NULL CONSTRAINT UQ_LanguageKey_sKey UNIQUE,
	sDescription NVARCHAR(50) NULL
)
GO

CREATE TABLE LanguageText
(
	IdLanguageText INT NOT NULL CONSTRAINT PK_LanguageText PRIMARY KEY,
	sText NVARCHAR(255) NULL,
	IdLanguage INT NOT NULL,
	IdLanguageKey INT NOT NULL,
	CONSTRAINT FK_LanguageText_Language FOREIGN KEY (IdLanguage) REFERENCES Language (IdLanguage),
	CONSTRAINT FK_LanguageText_LanguageKey FOREIGN KEY (IdLanguageKey) REFERENCES LanguageKey (IdLanguageKey),
	CONSTRAINT UQ_LanguageText_Language_Key UNIQUE (IdLanguage, IdLanguageKey)
)
GO

CREATE VIEW V_Language
AS
SELECT L.IdLanguage, L.sName, L.IdParent, P.sName AS ParentName
FROM Language L
	LEFT JOIN Language P ON P.IdLanguage = L.IdParent
GO

CREATE VIEW V_LanguageKey
AS
SELECT K.IdLanguageKey, K.sKey, K.sDescription
FROM LanguageKey K
GO

CREATE VIEW V_LanguageText
AS
SELECT T.IdLanguageText, T.sText, T.IdLanguage, L.sName AS LanguageName, T.IdLanguageKey, K.sKey AS LanguageKeyKey
FROM LanguageText T
	INNER JOIN Language L ON L.IdLanguage = T.IdLanguage
	INNER JOIN LanguageKey K ON K.IdLanguageKey = T.IdLanguageKey
GO

-- Users of the host application: alert recipients, alert inbox owners, report and filter owners.
CREATE TABLE Utilizator
(
	IdUtilizator INT NOT NULL CONSTRAINT PK_Utilizator PRIMARY KEY,
	sNume NVARCHAR(100) NOT NULL,
	sEmail NVARCHAR(255) NULL
)
GO

-- Sites of the host application, where reports are generated.
CREATE TABLE Site
(
	IdSite INT NOT NULL CONSTRAINT PK_Site PRIMARY KEY,
	sNume NVARCHAR(100) NOT NULL
)
GO

-- Entities whose operations can fire alerts.
CREATE TABLE PEntity
(
	IdPEntity INT NOT NULL CONSTRAINT PK_PEntity PRIMARY KEY,
	sName NVARCHAR(100) NOT NULL CONSTRAINT UQ_PEntity_sName UNIQUE
)
GO

-- Operations of the entities; sFullMethodName is "Interface.Method" as 001 Operations builds it
-- (e.g. IXManager.Add, IXManager.Modify, IXManager.Delete), sAssembly the assembly of the interface.
CREATE TABLE POperation
(
	IdPOperation INT NOT NULL CONSTRAINT PK_POperation PRIMARY KEY,
	sName NVARCHAR(100) NOT NULL,
	IdPEntity INT NOT NULL,
	sFullMethodName NVARCHAR(255) NOT NULL CONSTRAINT UQ_POperation_sFullMethodName UNIQUE,
	sAssembly NVARCHAR(255) NOT NULL,
	bForAlerts BIT NOT NULL,
	CONSTRAINT FK_POperation_PEntity FOREIGN KEY (IdPEntity) REFERENCES PEntity (IdPEntity)
)
GO

CREATE VIEW V_EntityOperation
AS
SELECT O.IdPOperation, O.sName, O.IdPEntity, O.bForAlerts, O.sFullMethodName, O.sAssembly
FROM POperation O
GO

-- Saved grid filters (also the filters of alerts); sFiltru holds the serialized Filter.
CREATE TABLE FiltruGrid
(
	IdFiltruGrid INT NOT NULL CONSTRAINT PK_FiltruGrid PRIMARY KEY,
	sNumeGrid NVARCHAR(100) NOT NULL,
	sNumeFiltru NVARCHAR(100) NOT NULL,
	nTip INT NULL,
	sFiltru NVARCHAR(MAX) NOT NULL,
	IdUser INT NULL,
	CONSTRAINT FK_FiltruGrid_Utilizator FOREIGN KEY (IdUser) REFERENCES Utilizator (IdUtilizator)
)
GO

CREATE TABLE AlertaCategorie
(
	IdAlertaCategorie INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AlertaCategorie PRIMARY KEY,
	sNume NVARCHAR(100) NOT NULL
)
GO

CREATE VIEW V_AlertaCategorie
AS
SELECT C.IdAlertaCategorie, C.sNume
FROM AlertaCategorie C
GO

-- Alerts. nTip: bit 1 stores an AlertaInstanta row, bit 2 e-mails the recipients.
-- An operation alert has IdPOperation and no schedule (nMinutesInterval NULL); a timed alert has
-- no IdPOperation, dStartDate and nMinutesInterval (0 = once, at dStartDate).
CREATE TABLE Alerta
(
	IdAlerta INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Alerta PRIMARY KEY,
	sNume NVARCHAR(100) NOT NULL,
	nTip INT NOT NULL,
	Autor INT NOT NULL,
	sText NVARCHAR(4000) NOT NULL,
	IdPOperation INT NULL,
	IdFiltru INT NULL,
	nMinutesInterval INT NULL,
	dStartDate DATETIME NULL,
	sFullTypeName NVARCHAR(255) NULL,
	sFullAssemblyName NVARCHAR(255) NULL,
	sParametersXML NVARCHAR(MAX) NULL,
	IdAlertaCategorie INT NULL,
	CONSTRAINT FK_Alerta_POperation FOREIGN KEY (IdPOperation) REFERENCES POperation (IdPOperation),
	CONSTRAINT FK_Alerta_FiltruGrid FOREIGN KEY (IdFiltru) REFERENCES FiltruGrid (IdFiltruGrid),
	CONSTRAINT FK_Alerta_AlertaCategorie FOREIGN KEY (IdAlertaCategorie) REFERENCES AlertaCategorie (IdAlertaCategorie)
)
GO

-- Recipients of an alert (IdUserOrGroup: a Utilizator).
CREATE TABLE AlertaDestinatar
(
	IdAlertaDestinatar INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AlertaDestinatar PRIMARY KEY,
	IdAlerta INT NOT NULL,
	IdUserOrGroup INT NOT NULL,
	CONSTRAINT FK_AlertaDestinatar_Alerta FOREIGN KEY (IdAlerta) REFERENCES Alerta (IdAlerta)
)
GO

-- Fired alerts (the alert inbox). The alert's name is copied, so a row outlives its alert.
CREATE TABLE AlertaInstanta
(
	IdAlertaInstanta INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_AlertaInstanta PRIMARY KEY,
	IdAlerta INT NULL,
	sText NVARCHAR(MAX) NOT NULL,
	dData DATETIME NOT NULL CONSTRAINT DF_AlertaInstanta_dData DEFAULT GETDATE(),
	sNumeAlerta NVARCHAR(100) NOT NULL
)
GO

-- Operation alerts only (GetAlertaById reads the entity and operation of every row).
CREATE VIEW V_Alerta
AS
SELECT A.IdAlerta, A.sNume, A.nTip, A.Autor, A.sText,
	O.IdPEntity, E.sName AS NumeEntitate, A.IdPOperation, O.sName AS NumeOperatie,
	A.IdFiltru, F.sNumeFiltru AS NumeFiltru, F.sFiltru AS Filtru,
	A.nMinutesInterval, A.dStartDate, A.sFullAssemblyName, A.sFullTypeName, A.sParametersXML
FROM Alerta A
	INNER JOIN POperation O ON O.IdPOperation = A.IdPOperation
	INNER JOIN PEntity E ON E.IdPEntity = O.IdPEntity
	LEFT JOIN FiltruGrid F ON F.IdFiltruGrid = A.IdFiltru
GO

-- Every alert, for the dispatcher (Alerter): the first run of a timed alert is its dStartDate,
-- and DestinationEmails lists the recipients' e-mail addresses separated by ';'.
CREATE VIEW V_AlertaFull
AS
SELECT A.IdAlerta, A.sNume, A.nTip, A.Autor, A.sText,
	O.IdPEntity, E.sName AS NumeEntitate, A.IdPOperation, O.sName AS NumeOperatie,
	A.IdFiltru, F.sNumeFiltru AS NumeFiltru, F.sFiltru AS Filtru,
	A.nMinutesInterval, A.dStartDate, A.sFullAssemblyName, A.sFullTypeName, A.sParametersXML,
	A.dStartDate AS NextRunDate,
	(SELECT STRING_AGG(U.sEmail, N';')
		FROM AlertaDestinatar D
			INNER JOIN Utilizator U ON U.IdUtilizator = D.IdUserOrGroup
		WHERE D.IdAlerta = A.IdAlerta) AS DestinationEmails
FROM Alerta A
	LEFT JOIN POperation O ON O.IdPOperation = A.IdPOperation
	LEFT JOIN PEntity E ON E.IdPEntity = O.IdPEntity
	LEFT JOIN FiltruGrid F ON F.IdFiltruGrid = A.IdFiltru
GO

-- One-time alerts whose time has passed and which have stored no AlertaInstanta row yet.
CREATE VIEW V_AlertaMissed
AS
SELECT V.IdAlerta, V.sNume, V.nTip, V.Autor, V.sText,
	V.IdPEntity, V.NumeEntitate, V.IdPOperation, V.NumeOperatie,
	V.IdFiltru, V.NumeFiltru, V.Filtru,
	V.nMinutesInterval, V.dStartDate, V.sFullAssemblyName, V.sFullTypeName, V.sParametersXML,
	V.NextRunDate, V.DestinationEmails
FROM V_AlertaFull V
WHERE V.IdPOperation IS NULL
	AND V.nMinutesInterval = 0
	AND V.dStartDate <= GETDATE()
	AND V.IdAlerta NOT IN (SELECT I.IdAlerta FROM AlertaInstanta I WHERE I.IdAlerta IS NOT NULL)
GO

CREATE VIEW V_AlertaDestinatar
AS
SELECT D.IdAlertaDestinatar, D.IdAlerta, D.IdUserOrGroup, U.sNume AS NumeUserOrGroup, A.IdPOperation
FROM AlertaDestinatar D
	INNER JOIN Alerta A ON A.IdAlerta = D.IdAlerta
	INNER JOIN Utilizator U ON U.IdUtilizator = D.IdUserOrGroup
GO

-- The alert inbox: each stored alert once for every recipient of its alert. A row's key is the
-- stored alert's key times 100 plus the recipient's place among the alert's recipients, so that it
-- is unique and a user's newer alerts have greater keys (an alert has fewer than 100 recipients).
CREATE VIEW V_AlertaInstanta
AS
SELECT CONVERT(INT, I.IdAlertaInstanta * 100 + (SELECT COUNT(*) FROM AlertaDestinatar P
		WHERE P.IdAlerta = D.IdAlerta AND P.IdAlertaDestinatar <= D.IdAlertaDestinatar)) AS IdAlertaInstantaDestinatar,
	I.IdAlerta, I.sNumeAlerta, I.sText, D.IdUserOrGroup AS IdUser, I.dData,
	CONVERT(CHAR(8), I.dData, 112) AS sData
FROM AlertaInstanta I
	INNER JOIN AlertaDestinatar D ON D.IdAlerta = I.IdAlerta
GO

CREATE TABLE CategorieRaport
(
	IdCategorieRaport INT NOT NULL CONSTRAINT PK_CategorieRaport PRIMARY KEY,
	sNumeCategorie NVARCHAR(100) NOT NULL CONSTRAINT UQ_CategorieRaport_sNumeCategorie UNIQUE
)
GO

CREATE VIEW V_CategorieRaport
AS
SELECT C.IdCategorieRaport, C.sNumeCategorie
FROM CategorieRaport C
GO

-- Reports: sText is the report's SQL; bAvailable is not written by RaportDAL.
CREATE TABLE Raport
(
	IdRaport INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_Raport PRIMARY KEY,
	sNume NVARCHAR(100) NOT NULL,
	sDescription NVARCHAR(500) NOT NULL CONSTRAINT DF_Raport_sDescription DEFAULT N'',
	sText NVARCHAR(MAX) NULL,
	IdCategorieRaport INT NOT NULL,
	IdRaportParent INT NULL,
	bAvailable BIT NOT NULL CONSTRAINT DF_Raport_bAvailable DEFAULT 1,
	CONSTRAINT FK_Raport_CategorieRaport FOREIGN KEY (IdCategorieRaport) REFERENCES CategorieRaport (IdCategorieRaport),
	CONSTRAINT FK_Raport_Raport FOREIGN KEY (IdRaportParent) REFERENCES Raport (IdRaport)
)
GO

CREATE VIEW V_Raport
AS
SELECT R.IdRaport, R.sNume, R.sDescription, R.sText, R.IdCategorieRaport, C.sNumeCategorie AS NumeCategorie,
	R.IdRaportParent, R.bAvailable
FROM Raport R
	INNER JOIN CategorieRaport C ON C.IdCategorieRaport = R.IdCategorieRaport
GO

-- Generated reports: nStare is the generation state, Setari the serialized settings.
CREATE TABLE RaportGenerat
(
	IdRaportGenerat INT IDENTITY(1,1) NOT NULL CONSTRAINT PK_RaportGenerat PRIMARY KEY,
	IdRaport INT NOT NULL,
	sTitlu NVARCHAR(200) NULL,
	IdUser INT NOT NULL,
	IdSite INT NOT NULL,
	dDataStartGenerare DATETIME NOT NULL CONSTRAINT DF_RaportGenerat_dDataStartGenerare DEFAULT GETDATE(),
	nStare TINYINT NOT NULL CONSTRAINT DF_RaportGenerat_nStare DEFAULT 0,
	sNumeFisier NVARCHAR(255) NULL,
	Setari VARBINARY(MAX) NULL,
	sRuntimeXML NVARCHAR(MAX) NULL,
	CONSTRAINT FK_RaportGenerat_Raport FOREIGN KEY (IdRaport) REFERENCES Raport (IdRaport),
	CONSTRAINT FK_RaportGenerat_Utilizator FOREIGN KEY (IdUser) REFERENCES Utilizator (IdUtilizator),
	CONSTRAINT FK_RaportGenerat_Site FOREIGN KEY (IdSite) REFERENCES Site (IdSite)
)
GO

CREATE VIEW V_RaportGenerat
AS
SELECT G.IdRaportGenerat, G.IdRaport, R.IdCategorieRaport, C.sNumeCategorie AS NumeCategorie,
	R.sNume AS NumeRaport, R.sDescription AS Description, G.sTitlu, G.IdUser, U.sNume AS UserName,
	G.IdSite, S.sNume AS NumeSite, G.dDataStartGenerare, G.nStare, G.Setari, G.sNumeFisier
FROM RaportGenerat G
	INNER JOIN Raport R ON R.IdRaport = G.IdRaport
	INNER JOIN CategorieRaport C ON C.IdCategorieRaport = R.IdCategorieRaport
	INNER JOIN Utilizator U ON U.IdUtilizator = G.IdUser
	INNER JOIN Site S ON S.IdSite = G.IdSite
GO

-- Seed rows: the default language RO (DbLanguageProvider) and EN, which falls back to RO.
INSERT INTO Language (IdLanguage, sName, IdParent) VALUES (1, N'RO', NULL)
INSERT INTO Language (IdLanguage, sName, IdParent) VALUES (2, N'EN', 1)
GO
