GRANT SELECT, INSERT, UPDATE, DELETE ON {Database}.DepersonDataSource TO {User};
GRANT SELECT, INSERT, UPDATE, DELETE ON {Database}.DepersonTable TO {User};
GRANT SELECT ON {Database}.DepersonDataSource_seq TO {User};
GRANT SELECT ON {Database}.DepersonTable_seq TO {User};
