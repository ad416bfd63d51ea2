CREATE TABLE country (countryId int PRIMARY KEY NOT NULL, country nvarchar(100));
CREATE TABLE customer (customerID int PRIMARY KEY NOT NULL, company nvarchar(100), contactPerson nvarchar(100), phone nvarchar(50), fax nvarchar(50),
  city nvarchar(100), region nvarchar(100), balance int, countryId int REFERENCES country (countryId));
