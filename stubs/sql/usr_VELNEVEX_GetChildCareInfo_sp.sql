-- usr_VELNEVEX_GetChildCareInfo_sp(@MEETING_PRODUCT_CODE): the meeting's child-care applications, oldest first
-- (GetChildCareInfo returns them; the meeting listing marks a meeting with any as having child care).
SELECT * FROM USR_VELNEVEX_MTG_CHILDCAREAPPLICATION WHERE MEETING_PRODUCT_CODE = @MEETING_PRODUCT_CODE ORDER BY APPLICATION_ID;
