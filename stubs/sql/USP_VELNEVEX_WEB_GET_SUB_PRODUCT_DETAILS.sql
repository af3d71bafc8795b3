-- USP_VELNEVEX_WEB_GET_SUB_PRODUCT_DETAILS(@P_ProductClassCode, @P_CycleBeginDate, @P_MasterCustomerID, @P_SubCustomerID,
-- @P_OriginalOrderNo, @P_NumberOfUnits): the valid, active SUB products of the class that have prices for a term of
-- @P_NumberOfUnits months (any term when 0) on @P_CycleBeginDate. Table 0: PRODUCT_ID, SHORT_NAME, LONG_NAME; table 1
-- their rates: PRODUCT_ID, FormattedPrice ('$12.50'), FormattedRateCodePrice ('<rate code> $12.50'), RATE_STRUCTURE,
-- RATE_CODE. The customer and original order take no part here.
WITH rates AS (SELECT r.* FROM PRODUCT_RATE r JOIN PRODUCT p ON p.PRODUCT_ID = r.PRODUCT_ID
    WHERE p.SUBSYSTEM = 'SUB' AND p.PRODUCT_CLASS_CODE = @P_ProductClassCode AND p.VALID_FLAG = 'Y' AND p.PRODUCT_STATUS_CODE = 'A'
    AND (@P_NumberOfUnits = 0 OR r.NUMBER_OF_UNITS = @P_NumberOfUnits)
    AND IFNULL(r.BEGIN_DATE, '') <= datetime(@P_CycleBeginDate) AND IFNULL(r.END_DATE, '9999') >= datetime(@P_CycleBeginDate))
SELECT PRODUCT_ID, SHORT_NAME, LONG_NAME FROM PRODUCT WHERE PRODUCT_ID IN (SELECT PRODUCT_ID FROM rates) ORDER BY PRODUCT_ID;
WITH rates AS (SELECT r.* FROM PRODUCT_RATE r JOIN PRODUCT p ON p.PRODUCT_ID = r.PRODUCT_ID
    WHERE p.SUBSYSTEM = 'SUB' AND p.PRODUCT_CLASS_CODE = @P_ProductClassCode AND p.VALID_FLAG = 'Y' AND p.PRODUCT_STATUS_CODE = 'A'
    AND (@P_NumberOfUnits = 0 OR r.NUMBER_OF_UNITS = @P_NumberOfUnits)
    AND IFNULL(r.BEGIN_DATE, '') <= datetime(@P_CycleBeginDate) AND IFNULL(r.END_DATE, '9999') >= datetime(@P_CycleBeginDate))
SELECT PRODUCT_ID, printf('$%.2f', PRICE) AS FormattedPrice, RATE_CODE || printf(' $%.2f', PRICE) AS FormattedRateCodePrice,
    RATE_STRUCTURE, RATE_CODE FROM rates ORDER BY PRODUCT_ID, PRICE;
