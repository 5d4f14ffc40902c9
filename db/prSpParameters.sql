-- The parameter list of @TableName's procedure: '@Action' first, then '@' and each column of the table in order.
SELECT ParamName FROM
(
    SELECT -1 AS cid, '@Action' AS ParamName
    UNION ALL
    SELECT cid, '@' || name FROM pragma_table_info(@TableName)
)
ORDER BY cid;
