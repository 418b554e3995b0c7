-- The KMS attendance database on SQLite: what a branch calculation reads and the results it writes.
-- Days are 'YYYY-MM-DD', times 'YYYY-MM-DD HH:MM:SS'; flags are 0 or 1; enums are stored as their numbers.

CREATE TABLE employee (
    id INTEGER PRIMARY KEY,
    brch_id INTEGER NOT NULL,
    code TEXT NOT NULL,
    name TEXT NOT NULL,
    begin_att_date TEXT NOT NULL,          -- first and last day the employee is counted
    end_att_date TEXT NOT NULL DEFAULT '9999-12-31'
);

-- shift_type: 0 NOSHIFT, 1 NORMAL, 2 ONLY_SIGN, 3 SUM; period_unit: 0 by day, 1 by week, 2 by month;
-- log_pattern: 0 first and last card, 1 cards two by two
CREATE TABLE shift (
    id INTEGER PRIMARY KEY,
    name TEXT NOT NULL,
    shift_type INTEGER NOT NULL,
    festa_id INTEGER NOT NULL DEFAULT 0,   -- > 0: festival days are not attended
    weekend_id INTEGER NOT NULL DEFAULT 0, -- > 0: weekend days are not attended
    period_unit INTEGER NOT NULL DEFAULT 0,
    cycle_days INTEGER NOT NULL DEFAULT 1, -- days in the cycle, those without periods too
    is_auto_overtime INTEGER NOT NULL DEFAULT 0,
    delay_time INTEGER NOT NULL DEFAULT 0, -- minutes after the last period before overtime begins
    is_from_offduty INTEGER NOT NULL DEFAULT 0,
    check_auto_overtime INTEGER NOT NULL DEFAULT 0,
    log_pattern INTEGER NOT NULL DEFAULT 0
);

-- a shift's periods for each day of its cycle (day_order from 0); a sign-in shift's have day_order 0.
-- Only the time of day counts, and how many days the end lies after the begin.
CREATE TABLE shift_period (
    shift_id INTEGER NOT NULL REFERENCES shift(id),
    day_order INTEGER NOT NULL,
    begin_time TEXT NOT NULL,
    end_time TEXT NOT NULL,
    begin_chk INTEGER NOT NULL DEFAULT 1,
    end_chk INTEGER NOT NULL DEFAULT 1,
    begin_span_begin INTEGER NOT NULL DEFAULT 0,
    end_span_end INTEGER NOT NULL DEFAULT 0
);

-- NOSHIFT: several arrangements with the same begin day, the candidates; is_default marks the preferred one
CREATE TABLE arrange (
    id INTEGER PRIMARY KEY,
    employee_id INTEGER NOT NULL REFERENCES employee(id),
    shift_id INTEGER NOT NULL REFERENCES shift(id),
    begin_date TEXT NOT NULL,
    end_date TEXT NOT NULL,
    is_default INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE rcd (
    id INTEGER PRIMARY KEY,
    employee_id INTEGER NOT NULL REFERENCES employee(id),
    rcd_time TEXT NOT NULL
);
CREATE INDEX rcd_employee ON rcd(employee_id, rcd_time);

-- leave, out and break periods; prd_type: 1 break, 2 out, 3 vacation
CREATE TABLE rest_period (
    id INTEGER PRIMARY KEY,
    employee_id INTEGER NOT NULL REFERENCES employee(id),
    shift_date TEXT NOT NULL,
    prd_type INTEGER NOT NULL,
    rest_type INTEGER NOT NULL DEFAULT 0,
    is_day_adjust INTEGER NOT NULL DEFAULT 0, -- the whole day
    begin_time TEXT NOT NULL,
    end_time TEXT NOT NULL
);

-- overtime (is_add 0) and added work periods (is_add 1)
CREATE TABLE work_period (
    id INTEGER PRIMARY KEY,
    employee_id INTEGER NOT NULL REFERENCES employee(id),
    shift_date TEXT NOT NULL,
    is_add INTEGER NOT NULL DEFAULT 0,
    begin_time TEXT NOT NULL,
    end_time TEXT NOT NULL,
    begin_chk INTEGER NOT NULL DEFAULT 1,
    end_chk INTEGER NOT NULL DEFAULT 1,
    begin_span_begin INTEGER NOT NULL DEFAULT 0,
    end_span_end INTEGER NOT NULL DEFAULT 0
);

-- span_zero: 0 periods are not split at midnight, 1 they are; miss_sign_in_state: 0 late, 1 ignore;
-- miss_sign_out_state: 0 early, 1 ignore
CREATE TABLE att_rule (
    id INTEGER PRIMARY KEY,
    span_zero INTEGER NOT NULL DEFAULT 0,
    min_span INTEGER NOT NULL DEFAULT 0,
    miss_sign_in_state INTEGER NOT NULL DEFAULT 0,
    late_for_miss_sign_in INTEGER NOT NULL DEFAULT 0,
    miss_sign_out_state INTEGER NOT NULL DEFAULT 0,
    leave_early_for_miss_sign_out INTEGER NOT NULL DEFAULT 0
);

-- a rule's weekend (day_type 1) and festival (day_type 2) days
CREATE TABLE rule_day (
    rule_id INTEGER NOT NULL REFERENCES att_rule(id),
    day TEXT NOT NULL,
    day_type INTEGER NOT NULL,
    PRIMARY KEY (rule_id, day)
);

-- 1 while a calculation is running
CREATE TABLE version (lock_status INTEGER NOT NULL);
INSERT INTO version VALUES (0);

-- one row for each employee and day
CREATE TABLE shift_result (
    employee_id INTEGER NOT NULL,
    shift_date TEXT NOT NULL,
    shift_id INTEGER,
    day_type INTEGER NOT NULL,
    is_should_att INTEGER NOT NULL,
    shift_order INTEGER,
    work_time INTEGER,
    lack_time INTEGER,
    sign_number INTEGER,
    lose_sign_number INTEGER,
    PRIMARY KEY (employee_id, shift_date)
);

-- the work periods of a result: a normal shift's with their times and minutes, a sign-in shift's
-- card in begin_rcd_id, a cumulative shift's pair of cards
CREATE TABLE result_period (
    employee_id INTEGER NOT NULL,
    shift_date TEXT NOT NULL,
    period_no INTEGER NOT NULL,
    begin_time TEXT,
    end_time TEXT,
    begin_rcd_id INTEGER,                  -- 0 or NULL: no card
    end_rcd_id INTEGER,
    work_time_len INTEGER,
    lack_time_len INTEGER,
    late_time_len INTEGER,
    early_time_len INTEGER,
    PRIMARY KEY (employee_id, shift_date, period_no)
);
