/*
 * Provides one factory method per synchronized table. Each passes SyncDataService.GetInstace a
 * module constant and a BaseDAO table constant, with the last two arguments null. Eight of the
 * nine methods use BaseDAO.MODULE_ORDER.
 */
using lanrinia.DAO;

namespace lanrinia
{
    public static class SyncManager
    {
        public static SyncDataService CreateSyncTagInfoLink()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TAG_INFO_LINK, null, null);
        }
        public static SyncDataService CreateSyncTagInfo()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TAG_INFO, null, null);
        }
        public static SyncDataService CreateSyncProductType()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_TYPE, null, null);
        }
        public static SyncDataService CreateSyncProductInfo()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, null, null);
        }
        /// <summary>
        /// The user table is the only one synced under BaseDAO.MODULE_ACCOUNT. It is the same
        /// BaseDAO.USER table that RestService.doLogin queries.
        /// </summary>
        public static SyncDataService CreateSyncUserInfo()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ACCOUNT, BaseDAO.USER, null, null);
        }
        public static SyncDataService CreateSyncAreaInfo()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.AREA_INFO, null, null);
        }
        public static SyncDataService CreateSyncTableInfo()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TABLE_INFO, null, null);
        }
        public static SyncDataService CreateSyncMemberLevel()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.MEMBER_LEVEL, null, null);
        }
        public static SyncDataService CreateSyncMember()
        {
            return SyncDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.MEMBER, null, null);
        }
    }
}
