-- sp_GetItems(@subsystems: subsystem codes separated by commas, NULL for all): the listing's filter lists in three
-- result sets: formats (ID, Description = format code), categories (ID, Name), topics (ID, Description, code).
SELECT ID, Description FROM Formats
WHERE @subsystems IS NULL OR instr(',' || replace(@subsystems, ' ', '') || ',', ',' || SubSystem || ',') > 0 ORDER BY ID;
SELECT ID, Name FROM Categories ORDER BY ID;
SELECT ID, Description, Code AS code FROM Topics ORDER BY ID;
