-- Tables of the example project (examples/): Produs, the entity that the example client saves,
-- reads, updates and deletes through Draverix.Server, and CategorieProdus, its parent table.
CREATE TABLE [CategorieProdus] (
	[IdCategorieProdus] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_CategorieProdus] PRIMARY KEY,
	[sNume] nvarchar(50) NOT NULL
)
GO
CREATE TABLE [Produs] (
	[IdProdus] int IDENTITY(1,1) NOT NULL CONSTRAINT [PK_Produs] PRIMARY KEY,
	[nVersion] int NOT NULL,
	[sNume] nvarchar(100) NOT NULL CONSTRAINT [UQ_Produs_sNume] UNIQUE,
	[nPret] decimal(18, 2) NULL,
	[dDataIntrare] datetime NULL,
	[IdCategorieProdus] int NULL CONSTRAINT [FK_Produs_CategorieProdus] REFERENCES [CategorieProdus] ([IdCategorieProdus])
)
GO
INSERT INTO [CategorieProdus] ([sNume]) VALUES (N'Papetarie')
GO
INSERT INTO [CategorieProdus] ([sNume]) VALUES (N'Birotica')
GO

-- The products dearer than a price, as a table-valued function that
-- IEntityManager.GetData runs for a FunctionCustomData; and the operations of IProdusManager, which
-- 001 Operations loads once from V_EntityOperation.
CREATE FUNCTION fn_ProdusPeste (@nPret DECIMAL(18, 2))
RETURNS TABLE
AS
RETURN (SELECT IdProdus, sNume, nPret FROM Produs WHERE nPret > @nPret)
GO
INSERT INTO [PEntity] ([IdPEntity], [sName]) VALUES (901, N'Produs')
GO
INSERT INTO [POperation] ([IdPOperation], [sName], [IdPEntity], [sFullMethodName], [sAssembly], [bForAlerts]) VALUES (9011, N'Adaugare produs', 901, N'IProdusManager.Add', N'Draverix.Exemplu.Common', 1)
GO
INSERT INTO [POperation] ([IdPOperation], [sName], [IdPEntity], [sFullMethodName], [sAssembly], [bForAlerts]) VALUES (9012, N'Modificare produs', 901, N'IProdusManager.Modify', N'Draverix.Exemplu.Common', 1)
GO
INSERT INTO [POperation] ([IdPOperation], [sName], [IdPEntity], [sFullMethodName], [sAssembly], [bForAlerts]) VALUES (9013, N'Stergere produs', 901, N'IProdusManager.Delete', N'Draverix.Exemplu.Common', 0)
GO
