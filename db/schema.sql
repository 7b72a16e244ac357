-- The library's database (PostgreSQL). Loaded by start.sh into an empty database.
-- Names are unquoted (lower case); "citext" columns are compared case-insensitively, as the code expects.
create extension if not exists citext;

create table adminuser (id serial primary key, dwid int default 0, username citext, password varchar(50),
  userpower int default 4, usertruename citext, room int not null default 1);
create table bookclass (id int, classname varchar(100), classcode citext);
create table bookinfo (id serial primary key, barcode citext, bookname citext, price numeric(10,2) default 0,
  press citext, pressdate varchar(50), editor citext, revision varchar(50), other varchar(200), subject varchar(200),
  bookclass citext, bookcontent text, booksize varchar(50), packaging varchar(50), pages varchar(20),
  wordcount varchar(20), juance varchar(50));
create table booklog (id serial primary key, thetime timestamp, userid int, bookid int, action int, reader int,
  readerxz int, thecontent varchar(200));
create table books (id serial primary key, dwid int, infoid int, tcode citext, reader int default 0,
  readerxz int default 0, state int default 5, thetime timestamp, store int default 0, ceng int default 0,
  bookshelf varchar(50));
create table bookwant (id serial primary key, bookinfo int, readerxz int, readerid int, thetime timestamp, dwid int);
create table dwinfo (id serial primary key, dwid int unique, nameshort varchar(50), maxdays_tea int default 90,
  maxdays_stu int default 60, maxbooks_tea int default 20, maxbooks_stu int default 10, tssgs int default 1,
  printtm varchar(100), printbq varchar(100));
create table esource (id serial primary key, title citext, content text, files text default '', updwid int default 0,
  upuserid int, upuserxz int, picurl varchar(200), sclass citext, passed int default 0, clicked int default 0);
create table moncount (id serial primary key, dwid int, countmon varchar(10), bookout int, bookin int, bookadd int,
  bookzx int, bookgs int, bookhf int, sbookin int, sbookout int, sbookzx int, sbookgs int, sbookzc int, thetime timestamp);
create table mvjb (id serial primary key, isrc citext, mvname citext, price numeric(10,2) default 0, press varchar(100),
  editor varchar(100), pressdate varchar(50), mvcontent text, isbn varchar(20));
create table mvunit (id serial primary key, dwid int, mvid int, tcode citext, reader int default 0, state int default 5,
  mvshelf varchar(50), thetime timestamp);
create table news (id serial primary key, title varchar(200), dwid int default 0, ncontent text,
  thetime timestamp default now(), xingzhi int default 0, userid int default 0);
create table pinglun (id serial primary key, bid int, btype int, defen int, content text, pldate timestamp,
  readerid int, ip varchar(50));
create table qikan (id serial primary key, dwid int, issn citext, cn varchar(50), qikanname citext, zhuban varchar(100),
  chubanren varchar(100), cyfcode varchar(20), oyfcode varchar(20), zdnian varchar(10), zqishu int,
  ydqishu int default 0, wdqishu int default 0, price numeric(10,2));
create table qklist (id serial primary key, qkid int, tcode citext, qihao varchar(20), state int default 5,
  thetime timestamp, reader int default 0);
create table rckz (id serial primary key, thetime timestamp, sclass varchar(50), zaiyao varchar(200),
  price numeric(12,2), sz varchar(10), dwid int);
create table readercard (id serial primary key, userid int, userxz int, jieshucard citext);
create table storeroom (id serial primary key, dwid int, gui citext, room int default 1);
create table systeminfo (id serial primary key, dwid int, thekey varchar(50), thevalue varchar(200));
create table systemlog (id serial primary key, thetime timestamp, userid int, dwid int, action int, reader int,
  readerxz int, thecontent varchar(500), ipaddress varchar(50));
create table tempbook (id int, userid int, dwid int, bookshelf varchar(100), tcode varchar(30), barcode varchar(30),
  bookname varchar(200), press varchar(100), pressdate varchar(50), price numeric(10,2), state int,
  revision varchar(50), editor varchar(100), other varchar(200), primary key (dwid, userid, id));
create table yk_ban (id serial primary key, dwid int, nj int, lj varchar(50), ban varchar(50), rs int);
create table yk_dw (id serial primary key, diqu citext, dwname citext, address varchar(200), lxr varchar(50),
  phone varchar(50), mphone varchar(50), qq varchar(20), email varchar(100), sn varchar(50) default '',
  activecode varchar(50) default '', maxbooks int default 100, maxreaders int default 10, book int, zrs int,
  nameshort varchar(50));
create table yk_lj (id serial primary key, ljxz varchar(20), ljname citext, nian int, dw int);
create table yuelan (id serial primary key, inthetime timestamp, outthetime timestamp default '2000-01-01',
  zthetime varchar(20), readerid int, dwid int);
-- readers: students and teachers share one id sequence (books.reader, booklog.userid keep the id alone)
create sequence reader_id_seq;
create table bbt_students (id int primary key default nextval('reader_id_seq'), username citext, usertruename citext,
  password varchar(50), banid int, sfz citext, xjcode varchar(30), birthday timestamp default now(), sex varchar(4),
  nation varchar(20), qq varchar(20), phone varchar(30), address varchar(200));
create table ykuser (id int primary key default nextval('reader_id_seq'), dwid int, username citext,
  usertruename citext, password varchar(50), sex varchar(4), birthday timestamp, sfz citext, nation varchar(20),
  qq varchar(20), phone varchar(30), address varchar(200));

-- what T-SQL has and PostgreSQL lacks: len(), "+" on text, LIKE on numbers and dates
create function len(text) returns int language sql immutable as 'select length(rtrim($1))';
create function text_plus(text, text) returns text language sql immutable strict as 'select $1 || $2';
create operator + (leftarg = text, rightarg = text, function = text_plus);
create function like_text(numeric, text) returns boolean language sql immutable as 'select $1::text like $2';
create function like_text(int, text) returns boolean language sql immutable as 'select $1::text like $2';
create function like_text(timestamp, text) returns boolean language sql immutable as 'select $1::text like $2';
create operator ~~ (leftarg = numeric, rightarg = text, function = like_text);
create operator ~~ (leftarg = int, rightarg = text, function = like_text);
create operator ~~ (leftarg = timestamp, rightarg = text, function = like_text);

create view yk_students as select * from bbt_students;
create view yk_teachers as select * from ykuser;
create view v_ban as select b.id, b.dwid, b.nj, b.lj, b.ban, b.rs, l.ljname, l.ljxz, l.nian,
   coalesce(l.ljname,b.lj) as nianji, d.dwname
 from yk_ban b left join yk_lj l on l.id=b.nj left join yk_dw d on d.id=b.dwid;
create view nianjis as select id, dw, ljxz, ljname, nian, ljname as nianjiname from yk_lj;
create view jieshuzheng as
 select s.id, s.id as userid, 0 as userxz, v.dwid, v.dwname, s.banid, coalesce(v.lj,'')||coalesce(v.ban,'') as bj,
   v.lj, v.ban, s.username, s.usertruename, s.password, r.jieshucard, s.sex, s.birthday, s.sfz, s.qq, s.phone,
   s.address, s.xjcode, s.nation
 from bbt_students s left join v_ban v on v.id=s.banid left join readercard r on r.userid=s.id and r.userxz=0
 union all  -- teachers: banid 0
 select t.id, t.id, 1, t.dwid, d.dwname, 0, '', '', '', t.username, t.usertruename, t.password, r.jieshucard,
   t.sex, t.birthday, t.sfz, t.qq, t.phone, t.address, null, t.nation
 from ykuser t left join yk_dw d on d.id=t.dwid left join readercard r on r.userid=t.id and r.userxz=1;
create view schoolbook as
 select b.id, b.infoid, b.dwid, b.tcode, b.reader, b.readerxz, b.state, b.thetime, b.store, b.ceng, b.bookshelf,
   coalesce(s.room,1) as room, s.gui, d.dwname,
   i.barcode, i.bookname, i.price, i.press, i.pressdate, i.editor, i.revision, i.other, i.subject, i.bookclass,
   i.bookcontent, i.booksize, i.packaging, i.pages, i.wordcount, i.juance, j.jieshucard, j.lj, j.ban, j.usertruename
 from books b join bookinfo i on i.id=b.infoid left join storeroom s on s.id=b.store left join yk_dw d on d.id=b.dwid
 left join jieshuzheng j on b.reader>0 and j.userid=b.reader and j.userxz=b.readerxz;
create view booklogview as
 select l.id, l.thetime, l.userid, l.bookid, l.action, l.reader, l.readerxz, l.thecontent, b.dwid, b.infoid, b.tcode,
   coalesce(s.room,1) as room, i.bookname, i.press, i.barcode, j.lj, j.ban, j.usertruename, j.jieshucard
 from booklog l left join books b on b.id=l.bookid left join storeroom s on s.id=b.store
 left join bookinfo i on i.id=b.infoid left join jieshuzheng j on j.userid=l.userid and j.userxz=l.readerxz;
create view bookwantview as
 select w.id, w.bookinfo, w.readerid, w.readerxz, w.thetime, w.dwid, i.barcode, i.bookname, i.press, j.jieshucard,
   j.usertruename
 from bookwant w join bookinfo i on i.id=w.bookinfo
 left join jieshuzheng j on j.userid=w.readerid and j.userxz=w.readerxz;
create view newsview as
 select n.id, n.title, n.thetime, n.dwid, n.ncontent, n.xingzhi, n.userid, d.dwname, a.usertruename
 from news n left join yk_dw d on d.id=n.dwid left join adminuser a on a.id=n.userid;
create view newsinfo as select * from newsview;
create view mvview as
 select u.id, u.mvid, u.dwid, u.tcode, u.mvshelf, u.reader, u.state, u.thetime, m.isrc, m.mvname, m.press,
   m.pressdate, m.price, m.editor, m.mvcontent, m.isbn, j.jieshucard, j.lj, j.ban, j.usertruename
 from mvunit u join mvjb m on m.id=u.mvid left join jieshuzheng j on u.reader>0 and j.userid=u.reader;
create view qkview as
 select q.id, q.qkid, q.tcode, q.qihao, q.state, q.thetime, q.reader, k.dwid, k.issn, k.cn, k.qikanname, k.zdnian,
   k.price, j.jieshucard, j.lj, j.ban, j.usertruename
 from qklist q join qikan k on k.id=q.qkid left join jieshuzheng j on q.reader>0 and j.userid=q.reader;
create view yuelanview as
 select y.id, y.dwid, y.readerid, y.inthetime, y.outthetime, y.zthetime, j.jieshucard, j.lj, j.ban, j.usertruename
 from yuelan y left join jieshuzheng j on j.userid=y.readerid;
create function yuelanview_update() returns trigger language plpgsql as $$
begin
  update yuelan set inthetime=new.inthetime, outthetime=new.outthetime, zthetime=new.zthetime,
    readerid=new.readerid, dwid=new.dwid where id=old.id;
  return new;
end $$;
create trigger yuelanview_update instead of update on yuelanview for each row execute function yuelanview_update();
create view userbooks as  -- each copy once with its state (redbook), then each log entry of a copy (SchCountOne)
 select sb.id, sb.dwid, sb.room, sb.state, sb.thetime, sb.reader, sb.bookname, sb.tcode, sb.lj as ljname, sb.ban,
   sb.usertruename, null::int as action, null::timestamp as logtime
 from schoolbook sb
 union all
 select sb.id, sb.dwid, sb.room, null, sb.thetime, sb.reader, sb.bookname, sb.tcode, sb.lj, sb.ban, sb.usertruename,
   l.action, l.thetime
 from schoolbook sb join booklog l on l.bookid=sb.id;
create view borrowinfo as
 select l.id, l.bookid, l.userid, l.thetime, b.infoid, b.dwid from booklog l left join books b on b.id=l.bookid
 where l.action=1;
