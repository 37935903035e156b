/*
 * Runs the POS terminal's first-time activation and its user login. R.RegisterInfo is the shared
 * state: Window_Loaded fills it from the stored registration record, and a non-null posId in it
 * means the terminal is activated. Before activation, the device is registered in the background
 * and an 11-digit mobile number looks up sellers. A successful login then lists the usable stores,
 * and btnInit_Click registers the POS against the chosen store, after which getStoreUserList syncs
 * users and opens InitDataWin. Once activated, login goes online through LoginService, or falls
 * back to localLogin against the local user table when the network or server is unavailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading.Tasks;
using lanrinia.DAO;
using Common;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lanrinia
{
    public partial class LoginWin : Window
    {
        public System.Windows.Forms.Timer readMessageTimer = new System.Windows.Forms.Timer();


        /// <summary>
        /// Items from the seller lookup, in the same order as cbSeller's entries; null means no
        /// lookup has succeeded yet, and btnLogin_Click refuses a first activation in that case.
        /// </summary>
        JArray sellerList = null;
        /// <summary>
        /// Only the stores whose canUse is true, in the same order as cbStoreList's items, so one
        /// SelectedIndex addresses both.
        /// </summary>
        JArray storeList = null;

        public LoginWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
           
            App.LoginWin = this;
            this.Title = this.Title +App.getVersion();
            // A null result means no registration record has ever been saved on this machine.
            R.RegisterInfo = BaseDAO.getOneByWhere(BaseDAO.REGISTER_INFO,null);
            if (R.RegisterInfo == null)
            {
                // An empty dictionary lets later ContainsKey checks run; initDevice inserts the
                // record only after the server accepts the device.
                R.RegisterInfo = new Dictionary<string, object>();
                this.txtStoreName.Text = "激活收银机";
                initDevice();
            }
            else
            {
                if (R.RegisterInfo["storeId"] != null)
                {
                    // The seller id is the part of storeId before its first underscore, e.g.
                    // "abc_12" gives "abc".
                    R.RegisterInfo["sellerId"] = ((string)R.RegisterInfo["storeId"]).Split('_')[0];
                    this.txtStoreName.Text = R.RegisterInfo["storeName"] + " - " + R.RegisterInfo["posName"];
                    initUserList();
                }
                else
                {
                    this.txtStoreName.Text = "激活收银机";
                }
            }
            // isSyncDone is normalized to a real bool and written back, because btnLogin_Click
            // casts it with (bool); a stored value whose text is neither true nor false makes
            // bool.Parse throw.
            bool isSyncDone = false;
            if (R.RegisterInfo.ContainsKey("isSyncDone"))
            {
                isSyncDone = bool.Parse(R.RegisterInfo["isSyncDone"].ToString());
            } 
            R.RegisterInfo["isSyncDone"] = isSyncDone;

            string debug = AppSettingsUtils.Get("debug");
            // Only the exact lowercase setting "true" prefills the login fields.
            if ("true" == debug)
            {
                this.cbUserName.Text = "13800000000";
                this.password.Text = "<debug-password>";
            }
            
        }

        private void getSellerInfo(string mobile)
        {
            
            JObject j = new JObject();
            j["loginName"] = mobile;
            HttpTaskService.postData(R.get_seller_by_mobile, j, HttpVerb.POST, (Response resp) =>
            {

                // Marshals onto the UI thread before touching the combo box or the seller list.
                Application.Current.Dispatcher.Invoke(new Action(() => {

                    sellerList = (JArray)resp.result["items"];
                    cbSeller.Items.Clear();
                    // An empty result resets sellerList to null, so login stays blocked until a
                    // lookup finds at least one seller.
                    if (sellerList.Count == 0)
                    {
                        sellerList = null;
                        App.showToast("根据手机号获取商户信息失败,请检查手机号是否正确");
                    }
                    else
                    {
                        foreach (JToken jt in sellerList)
                        {
                            cbSeller.Items.Add(jt["name"].ToString());
                        }
                        // The first seller is preselected, so cbSeller.SelectedIndex is valid when
                        // btnLogin_Click reads it.
                        cbSeller.SelectedIndex = 0;

                        cbSeller.Visibility = System.Windows.Visibility.Visible;
                    }
                    
                }));
                
            }, (System.Net.HttpStatusCode status, string ex) => {
                MsgBox.Show(ex, "提示", MessageIconType.FAIL, MessageButtonType.DONE, null, null, this);
            });   
        }


        private void initUserList()
        {

            // Only usable users are read, newest lastLogin first, which sets the dropdown order.
            List<Dictionary<string, object>> list = BaseDAO.getListByWhere(BaseDAO.USER, " canUse = 1", " lastLogin desc ");
            // Wrapping both sides in commas makes the match whole-entry: for store "s1", a list
            // "s1,s10" becomes ",s1,s10," and matches, while a list "s10" becomes ",s10," and does
            // not.
            string _seller_storeId = "," + (string)R.RegisterInfo["storeId"] + ",";
            foreach (Dictionary<string, object> item in list)
            {
              
                string userStoreList = "," +(string)item["__storeList"] + ",";
                if (userStoreList.Contains(_seller_storeId))
                {
                    cbUserName.Items.Add(item["mobile"]);
                }
            }
        }


        private void readMessageTimer_Tick(object sender, EventArgs e)
        {
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // Without a posId the terminal must be online to activate; the next branch also
            // demands a connection until the first data sync is done.
            if((R.RegisterInfo == null || !R.RegisterInfo.ContainsKey("posId") || R.RegisterInfo["posId"] == null) &&  !RestClient.IsConnectInternet())
            {
                MsgBox.Show("初次使用系统，需要联网激活，请检查网络!", "提示", MessageIconType.WARING, MessageButtonType.DONE, null, null, this);
            }
            else if(!(R.RegisterInfo.ContainsKey("isSyncDone") ? (bool)R.RegisterInfo["isSyncDone"] : false) && !RestClient.IsConnectInternet())
            {
                MsgBox.Show("初次使用系统，需要联网激活，请检查网络!", "提示", MessageIconType.WARING, MessageButtonType.DONE, null, null, this);
            }
            else {
                string username = this.cbUserName.Text;
                string pwd = this.password.Text;

                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(pwd))
                {
                    App.showToast("请输入手机号码和密码");
                    return;
                }
                // Before activation, login needs a seller from a successful mobile lookup.
                if (!R.RegisterInfo.ContainsKey("posId") || R.RegisterInfo["posId"] == null)
                {
                    if (sellerList == null)
                    {
                        App.showToast("请输入手机号码获取关联商户");
                        return;
                    }
                    
                }
                // Given the two checks above, reaching here offline means the terminal is
                // activated and synced, so an offline login is offered; localLogin runs only if
                // the user confirms.
                if (R.RegisterInfo != null && !RestClient.IsConnectInternet())
                {

                    ClickEvent cb = () =>
                    {
                        localLogin(username, pwd);
                    };
                    MsgBox.Show("网络不可用，是否进入离线模式？\n(不影响收银，但收单数据暂时无法提交到服务器)", "警告", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, cb, null, this);
                }
                else
                {
                    btnLogin.IsEnabled = false;
                    btnLogin.Content = "登录中...";
                    // Before activation, the selected seller is stored for the login call; a 400
                    // or 500 failure clears it again.
                    if (!R.RegisterInfo.ContainsKey("posId") || R.RegisterInfo["posId"] == null)
                    {
                        string sellerId = (string)sellerList[cbSeller.SelectedIndex]["sellerId"];
                        string sellerName = (string)sellerList[cbSeller.SelectedIndex]["name"];
                        R.RegisterInfo["sellerId"] = sellerId;
                        R.RegisterInfo["sellerName"] = sellerName;


                    }
                    LoginService ls = new LoginService();
                    ls.doLogin(username, pwd, (Response resp) =>
                    {
                        this.Dispatcher.Invoke(new Action(() => {
                            btnLogin.IsEnabled = true;
                            // Without a posId the login only unlocks activation: the window
                            // switches to the store and POS-name form.
                            if (!R.RegisterInfo.ContainsKey("posId") || R.RegisterInfo["posId"] == null)
                            {
                                initFormContent.Visibility = System.Windows.Visibility.Visible;
                                loginFormContent.Visibility = System.Windows.Visibility.Hidden;
                                JArray list = (JArray)resp.result["$$storeList"];
                                storeList = new JArray();
                                foreach (JObject store in list)
                                {
                                    // A store with no canUse property, or a null one, is excluded;
                                    // the nullable cast turns a JSON null into a value without
                                    // HasValue.
                                    Boolean? canUse = false;
                                    if (store.Property("canUse")!=null)
                                    {
                                        canUse = (Boolean?)store["canUse"];
                                    }
                                    if (canUse.HasValue && canUse.Value)
                                    {
                                        storeList.Add(store);
                                    }
                                }

                                foreach (JObject store in storeList)
                                {
                                    cbStoreList.Items.Add(store["name"]);
                                }
                                btnLogin.Content = "登录";
                            }
                            else
                            {
                                btnLogin.Content = "登录";
                                // Activated terminal: the socket client starts, user info reloads,
                                // and the main window replaces this one with the password cleared.
                                App app = (App)App.Current;
                                app.StartWebSocketClient();
                                app.reloadMyInfo();
                                this.Hide();
                                password.Text = "";
                                App.showMainWin();

                            }
                        }));
                    }, (System.Net.HttpStatusCode code, string msg) => {
                        this.Dispatcher.Invoke(new Action(() => {
                            btnLogin.IsEnabled = true;
                            btnLogin.Content = "登录";
                            if (code == HttpStatusCode.BadRequest || code == HttpStatusCode.InternalServerError)
                            {
                                // Clearing sellerId also lets cbUserName_KeyUp run a new seller
                                // lookup.
                                if (!R.RegisterInfo.ContainsKey("posId") || R.RegisterInfo["posId"] == null)
                                {
                                    R.RegisterInfo["sellerId"] = null;
                                    R.RegisterInfo["sellerName"] = null;
                                }
                                App.showToast(msg);
                            }
                            else if (R.RegisterInfo != null && R.RegisterInfo.ContainsKey("posId") && R.RegisterInfo["posId"] != null)
                            {
                            ClickEvent cb = () =>
                            {
                                localLogin(username, pwd);
                            };
                            MsgBox.Show("服务器不可用，是否进入离线模式？\n(不影响收银，但收单数据暂时无法提交到服务器)", "警告", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, cb, null, this);
                            }
                            else if (code == HttpStatusCode.RequestTimeout)
                            {
                                App.showToast(msg);
                            }
                        }));
                    });
                }
            }
            
        }




        private void localLogin(string username,string pwd)
        {
            // Matches the mobile number, with single quotes doubled for the SQL literal, and the
            // SHA-1 hash of the password.
            Dictionary<string, object> user = BaseDAO.getOneByWhere(BaseDAO.USER, String.Format("mobile = '{0}' and password = '{1}' ", (username ?? "").Replace("'", "''"),
                MyEncrypt.EncryptToSHA1(pwd)));
            // The login type is set to offline before the lookup result is checked.
            R.loginType = R.LOGIN_TYPE_OFFLINE;
            if (user == null)
            {
                App.showToast("用户名或密码错误！");
            }
            else
            {
                this.btnLogin.Content = "登录";
                R.user = user;
                user["password"] = pwd;
                // Records the login time and starts the session before the main window is shown.
                LoginService.updateLastLoginTime((string)user["_id"]);
                LoginService.StartSession();

                this.Hide();
                password.Text = "";
                App.showMainWin();
            }
        }



        private void initDevice()
        {
            // Runs on a background task; MakeRequest blocks inside it, not on the UI thread.
            Task t = new Task(() =>
            {
                JObject data = new JObject();
                // A fresh GUID is sent as the device id; the id the server returns is the one
                // kept.
                data["_id"] = Guid.NewGuid().ToString();
                data["type"] = "PC_POS";
                data["brandModel"] = "WinFormClient";
                data["os"] = Environment.OSVersion.VersionString;


                RestClient rc = new RestClient();
                rc.EndPoint = R.device_url;
                rc.Method = HttpVerb.PUT;
                rc.PostData = data;
                rc.MakeRequest();
                if (rc.Response.code == System.Net.HttpStatusCode.OK)
                {
                    R.RegisterInfo["deviceId"] = (string)rc.Response.result["_id"];
                    // The record is persisted only on success, so after a failure the next start
                    // finds no record and registers again.
                    BaseDAO.insert(BaseDAO.REGISTER_INFO, R.RegisterInfo);
                }
                else
                {
                    // The server's errMsg, when present, replaces the generic failure text.
                    this.Dispatcher.Invoke(() =>
                    {
                        JObject jobject = rc.Response.result;
                        string txt = "注册设备失败，请检查网络是否正常!";
                        if (jobject != null && jobject.Property("errMsg") != null)
                        {
                            txt = jobject["errMsg"].ToString();
                        }
                        
                        App.showToast(txt);
                    });
                }
            });
            t.Start();
        }

        /// <summary>
        /// Checks run in order: a store is chosen, a POS name is given, then a device id exists.
        /// </summary>
        private void btnInit_Click(object sender, RoutedEventArgs e)
        {
            string posName = txtPosName.Text;
            string storeId = null;
            string storeName = null;
            if (cbStoreList.SelectedIndex == -1)
            {
                App.showToast("必须选择一个店!");
                return;
            }
            if (string.IsNullOrEmpty(posName))
            {
                App.showToast("请填写收银机名称!");
                return;
            }
            // The device registration at start failed (no network then): it is made again, and
            // the next press activates.
            if (!R.RegisterInfo.ContainsKey("deviceId"))
            {
                App.showToast("正在注册设备，请稍后再激活!");
                initDevice();
                return;
            }
            // The button stays disabled on success; only the failure paths here and in
            // getStoreUserList enable it again.
            btnInit.IsEnabled = false;
            storeId = (string)storeList[cbStoreList.SelectedIndex]["_id"];
            storeName = (string)storeList[cbStoreList.SelectedIndex]["name"];
            Task t = new Task(() =>
            {
                JObject jdevice = new JObject();
                jdevice["name"] = posName;
                jdevice["storeId"] = storeId;
                jdevice["type"] = "POS";
                jdevice["_id"] = (string)R.RegisterInfo["deviceId"];

                RestClient rc = new RestClient();
                rc.EndPoint = R.init_pos_url;
                rc.Method = HttpVerb.PUT;
                rc.PostData = jdevice;
                rc.MakeRequest();
                if (rc.Response.code == System.Net.HttpStatusCode.OK)
                {
                    JObject result = rc.Response.result;
                    // The ids come from the server's reply; the POS and store names come from the
                    // form.
                    R.RegisterInfo["posId"] = result["_id"].ToString();
                    R.RegisterInfo["posName"] = posName;
                    R.RegisterInfo["storeId"] = result["storeId"].ToString();
                    R.RegisterInfo["storeName"] = storeName;

                    
                    
                    // The chosen store is sent to the server as the _seller_storeId cookie on
                    // later requests.
                    RestClient.SetCookie(R.server, "_seller_storeId", R.RegisterInfo["storeId"].ToString());


                    // Called from the background task; its completion callback marshals back to
                    // the UI thread itself.
                    this.getStoreUserList();
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() => {
                        
                        JObject jobject = rc.Response.result;
                        string txt = "注册POS机失败，请使用管理员账户激活!";
                        // Timeout points to the network, and 403 to a non-admin account; a 400
                        // uses the server's errMsg when present.
                        if (rc.Response.code == System.Net.HttpStatusCode.RequestTimeout)
                        {
                            txt = "注册POS机失败，请检查网络是否正常!";
                        }
                        else if (rc.Response.code == System.Net.HttpStatusCode.Forbidden)
                        {
                            txt = "注册POS机失败，请使用管理员账户激活!";
                        }
                        else if (rc.Response.code == System.Net.HttpStatusCode.BadRequest)
                        {
                            if (jobject != null && jobject.Property("errMsg") != null)
                            {
                                txt = jobject["errMsg"].ToString();
                            }
                             
                        }
                        App.showToast(txt);
                        btnInit.IsEnabled = true;
                    }));
                }
            });
            t.Start();

        }

        private void getStoreUserList()
        {
            // InitDataService calls this when the user sync ends, with a null exception on
            // success.
            SyncDoneEvent fun = (Exception ex) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (ex == null)
                    {

                        // The seller picker is no longer needed once a store is bound.
                        cbSeller.Visibility = System.Windows.Visibility.Hidden;
                        this.txtStoreName.Text = R.RegisterInfo["storeName"] + " - " +R.RegisterInfo["posName"];
                        // Refills the user list for the newly bound store before returning to the
                        // login form.
                        this.initUserList();
                        loginFormContent.Visibility = System.Windows.Visibility.Visible;
                        initFormContent.Visibility = System.Windows.Visibility.Hidden;
                        password.Text = "";


                        // The modal data window opens only after the login form is restored behind
                        // it.
                        InitDataWin loginWin = new InitDataWin();
                        loginWin.Owner = this;
                        loginWin.ShowDialog();
                    }
                    else
                    {
                        MsgBox.Show("注册POS机失败，请检查网络是否正常!", "错误", MessageIconType.FAIL, MessageButtonType.DONE, null, null, this);

                        btnInit.IsEnabled = true;
                    }
                    
                }));
            };
            // Starts the sync of the user table in the account module; fun handles both its
            // outcomes.
            InitDataService.GetInstace(BaseDAO.MODULE_ACCOUNT, BaseDAO.USER,fun,null).StartTask();

        }

       

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the whole process.
            Application.Current.Shutdown();
            Environment.Exit(0);
        }

        private void password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the password box acts as a click on the login button.
            if (e.Key == Key.Return)
            {
                ViewUtils.raiseClickEvent(btnLogin);
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // A 10-pixel strikethrough pen with zero-length dashes and round caps draws a row of
            // dots over the text, masking the password in a plain TextBox; it is reapplied on
            // every activation.
            password.TextDecorations = new TextDecorationCollection(new[] { 
                    new TextDecoration
                    {
                        Location = TextDecorationLocation.Strikethrough,
                        Pen = new Pen(Brushes.Black, 10)
                        {
                            DashCap = PenLineCap.Round,
                            StartLineCap = PenLineCap.Round,
                            EndLineCap = PenLineCap.Round,
                            DashStyle = new DashStyle(new[] { 0.0, 1.2 }, 0.6f)
                        }
                    } });
        }

        private void txtPosName_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Focus moves to the init button before its click is raised.
                btnInit.Focus();
                ViewUtils.raiseClickEvent(btnInit);
            }
        }



        private void hlRegister_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(AppSettingsUtils.Get("server_url"));
        }

        private void cbUserName_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Tapping the field opens the on-screen keypad for it.
            App.showKeypad((ComboBox)sender);
        }

        private void password_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad((TextBox)sender);
        }

        private void cbUserName_KeyUp(object sender, KeyEventArgs e)
        {
            // Once a sellerId is known, either from the stored storeId or a login attempt in
            // progress, no lookup is made.
            if (R.RegisterInfo.ContainsKey("sellerId") && R.RegisterInfo["sellerId"] != null)
            {
                return;
            }
            string mobile = cbUserName.Text;
            // The lookup fires only at exactly 11 characters.
            if (mobile.Length == 11)
            {
                getSellerInfo(mobile);
            }
        }

        private void cbUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // Enter moves on to the password with its text selected.
            if (e.Key == Key.Return)
            {
                password.SelectAll();
                password.Focus();
            }
            else if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.Back)
            {
                e.Handled = false;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void cbUserName_LostFocus(object sender, RoutedEventArgs e)
        {
            // The KeyUp handler never reads its arguments, so passing nulls reuses its lookup when
            // focus leaves the box.
            cbUserName_KeyUp(null, null);
        }
    }
}
