-- pl.mdb: the play log, one row each time a recording is played (Playlog).
create table pllist (
    op_id integer primary key autoincrement,
    pl_time datetime,
    username text,
    channelid text,
    telnumber text,
    dtmf text,
    dept text,
    rcdtime datetime,
    callerid text,
    filepath text,
    calltype text,
    duration text
);
