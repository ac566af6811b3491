-- Tables of StorageStatsLib.Data.DataContext for MariaDB/MySQL (provider MySql.Data.MySqlClient).
CREATE TABLE IF NOT EXISTS UserPlans (
    Id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    `Limit` INT NOT NULL
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS AspNetUsers (
    Id VARCHAR(128) NOT NULL PRIMARY KEY,
    UserPlanId INT NOT NULL,
    UseCustomUserPlan TINYINT(1) NOT NULL DEFAULT 0,
    CustomLimit INT NOT NULL DEFAULT 0,
    DirectoryPath LONGTEXT NULL,
    CONSTRAINT FK_AspNetUsers_UserPlans FOREIGN KEY (UserPlanId) REFERENCES UserPlans (Id)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE IF NOT EXISTS StorageUsageHistories (
    Id CHAR(36) NOT NULL PRIMARY KEY,
    UserId VARCHAR(128) NULL,
    TimeStamp DATETIME NOT NULL,
    UsageStatsAsJson LONGTEXT NULL,
    INDEX IX_StorageUsageHistories_UserId_TimeStamp (UserId, TimeStamp)
) DEFAULT CHARSET = utf8mb4;

-- The store-generated Guid key: the provider reads the new key back from tmpIdentity_StorageUsageHistories.
DROP TRIGGER IF EXISTS StorageUsageHistories_IdentityTgr;
DELIMITER //
CREATE TRIGGER StorageUsageHistories_IdentityTgr BEFORE INSERT ON StorageUsageHistories
FOR EACH ROW
BEGIN
    SET NEW.Id = UUID();
    DROP TEMPORARY TABLE IF EXISTS tmpIdentity_StorageUsageHistories;
    CREATE TEMPORARY TABLE tmpIdentity_StorageUsageHistories (guid CHAR(36)) ENGINE = MEMORY;
    INSERT INTO tmpIdentity_StorageUsageHistories VALUES (NEW.Id);
END//
DELIMITER ;
