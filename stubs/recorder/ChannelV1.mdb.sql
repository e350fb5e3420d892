-- The recorder's channels and the phone number (telno) of each.
create table chnl (chnl text, telno text);
insert into chnl values ('01', '8001'), ('02', '8002'), ('03', '8003'), ('04', '8004');
