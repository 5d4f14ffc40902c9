-- 'Select': the rows of @CustId; 'SelectC': every customer's Amount added up by Item.
SELECT CustId, Item, Amount FROM Dashboard WHERE @Action = 'Select' AND CustId = @CustId
UNION ALL
SELECT NULL, Item, SUM(Amount) FROM Dashboard WHERE @Action = 'SelectC' GROUP BY Item;
