CREATE VIEW vw_Actions AS
    SELECT a.ID, a.Time_stamp, a.Action, s.RemoteIP
    FROM TBL_ACTIONS a JOIN tbl_SocketConnections s ON s.ID = a.SocketConnectionID
GO
