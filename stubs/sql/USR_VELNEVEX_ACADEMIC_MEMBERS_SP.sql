-- USR_VELNEVEX_ACADEMIC_MEMBERS_SP(@P_MasterRecCustID, an institution's master customer id): the institution's
-- current academic memberships (membership products of LEVEL1 'ACADEMIC', not cancelled, cycle not ended); any row
-- makes a customer educated there eligible for academic membership.
SELECT m.SHIP_MASTER_CUSTOMER_ID, m.PRODUCT_ID, m.CYCLE_BEGIN_DATE, m.CYCLE_END_DATE
FROM ORD_MEMBERSHIP_INFO_VW m JOIN MBR_PRODUCT p ON p.PRODUCT_ID = m.PRODUCT_ID
WHERE m.SHIP_MASTER_CUSTOMER_ID = @P_MasterRecCustID AND p.LEVEL1 = 'ACADEMIC' AND m.LINE_STATUS_CODE <> 'C'
    AND m.CYCLE_END_DATE >= datetime('now', 'localtime', 'start of day');
