/*
 * Checks that LoginService.StartSession opens a STARTING offline session for R.user, resumes it
 * while it is still open, and opens a new one after its status becomes END.
 */
using System.Collections.Generic;
using lanrinia.DAO;
using Xunit;

namespace lanrinia.Tests
{
    [Collection("db")]
    public class LoginTests
    {
        [Fact]
        public void StartSessionOpensAShiftAndResumesTheOpenOne()
        {
            // The creator id is a plain string and needs no user row.
            R.user = new Dictionary<string, object> { { "_id", "cashier-shift" } };
            R.offlineSession = null;
            LoginService.StartSession();
            string id = (string)R.offlineSession["_id"];
            Dictionary<string, object> row = BaseDAO.getById(BaseDAO.OFFLINE_SESSION, id);
            Assert.Equal("STARTING", row["status"]);
            Assert.Equal("cashier-shift", row["creator"]);

            // signing in again resumes it
            R.offlineSession = null;
            LoginService.StartSession();
            Assert.Equal(id, R.offlineSession["_id"]);

            // after the handover a new shift begins
            BaseDAO.update(BaseDAO.OFFLINE_SESSION, new Dictionary<string, object> { { "_id", id }, { "status", "END" } });
            // The old session's status is now END, so it is not resumed.
            LoginService.StartSession();
            Assert.NotEqual(id, R.offlineSession["_id"]);
        }
    }
}
