-- Rebuilds the daily connection counts up to the given time.
CREATE PROCEDURE sp_fact_update
    @EFTTime DATETIME
AS
BEGIN
    DELETE FROM tbl_FactConnections;
    INSERT INTO tbl_FactConnections (ConnectionDay, Connections)
        SELECT CAST(Time_stamp AS DATE), COUNT(*) FROM tbl_SocketConnections
        WHERE Time_stamp <= @EFTTime
        GROUP BY CAST(Time_stamp AS DATE);
END
GO
