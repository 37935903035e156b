/*
 * Runs the first-time data sync as a fixed chain of eight download tasks: product info, product
 * types, members, member levels, areas, tables, tags and tag links. Each task is started only from
 * the completion callback of the one before it, so the steps run strictly one after another. All
 * steps share one progress callback that drives the bar and the counter text. Any failure stops
 * the chain and shows the retry button, and retry starts again from product info. When the last
 * step succeeds, the registration record is marked as synced and saved, a success message is shown
 * and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using lanrinia.DAO;

namespace lanrinia
{
    public partial class InitDataWin : Window
    {
        public InitDataWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartSyncAllData();
        }

        /// <summary>
        /// The callbacks are declared from the last step back to the first. A lambda can only use a
        /// local that is already declared and assigned, so each completion handler can name the
        /// handler of the step after it.
        /// </summary>
        private void StartSyncAllData()
        {
            // Hidden while a chain is running so a second chain cannot be started until a failure
            // shows the button again.
            btnRetry.Visibility = Visibility.Hidden;
            //同步数据进度回调
            SyncProgressPostEvent showProcessEvent = (totalNum, startIndex) =>
            {
                // Dispatcher.Invoke runs the update on the UI thread, where the progress bar and
                // text may be touched, and blocks the caller until the update has run.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Guards the division: an empty data set (totalNum 0) shows a full bar instead
                    // of dividing by zero.
                    if (totalNum > 0)
                    {
                        pbProcessBar.Value = double.Parse((startIndex / totalNum * 100).ToString());
                    }
                    else
                    {
                        pbProcessBar.Value = 100;
                    }
                    // Shows the raw counters, for example "30/120".
                    txtProgress.Text = startIndex + "/" + totalNum;
                }));
            };
            // 同步标签链接数据完成
            SyncDoneEvent tagInfoLinkDone = (ex) =>
            {
                // Final step of the chain; only this handler calls syncAllDone.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A null exception means the step succeeded.
                    if (ex == null)
                    {
                        txtTitle.Text = "所有数据同步完成";
                        syncAllDone();
                    }
                    else
                    {
                        // Failure ends the chain here because no next task is started. Retry
                        // re-runs every step from the first, including the steps that already
                        // succeeded.
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步标签数据完成
            SyncDoneEvent tagInfoDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步标签链接数据";
                        // Starts the tag link step with tagInfoLinkDone as its completion handler
                        // and the shared progress callback.
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TAG_INFO_LINK, tagInfoLinkDone, showProcessEvent);
                        ds.StartTask();

                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步桌台数据完成
            SyncDoneEvent tableInfoDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步标签数据";

                        // Each step passes the next handler in the chain as its done callback.
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TAG_INFO, tagInfoDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步区域数据完成
            SyncDoneEvent areaInfoDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步桌台数据";

                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.TABLE_INFO, tableInfoDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步会员类别数据完成
            SyncDoneEvent userDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步区域数据";
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.AREA_INFO, areaInfoDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步会员数据完成
            SyncDoneEvent memberDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步会员类别数据";
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.MEMBER_LEVEL, userDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步商品类别数据完成
            SyncDoneEvent productTypeDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步会员数据";
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.MEMBER, memberDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            // 同步商品数据完成
            SyncDoneEvent productInfoDone = (ex) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {
                        txtTitle.Text = "正在同步商品类别数据";
                        InitDataService ds = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_TYPE, productTypeDone, showProcessEvent);
                        ds.StartTask();
                    }
                    else
                    {
                        btnRetry.Visibility = Visibility.Visible;
                        txtTitle.Text = "同步数据出错，请检查网络再重试";
                        App.showToast("同步数据出错，请检查网络再重试");
                    }
                }));
            };
            txtTitle.Text = "正在同步商品数据";
            // Only the first step is started directly; every later step starts from a completion
            // callback.
            InitDataService productInfoService = InitDataService.GetInstace(BaseDAO.MODULE_ORDER, BaseDAO.PRODUCT_INFO, productInfoDone, showProcessEvent);
            productInfoService.StartTask();
        }

        /// <summary>
        /// Sets isSyncDone on the shared R.RegisterInfo dictionary and persists the whole record
        /// through BaseDAO.update. It then shows a success dialog owned by this window before
        /// closing it.
        /// </summary>
        private void syncAllDone()
        {
            R.RegisterInfo["isSyncDone"] = true;
            BaseDAO.update(BaseDAO.REGISTER_INFO, R.RegisterInfo);
            MsgBox.Show("收银机已激活！请使用收银员账号重新登录", "提示", MessageIconType.SUCCESS, MessageButtonType.DONE, null, null, this);
            Close();
        }

        /// <summary>
        /// Restarts the full chain from the product info step.
        /// </summary>
        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            StartSyncAllData();
        }
    }
}
