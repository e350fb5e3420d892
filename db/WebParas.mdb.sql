-- WebParas.mdb: the site's settings (WebMisc, row SN = 1) and the list of other sites (ServerList).
create table WebMisc (
    SN integer primary key,
    LocalSiteName text,
    UseSQLServerDatabse bit,
    SQLServerAddress text,
    SQLServerDatabaseName text,
    SQLServerUserName text,
    SQLServerPassword text,
    backupdirectory text
);
insert into WebMisc values (1, 'Local recorder', 0, '', '', '', '', '');

create table ServerList (
    WebName text,
    WebAddress text,
    Note text
);
insert into ServerList values ('Branch office', 'http://branch-office.example/Login.aspx', 'recorder of the branch office');
