-- Rebuilds the daily connection counts up to the given time.
CREATE OR REPLACE PROCEDURE sp_fact_update (EFTTime IN DATE)
AS
BEGIN
    DELETE FROM tbl_FactConnections;
    INSERT INTO tbl_FactConnections (ConnectionDay, Connections)
        SELECT TRUNC(Time_stamp), COUNT(*) FROM tbl_SocketConnections
        WHERE Time_stamp <= EFTTime
        GROUP BY TRUNC(Time_stamp);
END;
/
