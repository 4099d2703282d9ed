-- Stand-in for the company database (SQL Anywhere, which can't be had) on PostgreSQL: the plainest
-- schema that QBSearchIndexer reads, with a sample company. Loaded by company-db.sh; run again, it
-- leaves the same rows.
DROP SCHEMA IF EXISTS QBAdminGroup CASCADE;
DROP TABLE IF EXISTS cf_pref_attribute_value, cf_pref_attribute;

-- Company preferences: the index key (32 ASCII characters) and IV (16).
CREATE TABLE cf_pref_attribute (
    preference_id integer PRIMARY KEY,
    preference_name varchar(128) NOT NULL
);
CREATE TABLE cf_pref_attribute_value (
    preference_id integer NOT NULL REFERENCES cf_pref_attribute,
    preference_value varchar(255)
);
INSERT INTO cf_pref_attribute VALUES (1, 'QBSEARCH.INDEXSECURITYKEY'), (2, 'QBSEARCH.INDEXSECURITYIV');
INSERT INTO cf_pref_attribute_value VALUES (1, 'Kq3v9XbT2mLw8ZrP5nYc1HdF7sJg4QeA'), (2, 'u6Rt0WzN3pLk8VbE');

CREATE SCHEMA QBAdminGroup;

-- One row a record; an entity may stand in several consecutive rows. Name records hold their
-- fields caret-separated, in the order of their model in src/DataModel.
CREATE TABLE QBAdminGroup.search_data (
    entity_type smallint NOT NULL,
    entity_id integer NOT NULL,
    amount_amt numeric(19, 2),
    transaction_date timestamp NOT NULL,
    search_data varchar(4000) NOT NULL
);
CREATE VIEW QBAdminGroup.v_search_data AS
    SELECT entity_type, entity_id, amount_amt, transaction_date, search_data FROM QBAdminGroup.search_data;

CREATE TABLE QBAdminGroup.LOCKS (
    lock_key varchar(64) NOT NULL,
    lock_recval integer NOT NULL
);

INSERT INTO QBAdminGroup.search_data VALUES
    (1, 101, 0, '2026-01-05 09:30:00', '0^Acme Widgets^^Wholesale^RS^^Tax^^Check^^5000^^Alice^B^Carter^C-100^Net 30^555-0100^^555-0101^^Springfield^IL^62701^USA^alice@acme.example^alice acme example^^^Acme Widgets^12 Main St^^^^Alice Carter^^Acme Widgets^12 Main St^^^^^0'),
    (2, 201, 0, '2026-01-06 10:00:00', 'Globex Supply^Globex Supply Co^12-3456789^Materials^Hank^^Scorpio^555-0200^^^555-0201^Cypress Creek^OR^97401^USA^hank@globex.example^hank globex example^^^Globex Supply^1 Volcano Rd^^^^Hank Scorpio^^Globex Supply^V-200^Net 15^0'),
    (3, 301, 0, '2026-01-07 11:00:00', 'Dana Whitfield^Dana^^Whitfield^Bookkeeper^Finance^Clerk^1985-04-12^E-300^555-0300^^^^^555-0301^Springfield^IL^62702^USA^dana@example.com^dana example com^^^8 Elm St^^^^^^0'),
    (4, 401, 0, '2026-01-08 12:00:00', 'Zenith Consulting^Omar^^Reyes^555-0400^^^^Shelbyville^IL^62565^USA^omar@zenith.example^omar zenith example^Omar Reyes^^O-400^Zenith Consulting^3 Oak Ave^^^^Zenith Consulting^0'),
    (15, 501, 18.50, '2026-02-01 08:00:00', 'Overtime Rate^E12345^Wage'),
    (21, 1001, 250.00, '2026-03-15 14:45:30.250', 'INV-1001^Acme Widgets^Consulting services'),
    (21, 1001, 250.00, '2026-03-15 14:45:30.250', 'Delivery^Freight surcharge'),
    (23, 2001, NULL, '2026-05-01 16:00:00', 'CHK-2001^Acme Widgets^Refund, returned goods');

INSERT INTO QBAdminGroup.LOCKS VALUES ('QBSearch Refresh', 0);
