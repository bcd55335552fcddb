--BeginSQL
CREATE TABLE 员工 (工号 INTEGER PRIMARY KEY, 姓名 TEXT NOT NULL, 工资 REAL, 入职日期 TEXT, 性别 TEXT);
--BeginSQL EndSQL
--BeginSQL
INSERT INTO 员工 (工号, 姓名, 工资, 入职日期, 性别) VALUES (1000, '张三', 5000, '2020-01-01', 'M');
--BeginSQL EndSQL
