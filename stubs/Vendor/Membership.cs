// Stand-in for the vendor association-management API: membership views and digital-content send logs.
using System;
using TIMSS.API.Core;

namespace TIMSS.API.MembershipInfo
{
    public interface IMembershipInfoViewList : IBusinessObjectCollection
    {
        new IMembershipInfoView this[int index] { get; }
    }

    public interface IMembershipInfoView : IBusinessObject
    {
        string OrderNumber { get; set; }
        DateTime CycleBeginDate { get; set; }
        DateTime CycleEndDate { get; set; }
        string ProductTypeCodeString { get; set; }
    }
}

namespace TIMSS.API.DigitalContentDeliveryInfo
{
    public interface IDigitalContentDeliverySendLogs : IBusinessObjectCollection
    {
        new IDigitalContentDeliverySendLog this[int index] { get; }
    }

    public interface IDigitalContentDeliverySendLog : IBusinessObject
    {
        long FileId { get; set; }
    }
}
