-- Sample data for the configuration database: a network with two sites and a pair of cards.
insert into [net] values ('10000000-0000-0000-0000-000000000001', 'Tellera Net');
insert into [site] values ('20000000-0000-0000-0000-000000000001', 'North', '10000000-0000-0000-0000-000000000001');
insert into [site] values ('20000000-0000-0000-0000-000000000002', 'South', '10000000-0000-0000-0000-000000000001');
insert into [site] values ('11111111-1111-1111-1111-111111111111', 'Template site', null);
insert into [card] values ('30000000-0000-0000-0000-000000000001', 'Encoder A', '20000000-0000-0000-0000-000000000001',
	'encoder', '40000000-0000-0000-0000-000000000001');
insert into [card] values ('30000000-0000-0000-0000-000000000002', 'Decoder B', '20000000-0000-0000-0000-000000000001',
	'decoder', '40000000-0000-0000-0000-000000000001');
insert into [card-encoder] values ('30000000-0000-0000-0000-000000000001', 8000, 'MPEG-2');
insert into [card-decoder] values ('30000000-0000-0000-0000-000000000002', 2);
insert into [entity-class] values ('encoder', 'Encoder card', 'Encoders');
