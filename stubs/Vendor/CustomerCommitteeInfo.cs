// Stand-in for the vendor association-management API: committee membership interfaces
using System;
using TIMSS.API.Core;

namespace TIMSS.API.CommitteeInfo
{
    public interface ICommitteeMembers : IBusinessObjectCollection
    {
        new ICommitteeMember this[int index] { get; }
    }

    public interface ICommitteeMember : IBusinessObject
    {
        string CommitteeMasterCustomer { get; set; }
        string PositionCode { get; set; }
        DateTime BeginDate { get; set; }
        DateTime EndDate { get; set; }
    }

    public interface ICommitteeMemberListViewList : IBusinessObjectCollection
    {
    }
}
