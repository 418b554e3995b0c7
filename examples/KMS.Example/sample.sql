-- A small branch for the schema in src/KMS.DAO/schema.sql: one employee per shift kind and a week of
-- card records, 2026-11-30 (Monday) to 2026-12-06, with a leave, an out period, an overtime and a festival day.

-- rule 1, the rule in force: a missing sign-in counts 30 minutes late, a missing sign-out 30 minutes early;
-- two cards of a cumulative shift are at least 30 minutes apart
INSERT INTO att_rule VALUES (1, 0, 30, 0, 30, 0, 30);
INSERT INTO rule_day VALUES (1, '2026-12-02', 2), (1, '2026-12-05', 1), (1, '2026-12-06', 1);

-- (id, name, shift_type, festa_id, weekend_id, period_unit, cycle_days, is_auto_overtime, delay_time,
--  is_from_offduty, check_auto_overtime, log_pattern)
INSERT INTO shift VALUES
    (1, 'Day, with automatic overtime', 1, 1, 1, 0, 1, 1, 30, 0, 0, 0),
    (2, 'Early', 0, 1, 1, 0, 1, 0, 0, 0, 0, 0),
    (3, 'Late', 0, 1, 1, 0, 1, 0, 0, 0, 0, 0),
    (4, 'Free sign-in', 2, 1, 1, 0, 1, 0, 0, 0, 0, 0),
    (5, 'Cumulative, two by two', 3, 1, 1, 0, 1, 0, 0, 0, 0, 1);
-- (shift_id, day_order, begin_time, end_time, begin_chk, end_chk, begin_span_begin, end_span_end)
INSERT INTO shift_period VALUES
    (1, 0, '2000-01-01 09:00', '2000-01-01 18:00', 1, 1, 60, 240),
    (2, 0, '2000-01-01 08:00', '2000-01-01 17:00', 1, 1, 60, 60),
    (3, 0, '2000-01-01 09:00', '2000-01-01 18:00', 1, 1, 60, 60),
    (4, 0, '2000-01-01 08:00', '2000-01-01 10:00', 1, 1, 0, 0),
    (4, 0, '2000-01-01 17:00', '2000-01-01 19:00', 1, 1, 0, 0);

INSERT INTO employee (id, brch_id, code, name, begin_att_date) VALUES
    (1, 1, 'E001', 'Normal', '2026-01-01'),
    (2, 1, 'E002', 'NoShift', '2026-01-01'),
    (3, 1, 'E003', 'SignIn', '2026-01-01'),
    (4, 1, 'E004', 'Sum', '2026-01-01'),
    (5, 2, 'E005', 'Other branch', '2026-01-01');
-- employee 2 has two candidates, Early the default
INSERT INTO arrange (employee_id, shift_id, begin_date, end_date, is_default) VALUES
    (1, 1, '2026-11-01', '2026-12-31', 1),
    (2, 2, '2026-11-01', '2026-12-31', 1),
    (2, 3, '2026-11-01', '2026-12-31', 0),
    (3, 4, '2026-11-01', '2026-12-31', 1),
    (4, 5, '2026-11-01', '2026-12-31', 1),
    (5, 1, '2026-11-01', '2026-12-31', 1);

INSERT INTO rcd VALUES
    (1, 1, '2026-11-30 09:10:00'), (2, 1, '2026-11-30 18:05:00'), (3, 1, '2026-11-30 20:00:00'),
    (4, 1, '2026-12-01 08:50:00'), (5, 1, '2026-12-01 18:02:00'), (10, 1, '2026-12-01 20:40:00'),
    (6, 1, '2026-12-03 10:50:00'), (7, 1, '2026-12-03 18:01:00'),
    (8, 1, '2026-12-04 08:55:00'), (9, 1, '2026-12-04 18:00:00'),
    (11, 2, '2026-11-30 08:58:00'), (12, 2, '2026-11-30 18:01:00'),
    (13, 2, '2026-12-01 07:55:00'), (14, 2, '2026-12-01 17:02:00'),
    (15, 2, '2026-12-03 08:50:00'), (16, 2, '2026-12-03 18:10:00'),
    (17, 2, '2026-12-04 07:58:00'), (18, 2, '2026-12-04 17:05:00'),
    (21, 3, '2026-11-30 09:00:00'), (22, 3, '2026-11-30 18:00:00'),
    (23, 3, '2026-12-01 08:30:00'), (24, 3, '2026-12-01 17:45:00'),
    (25, 3, '2026-12-03 09:15:00'), (26, 3, '2026-12-04 18:20:00'),
    (31, 4, '2026-11-30 08:00:00'), (32, 4, '2026-11-30 12:00:00'), (33, 4, '2026-11-30 13:00:00'), (34, 4, '2026-11-30 18:00:00'),
    (35, 4, '2026-12-01 08:10:00'), (36, 4, '2026-12-01 17:50:00'),
    (37, 4, '2026-12-03 09:00:00'), (38, 4, '2026-12-03 09:10:00'), (39, 4, '2026-12-03 17:30:00'),
    (41, 5, '2026-11-30 09:00:00'), (42, 5, '2026-11-30 18:00:00');

-- employee 1: a leave on Thursday morning, out on Friday afternoon, overtime on Tuesday evening
-- (id, employee_id, shift_date, prd_type, rest_type, is_day_adjust, begin_time, end_time)
INSERT INTO rest_period VALUES
    (1, 1, '2026-12-03', 3, 0, 0, '2026-12-03 09:00:00', '2026-12-03 11:00:00'),
    (2, 1, '2026-12-04', 2, 0, 0, '2026-12-04 14:00:00', '2026-12-04 16:00:00');
-- (id, employee_id, shift_date, is_add, begin_time, end_time, begin_chk, end_chk, begin_span_begin, end_span_end)
INSERT INTO work_period VALUES (1, 1, '2026-12-01', 0, '2026-12-01 18:30:00', '2026-12-01 20:30:00', 0, 1, 0, 60);
