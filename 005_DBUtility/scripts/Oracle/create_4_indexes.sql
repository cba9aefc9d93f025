CREATE INDEX IX_SocketConn_Time_stamp ON tbl_SocketConnections (Time_stamp)
/
