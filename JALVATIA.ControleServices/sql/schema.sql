-- MIRO database: the tables and columns that JALVATIA.MIRO.Business uses (table = entity class in
-- lower case, column = field in lower case), with the lookup rows the enums name: each lookup id
-- is the value of the enum noted above its table. Loaded by .ci/run into a new, empty database.

-- JALVATIA.ControleServices.KwaliteitsTypes
CREATE TABLE kwaliteitstype (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO kwaliteitstype VALUES (1, 'GSL'), (2, 'SKR'), (3, 'WBI'), (4, 'RKR'), (5, 'ADK'), (8, 'FTC'),
  (9, 'GRB'), (10, 'VGP'), (13, 'Niet toegelaten fout'), (14, 'Ontvangstnazicht'), (15, 'POS'), (16, 'VT'),
  (17, 'Afwerkingsfase'), (18, 'Filecompare'), (19, 'Recupcompare');

-- JALVATIA.ControleServices.KwaliteitsToetsen
CREATE TABLE kwaliteitstoets (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO kwaliteitstoets VALUES (1, 'Ligging'), (2, 'Typologie'), (3, 'Volledigheid'), (4, 'Conformiteit'),
  (5, 'Juistheid'), (6, 'Relatieve positie'), (7, 'Codering'), (8, 'Grafische consistentie 100%'),
  (9, 'Grafische consistentie steekproef'), (12, 'Recuperatie topo'), (13, 'Integratiecontrole'),
  (14, 'Positionele nauwkeurigheid'), (15, 'Volledigheid/Typologie'), (16, 'Ligging gdf');

-- JALVATIA.MIRO.Business.ControleTypes
CREATE TABLE controletype (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO controletype VALUES (1, 'Geocode'), (2, 'Terrein');

-- JALVATIA.MIRO.Business.ResultaatControleStatus
CREATE TABLE resultaatcontrolestatus (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO resultaatcontrolestatus VALUES (1, 'Fout'), (2, 'Gecorrigeerd'), (3, 'Nagekeken'), (4, 'Naverkenning'),
  (5, 'Commentaar'), (6, 'Opheffing');

-- JALVATIA.ControleServices.KeuringsNiveaus
CREATE TABLE controlekeuringsniveau (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO controlekeuringsniveau VALUES (1, 'Niet van toepassing'), (2, 'Normaal'), (3, 'Verstrengd'), (4, 'Versoepeld');

-- JALVATIA.ControleServices.ControleResultaat
CREATE TABLE controleresultaat (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO controleresultaat VALUES (1, 'Nog geen resultaat'), (2, 'Goedgekeurd'), (3, 'Afgekeurd'),
  (4, 'Niet van toepassing'), (5, 'Eerder goedgekeurd');

-- JALVATIA.ControleServices.LeveringResultaat
CREATE TABLE leveringresultaat (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO leveringresultaat VALUES (1, 'Nog geen resultaat'), (2, 'Goedgekeurd'), (3, 'Afgekeurd'),
  (4, 'Goedgekeurd met opmerkingen');

-- JALVATIA.ControleServices.AfwerkingsStatus, for deliveries and for controls
CREATE TABLE leveringvalidatiestatus (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO leveringvalidatiestatus VALUES (1, 'Niet afgewerkt'), (2, 'Afgewerkt'), (3, 'Reeds goedgekeurd');
CREATE TABLE controlevalidatiestatus (id integer PRIMARY KEY, naam text NOT NULL);
INSERT INTO controlevalidatiestatus VALUES (1, 'Niet afgewerkt'), (2, 'Afgewerkt'), (3, 'Reeds goedgekeurd');

CREATE TABLE levering (
  id serial PRIMARY KEY,
  description text,
  fk_leveringresultaat integer REFERENCES leveringresultaat (id),
  fk_leveringvalidatiestatus integer REFERENCES leveringvalidatiestatus (id)
);

CREATE TABLE data (
  id serial PRIMARY KEY,
  fk_levering integer REFERENCES levering (id)
);

CREATE TABLE controle (
  id serial PRIMARY KEY,
  fk_data integer REFERENCES data (id),
  fk_controletype integer REFERENCES controletype (id),
  fk_controleresultaat integer REFERENCES controleresultaat (id),
  fk_controlevalidatiestatus integer REFERENCES controlevalidatiestatus (id)
);

CREATE TABLE kwaliteitsklasse (
  id serial PRIMARY KEY,
  fk_kwaliteitstype integer REFERENCES kwaliteitstype (id),
  fk_kwaliteitstoets integer REFERENCES kwaliteitstoets (id)
);

CREATE TABLE controlekwaliteitsklasse (
  id serial PRIMARY KEY,
  fk_controle integer REFERENCES controle (id),
  fk_kwaliteitsklasse integer REFERENCES kwaliteitsklasse (id),
  fk_controlekeuringsniveau integer REFERENCES controlekeuringsniveau (id),
  fk_controleresultaat integer REFERENCES controleresultaat (id)
);

-- fk_contact_operator: the operator's contact id; contacts are kept outside this database.
CREATE TABLE controlestatistiek (
  id serial PRIMARY KEY,
  fk_controlekwaliteitsklasse integer REFERENCES controlekwaliteitsklasse (id),
  fk_contact_operator integer,
  body text
);

CREATE TABLE controlerapport (
  id serial PRIMARY KEY,
  fk_controle integer REFERENCES controle (id),
  fk_contact_operator integer,
  rapport text
);

CREATE TABLE leveringrapport (
  id serial PRIMARY KEY,
  fk_levering integer REFERENCES levering (id),
  fk_contact_operator integer,
  rapport text
);

CREATE TABLE gtest (
  id serial PRIMARY KEY,
  isautomatisch boolean NOT NULL DEFAULT false
);

CREATE TABLE test (
  id serial PRIMARY KEY,
  fk_kwaliteitsklasse integer REFERENCES kwaliteitsklasse (id),
  fk_gtest integer REFERENCES gtest (id),
  bestek text
);

CREATE TABLE resultaat (
  id serial PRIMARY KEY,
  fk_test integer REFERENCES test (id),
  fk_resultaatcontrolestatus integer REFERENCES resultaatcontrolestatus (id),
  body text,
  commentaar text
);
