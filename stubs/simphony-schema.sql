-- Host schema stand-in: the tables of Simphony's databases that the program reads, in plain PostgreSQL
-- (names are the lower-case forms of the entity mapping). The enterprise Datastore (connection string
-- "SimphonyServerDbContext"): its closed checks and their detail lines. The CAPS database (connection
-- string "SimphonyCAPSDbContext"): its check detail lines, each with the check's own fields.

CREATE TABLE IF NOT EXISTS checkstrans (
    guid text PRIMARY KEY,          -- the check's id: ORG of its fiscalized requests
    checknumber integer NOT NULL,   -- ORGJED
    revctrid integer NOT NULL,      -- revenue centre: REV
    employeeid integer NOT NULL,    -- who closed it (operators.sifra_sluzbenika)
    checkclose timestamp NOT NULL,
    payment numeric                 -- total paid; null while the check is open
);

CREATE TABLE IF NOT EXISTS detailstrans (
    id serial PRIMARY KEY,
    guid text NOT NULL,             -- the check (checkstrans.guid)
    detailtype integer NOT NULL,    -- 1 menu item, 4 tender
    objectnumber integer,           -- menu item or tender number
    name text,
    quantity numeric,               -- menu item: quantity sold
    price numeric,                  -- menu item: unit price with VAT
    vatrate numeric,                -- menu item: VAT percent
    total numeric,                  -- tender: amount paid
    paymenttype text                -- tender: the tax service's payment type it is (BANKNOTE, CARD, ...)
);

CREATE TABLE IF NOT EXISTS checkdata (
    id serial PRIMARY KEY,
    guid text NOT NULL,
    checknumber integer NOT NULL,
    revenuecenter integer NOT NULL,
    checkclose timestamp,
    detailtype integer NOT NULL,    -- 4: tender line, TotalPrice the check's total
    totalprice numeric NOT NULL
);
