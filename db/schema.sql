-- The database that the SQL Server stand-in (stubs/SqlServer) runs, in SQLite's SQL.
CREATE TABLE Dashboard (CustId TEXT, Item TEXT, Amount INTEGER);

INSERT INTO Dashboard (CustId, Item, Amount) VALUES
    ('C001', 'Orders', 12),
    ('C001', 'Invoices', 5),
    ('C002', 'Orders', 7),
    ('C002', 'Invoices', 3);
