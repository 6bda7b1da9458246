GRANT SELECT, INSERT, UPDATE, DELETE ON {Database}.DepersonDataSource TO {User};
GRANT SELECT, INSERT, UPDATE, DELETE ON {Database}.DepersonTable TO {User};
