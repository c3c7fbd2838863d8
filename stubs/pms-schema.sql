-- Host schema: stands in for the PMS's own tables and views (Opera PMS, Fidelio Suite8) that the
-- program's raw SQL reads. They live beside the program's tables, as on the hotel's Oracle
-- database. `fiskalizacija` is a view there (one row per bill line or payment); here it is a table.

create table if not exists fiskalizacija (
    hotelcode       varchar(20),
    trxno           integer,
    zwin_id         integer,
    id              integer,
    id1             integer,
    racun_br        integer not null,
    racun           integer generated always as (racun_br) stored,  -- the bill number under the name the Niss/report SQL reads
    ind             varchar(1),
    kod_operator    varchar(50),
    kupac           varchar(200),
    pib             varchar(20),
    adresa          varchar(200),
    grad            varchar(100),
    drzava          varchar(50),
    sifra_usluge    varchar(50),
    opis_usluge     varchar(200),
    grupa_usluge    varchar(50),
    vrsta_placanja  varchar(10),
    kolicina        numeric(18,4),
    cijena_bruto    numeric(18,4),
    bruto           numeric(18,4),
    neto            numeric(18,4),
    pdv             varchar(10),
    manuelno        varchar(1),
    datum_izdavanja timestamp,
    datum           timestamp,
    storno          varchar(200)
);

-- Opera: posted transactions and generated bills
create table if not exists financial_transactions (
    trx_no         integer,
    resort         varchar(20),
    bill_no        integer,
    tc_group       varchar(20),
    ft_subtype     varchar(10),
    cheque_number  varchar(40),
    reference      varchar(200),
    trx_amount     numeric(18,4)
);

create table if not exists folio_history (
    resort               varchar(20),
    bill_no              integer,
    bill_generation_date timestamp
);

-- Fidelio Suite8: POS postings per reservation, departments and department groups
create table if not exists zpos (
    zpos_id          integer,
    zpos_zwin_id     integer,
    zpos_zdco_id     integer,
    zpos_sumupamount numeric(18,4)
);

create table if not exists zdco (
    zdco_id      integer,
    zdco_zdcg_id integer
);

create table if not exists zdcg (
    zdcg_id        integer,
    zdcg_shortdesc varchar(20)
);

-- Opera: reservations in house with their guests and meal plan, one row per reservation (views there).
-- tip is the reservation type ("S/...", "L/...", "P/..."); startni_obrok the first meal ("VECERA" when the
-- stay starts with dinner). meal_plan_test is the older view, without startni_obrok.
create table if not exists meal_plan_novi (
    resort          varchar(20),
    confirmation_no varchar(50),
    resv_status     varchar(20),
    arrival         timestamp,
    nights          integer,
    room_no         varchar(20),
    departure       timestamp,
    guest_name      varchar(200),
    adults          integer,
    ch_02           integer,
    ch_212          integer,
    ch1218          integer,
    mealplan        varchar(10),
    startni_obrok   varchar(20),
    tip             varchar(20)
);

create table if not exists meal_plan_test (
    resort          varchar(20),
    confirmation_no varchar(50),
    resv_status     varchar(20),
    arrival         timestamp,
    nights          integer,
    room_no         varchar(20),
    departure       timestamp,
    guest_name      varchar(200),
    adults          integer,
    ch_02           integer,
    ch_212          integer,
    ch1218          integer,
    mealplan        varchar(10),
    tip             varchar(20)
);
