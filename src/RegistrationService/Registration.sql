-- The registration database: the tables and columns that RegistrationDataSource names.
CREATE TABLE Products
(
	prId INTEGER PRIMARY KEY,
	prName NVARCHAR(255) NOT NULL,
	prNumberOfActivationsPerSerialNumber INT NULL,
	prHasPCVersion BIT NOT NULL,
	prPCActivationFilename NVARCHAR(255) NULL,
	prPCActivationFilePath NVARCHAR(255) NULL,
	prHasMacVersion BIT NOT NULL,
	prMacActivationFilename NVARCHAR(255) NULL,
	prMacActivationFilePath NVARCHAR(255) NULL,
	prIsMultiActivations BIT NOT NULL
);

CREATE TABLE ActivationCodes
(
	acId INTEGER PRIMARY KEY,
	acActivationCode NVARCHAR(255) NOT NULL,
	acSerialNumber NVARCHAR(255) NULL,
	acprId INT NOT NULL,
	UNIQUE (acActivationCode, acprId)
);

CREATE TABLE MultiActivatedSerialNumbers
(
	snId INTEGER PRIMARY KEY,
	snprId INT NOT NULL,
	snSerialNumber NVARCHAR(255) NOT NULL,
	snMaxActivations INT NOT NULL,
	snCustomerName NVARCHAR(255) NOT NULL
);

CREATE TABLE MultiActivationCodes
(
	macId INTEGER PRIMARY KEY,
	macsnId INT NOT NULL,
	macActivationCode NVARCHAR(255) NOT NULL
);
