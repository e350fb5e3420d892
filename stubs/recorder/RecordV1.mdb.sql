-- The recorder's call records: today's calls on four channels, one of each recording kind
-- (WAV, MP3, VC2, NTC, FH2, DEC), an encrypted one (E before the extension), one kept in the
-- backup folder, and one of yesterday. @DAY@, @TODAY@, @YDAY@, @YESTERDAY@ and @VOC@ are filled in by
-- recorder.sh.
create table record (
    Fullname text, VocPath text, chnl text, type text, TypeText text, Duration datetime, Time datetime,
    telno text, dtmf text, dept text, callerid text, Remark text, Keep text, duration_pbx integer,
    Username text, EXT text, rcd_duration_sec integer
);
insert into record values
('@DAY@092328_ch01.wav', '@VOC@', '01', 'IN', 'Call in', '00:01:30', '@TODAY@ 09:23:28', '8001', '', 'Sales', '13800000001', '', 'N', 0, 'alice', '11', 90),
('@DAY@093015_ch02.mp3', '@VOC@', '02', 'OUT', 'Call out', '00:00:45', '@TODAY@ 09:30:15', '8002', '13900000002', 'Sales', '', 'call back', 'Y', 40, 'bob', '12', 45),
('@DAY@101010_ch03.vc2', '@VOC@', '03', 'NOANSWER', 'No answer', '00:00:20', '@TODAY@ 10:10:10', '8003', '', 'Service', '13700000003', '', 'N', 0, 'carol', '13', 20),
('@DAY@110000_ch01.ntc', '@VOC@', '01', 'IN', 'Call in', '00:02:00', '@TODAY@ 11:00:00', '8001', '', 'Sales', '13800000004', '', 'N', 0, 'alice', '11', 120),
('@DAY@120000_ch02.fh2', '@VOC@', '02', 'OUT', 'Call out', '00:00:30', '@TODAY@ 12:00:00', '8002', '13900000005', 'Service', '', '', 'N', 0, 'bob', null, 30),
('@DAY@130000_ch04.dec', '@VOC@', '04', 'AUDIO', 'Audio', '00:00:10', '@TODAY@ 13:00:00', '', '', 'Service', '', '', 'N', 0, 'dave', '14', 10),
('@DAY@140000_ch03E.wav', '@VOC@', '03', 'IN', 'Call in', '00:00:15', '@TODAY@ 14:00:00', '8003', '', 'Service', '13700000007', '', 'N', 0, 'carol', '13', 15),
('@DAY@150000_ch01.wav', 'BACKUP', '01', 'IN', 'Call in', '00:00:25', '@TODAY@ 15:00:00', '8001', '', 'Sales', '13800000008', '', 'N', 0, 'alice', '11', 25),
('@YDAY@163000_ch02.wav', '@VOC@', '02', 'OUT', 'Call out', '00:01:00', '@YESTERDAY@ 16:30:00', '8002', '13900000009', 'Sales', '', '', 'N', 0, 'bob', '12', 60);
