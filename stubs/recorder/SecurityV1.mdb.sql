-- The recorder's accounts: an administrator with every right, and a user limited to channels
-- 1 and 2, calls in only, who may neither change remarks nor download recordings.
create table SysAccount (
    Username text, Password text, S1 text, QueryExt text, QueryDept text, PickupRecordFile text,
    QueryUsername text, date1 text, t1 text, QueryTime text, QueryTelNumber text, UpdateRemark text,
    WebAdmin text, RecordInDays integer, QueryCallIn text, QueryCallOut text
);
insert into SysAccount values ('admin', 'admin', '', '', '', 'Y', '', '', '', '', '', 'Y', 'Y', 0, 'Y', 'Y');
insert into SysAccount values ('user', '1234', '1-2', '', '', 'N', '', '', '', '', '', 'N', 'N', 0, 'Y', 'N');
