-- Tables of the module's database that MSF, MyTask, MPLF and PanAppComHelper read and write; the plan tables are in plans.sql.
create table if not exists tfile (ID int auto_increment primary key, NAME varchar(255) not null, BODY longblob);
create table if not exists tsgp (ID int auto_increment primary key, NAME varchar(255), BODY longblob, MAP_ID int, MAP_NAME varchar(255), RSC longblob, RSC_NAME varchar(255));
create table if not exists tmap (ID int auto_increment primary key, SIT longblob, SDA longblob, SHD longblob, SSE longblob);
create table if not exists tgeobase (ID int auto_increment primary key, PNAME varchar(255), PTYPE varchar(255), CENTER varchar(255), X double, Y double);
create table if not exists tversion (ID int auto_increment primary key, VERSION varchar(32) not null);
create table if not exists tdict (DICT varchar(64) not null, CODE varchar(32) not null, NAME varchar(1024), primary key (DICT, CODE));
