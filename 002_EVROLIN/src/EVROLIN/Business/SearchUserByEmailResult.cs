using RENRELIX.BO;
using EVROLIN.User;
using Shopping.Data.DataObjects;
using EVROLIN.Business.BO;
using System.Collections.Generic;

namespace EVROLIN.Business
{
    /// <summary>
    /// Holds user search results together with a message.
    /// </summary>
    public class SearchUserByEmailResult
    {
        public List<UserInfo> userinfos
        {
            get;
            set;
        }

        public string Message
        {
            get
            ;
            set;
        }
    }    
}
