-- USP_VELNEVEX_WEB_GET_MBR_PRODUCT_DETAILS_WITH_ID(@P_ProductID, @P_RateStructure, @P_CycleBeginDate, @P_MasterCustomerID,
-- @P_SubCustomerID, @P_OriginalOrderNo): the product and its prices in the rate structure on @P_CycleBeginDate, in the
-- tables of USP_VELNEVEX_WEB_GET_MBR_PRODUCT_DETAILS. The customer and original order take no part here.
WITH rates AS (SELECT * FROM PRODUCT_RATE WHERE PRODUCT_ID = @P_ProductID AND RATE_STRUCTURE = @P_RateStructure
    AND IFNULL(BEGIN_DATE, '') <= datetime(@P_CycleBeginDate) AND IFNULL(END_DATE, '9999') >= datetime(@P_CycleBeginDate))
SELECT PRODUCT_ID, SHORT_NAME, LONG_NAME FROM PRODUCT WHERE PRODUCT_ID IN (SELECT PRODUCT_ID FROM rates);
WITH rates AS (SELECT * FROM PRODUCT_RATE WHERE PRODUCT_ID = @P_ProductID AND RATE_STRUCTURE = @P_RateStructure
    AND IFNULL(BEGIN_DATE, '') <= datetime(@P_CycleBeginDate) AND IFNULL(END_DATE, '9999') >= datetime(@P_CycleBeginDate))
SELECT PRODUCT_ID, printf('$%.2f', PRICE) AS FormattedPrice, RATE_CODE || printf(' $%.2f', PRICE) AS FormattedRateCodePrice,
    RATE_STRUCTURE, RATE_CODE FROM rates ORDER BY PRICE;
