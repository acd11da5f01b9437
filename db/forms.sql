-- Tables of the MainDll forms: the reference books of FormManual, news, sites and the GKN request queue.
create table if not exists tclient (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tdocname (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tdocissueorgan (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tdocument (ID int auto_increment primary key, TYPE int not null default 0, NAME varchar(255), NUMBER varchar(100), ISSUED date);
create table if not exists tutilization_doc (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tcoordsystem (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tformula (ID int auto_increment primary key, NAME varchar(255), FORMULA varchar(255));
create table if not exists topred (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tdevicekit_v3 (ID int auto_increment primary key, NAME varchar(255));
create table if not exists tnews (ID int auto_increment primary key, CREATED date, TEXT text);
create table if not exists tsites (ID int auto_increment primary key, NAME varchar(255), URL varchar(255));
insert into tsites (NAME, URL) select * from (select 'Росреестр', 'https://rosreestr.gov.ru' union all select 'Публичная кадастровая карта', 'https://pkk.rosreestr.ru') s where not exists (select 1 from tsites);
create table if not exists trequest (ID int auto_increment primary key, SNILS varchar(20), TYPE int, GKN int, NUMBER varchar(100), FILE varchar(255), VARIANT int, STATE varchar(100), CREATED datetime);
alter table trequest add column if not exists SERVICENUMBER varchar(50);
