/*
 * A location transaction whose Commit and Rollback both do nothing.
 */
using Renravel.Dal.Interface;

namespace Renravel.Dal
{
    public class NoOpLocationDaoTransaction : ILocationDaoTransaction
    { 
        public void Commit()
        {
        }

        public void Rollback()
        {
        }
    }
}
