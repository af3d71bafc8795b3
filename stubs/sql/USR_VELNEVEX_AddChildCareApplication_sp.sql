-- USR_VELNEVEX_AddChildCareApplication_sp(@MasterCustomerId, @SubCustomerId, @MeetingProductCode, @Affiliation,
-- @CareerStatus, @NumberOfChildren, @EstimatedCost, @Description, @AddOper): records a child-care application for a
-- meeting and returns the new application row (AddChildCareInfo counts a returned row as success).
INSERT INTO USR_VELNEVEX_MTG_CHILDCAREAPPLICATION (MEETING_PRODUCT_CODE, MASTER_CUSTOMER_ID, SUB_CUSTOMER_ID, AFFILIATION,
    CAREER_STATUS, NUMBER_OF_CHILDREN, ESTIMATED_COST, DESCRIPTION, ADDOPER, ADDDATE)
VALUES (@MeetingProductCode, @MasterCustomerId, @SubCustomerId, @Affiliation, @CareerStatus, @NumberOfChildren,
    @EstimatedCost, @Description, @AddOper, datetime('now', 'localtime'));
SELECT * FROM USR_VELNEVEX_MTG_CHILDCAREAPPLICATION WHERE APPLICATION_ID = last_insert_rowid();
