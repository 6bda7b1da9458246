IF USER_ID('{User}') IS NULL CREATE USER [{User}] FOR LOGIN [{User}]
GO
ALTER ROLE db_datareader ADD MEMBER [{User}]
GO
ALTER ROLE db_datawriter ADD MEMBER [{User}]
GO
