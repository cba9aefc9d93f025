CREATE INDEX IX_SocketConnections_Time_stamp ON tbl_SocketConnections (Time_stamp)
GO
