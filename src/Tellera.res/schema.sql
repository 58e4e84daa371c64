-- The configuration database (TELLERA): the hierarchy's tables, the card class tables and the
-- procedure [Tellera-other-card], which gives the other card of a card's pair. Batches are
-- separated by GO lines.
create table [net] (id uniqueidentifier primary key, name nvarchar(50));
create table [site] (id uniqueidentifier primary key, name nvarchar(50), net_id uniqueidentifier);
create table [card] (id uniqueidentifier primary key, name nvarchar(50), site_id uniqueidentifier,
	classname nvarchar(50), pair_id uniqueidentifier);
create table [card-encoder] (id uniqueidentifier primary key, bitrate int, format nvarchar(20));
create table [card-decoder] (id uniqueidentifier primary key, outputs int);
create table [entity-class] (code nvarchar(50) primary key, name nvarchar(50), [tab-name] nvarchar(50));
create table [navigation] ([user] nvarchar(50), type nvarchar(50), id uniqueidentifier, primary key ([user], type, id));
GO
create procedure [Tellera-other-card] @card uniqueidentifier as
select o.id from [card] c join [card] o on o.pair_id = c.pair_id and o.id <> c.id where c.id = @card
