/*
 * Holds the result of a user search by email: a list of UserInfo records together with a message
 * string.
 */
using System.Collections.Generic;

namespace EVROLIN.Business
{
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
