-- Tables of the plans (MainDll.MP/TP/KP): the engineer's SNILS and the plan as XML in BODY; tparcel maps old parcel ids to their plan.
create table if not exists tground (ID int auto_increment primary key, SNILS varchar(20), BODY longblob);
create table if not exists tparcel (ID int auto_increment primary key, GROUND_ID int);
create table if not exists tproperty (ID int auto_increment primary key, SNILS varchar(20), TYPE int, BODY longblob);
create table if not exists tzone (ID int auto_increment primary key, SNILS varchar(20), BODY longblob);
