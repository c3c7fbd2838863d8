-- The program's own tables (eFiscal.Shared.Models), in plain PostgreSQL. Names are the lower-case forms of the
-- entity mapping: [Table] names and the properties' names (FiscalRequest.Status is column check_status).

CREATE TABLE fiscalrequests (
    id serial PRIMARY KEY,
    ind text,
    org text,
    orgjed integer,
    orgjedcode text,
    rev text,
    invno integer,
    invtype text,
    request_type text,
    ikof text,
    fic text,
    fcdc text,
    tcr text,
    enucode text,
    enu integer,
    hotelcode text,
    storno_ref text,
    corrective_ref text,
    summary_ref text,
    summary_date timestamp,
    summarized boolean,
    orders boolean,
    subsequent boolean,
    voided boolean,
    discount boolean,
    fiscalized boolean,
    printed boolean,
    error text,
    status text,
    datum timestamp NOT NULL,
    datum_racuna timestamp NOT NULL,
    broj_ur text,
    amount numeric,
    cash numeric,
    noncash numeric,
    payment_cash numeric,
    payment_cc numeric,
    payment_virman numeric,
    payment_advance numeric,
    payment_other numeric,
    tax_a numeric,
    tax_b numeric,
    tax_c numeric,
    tax_d numeric,
    tax_a_base numeric,
    tax_b_base numeric,
    tax_c_base numeric,
    tax_d_base numeric,
    tax_exempt numeric,
    tax_nonvat numeric,
    request text,
    requestuuid text,
    response text,
    responseuuid text,
    user_name text,
    table_number text,
    group_code text,
    check_status integer NOT NULL DEFAULT 0,
    paytype integer,
    description text,
    rabat boolean NOT NULL DEFAULT false
);

CREATE TABLE settings (
    id serial PRIMARY KEY,
    key text,
    value text,
    type text,
    enu integer
);

CREATE TABLE enus (
    id serial PRIMARY KEY,
    code text,
    descr text,
    host text,
    org text
);

CREATE TABLE fiscaldata (
    id serial PRIMARY KEY,
    ikof text,
    jikr text,
    qr bytea,
    invno integer NOT NULL,
    invid integer NOT NULL,
    ind text,
    link text,
    datum_racuna timestamp NOT NULL,
    operator text,
    broj_racuna text,
    hotelcode text
);

CREATE TABLE fiscalmisc (
    id serial PRIMARY KEY,
    datum timestamp NOT NULL,
    type text,
    meals text,
    placeholder1 text,
    placeholder2 text,
    placeholder3 text,
    placeholder4 integer,
    reservation text,
    roomno text,
    adults numeric,
    kids312 numeric,
    kids1318 numeric
);

CREATE TABLE operators (
    id serial PRIMARY KEY,
    vrsta text,
    kod_operatora text,
    sifra_sluzbenika text,
    ime_i_prezime text,
    vazi_do timestamp
);

-- The flags are Oracle NUMBER(1) columns there, and the program's raw SQL compares them with numbers
-- (fiscalrequests ... orders = 0): let a boolean equal an integer the same way.
CREATE FUNCTION bool_eq_int(boolean, integer) RETURNS boolean AS 'SELECT $1 = ($2 <> 0)' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR = (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = bool_eq_int);
