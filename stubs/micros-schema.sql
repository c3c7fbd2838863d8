-- Stand-in for the Micros POS database (connection string "MicrosDbContext") that
-- Micros.UpdateOrders and Micros.CheckIfXferedTestRES read: its checks.
CREATE TABLE IF NOT EXISTS chk_dtl (
    chk_id text PRIMARY KEY,                -- the check's id: ORG of its fiscalized orders
    chk_num integer NOT NULL,               -- check number: ORGJED
    rvc text NOT NULL,                      -- revenue centre: REV
    chk_status integer NOT NULL DEFAULT 0,  -- 0 paid, 1 voided, 2 closed without fiscalization
    tmed_type integer,                      -- kind of tender it was closed with
    xfer_to_chk_id text                     -- the check it was transferred to
);
