/*
 * Runs the WPF application. On startup it exits if another copy is already running, may hand off
 * to an auto-updater, opens the local database, starts background tasks, reads the theme and table
 * settings, and opens an HTTP service on port 8000 and a TCP server on port 8005. Static members
 * hold the windows, the current page, the pop-up shown in that page and two lazily created toast
 * view models, one for each window type. Toasts, pop-ups and window switches go through the UI
 * dispatcher, so code on other threads can call them. Unhandled exceptions are shown as a toast
 * and written to a log file.
 */
using Common;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.ServiceModel.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Speech.Synthesis;
using lanrinia.DAO;
using System.Speech.Recognition;
using System.Reflection;
namespace lanrinia
{
    public partial class App : Application
    {
        /// <summary>
        /// Value passed to ShowWindowAsync to restore a window to its normal size and position.
        /// </summary>
        private const int WS_SHOWNORMAL = 1;

        public static Window LoginWin;
        /// <summary>
        /// mainWin is created on the first showMainWin call and reused after that. mainPage is
        /// replaced on every showMainWin call and is the page that showPopWin, hidePopWin and
        /// notificationStatusChange work on.
        /// </summary>
        public static Window mainWin;
        public static Page mainPage;
        /// <summary>
        /// Created lazily by showToast, one bound to the login window and one to the main window,
        /// and released in OnExit.
        /// </summary>
        static ToastViewModel toastViewLogin = null;
        static ToastViewModel toastViewMain   = null;

        /// <summary>
        /// Holds the pop-up currently shown in mainPage. When the pop-up is hidden it is reset to
        /// an empty UserControl, not to null.
        /// </summary>
        public static UserControl currentPopWin = new UserControl();

        public static MyTcpServer tcpServer = null;

        /// <summary>
        /// Opened in StartApiService and closed in OnExit.
        /// </summary>
        private static WebServiceHost _serviceHost = null;

        /// <summary>
        /// Win32 imports used to restore another process's main window and bring it to the front.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("User32.dll ", EntryPoint = "ShowWindowAsync")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll ", EntryPoint = "SetForegroundWindow")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public static void clearAllToast()
        {
            // Invoke blocks the caller until the UI thread has cleared both toast lists.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (toastViewLogin != null) toastViewLogin.ClearAllMessages();
                if (toastViewMain != null) toastViewMain.ClearAllMessages();
            }));
        }

        public static void showToast(string msg)
        {
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Empty messages are dropped without notice, as are messages sent while there is
                // no main window.
                if (!string.IsNullOrEmpty(msg) && Application.Current.MainWindow != null)
                {
                    if(Application.Current.MainWindow is LoginWin)
                    {
                        if (toastViewLogin == null)
                        {
                            toastViewLogin = new ToastViewModel(Application.Current.MainWindow);
                        }
                        toastViewLogin.ShowCustomMessage(msg);
                    }

                    if (Application.Current.MainWindow is MainWin)
                    {
                        if (toastViewMain == null)
                        {
                            toastViewMain = new ToastViewModel(Application.Current.MainWindow);
                        }
                        toastViewMain.ShowCustomMessage(msg);
                    }

                    // Falls back to a modal message box only if neither toast model has ever been
                    // created. Once either one exists, a message sent while some third window type
                    // is the main window is not shown at all.
                    if(toastViewLogin==null && toastViewMain == null)
                    {
                        MsgBox.Show(msg, "提示", MessageIconType.WARING, MessageButtonType.DONE, null, null, null);
                    }
                    
                }
            }));

        }

        public App()
        {
            // Registered in the constructor, so exceptions on the dispatcher during startup are
            // also caught.
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// 线程内事件获取程序奔溃信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            showToast("出现系统错误，请联系管理员。" + Environment.NewLine + e.Exception.StackTrace);
            FileWrite.writeLog(e.Exception.StackTrace.ToString());
            // Marking the exception handled keeps the application running after the toast is shown
            // and the log is written.
            e.Handled = true;
        }


        /// <summary>
        /// Looks for an installed companion program through a subkey of HKCU\SOFTWARE. If the key
        /// is missing, it offers to download the installer. If the program is already running, its
        /// first process's window is brought forward; otherwise AutoUpdate.exe is started from the
        /// registered install path.
        /// </summary>
        public static void StartManagerSystem()
        {
            RegistryKey software = Registry.CurrentUser.OpenSubKey("SOFTWARE");
            RegistryKey sys = software.OpenSubKey("valsavik_store_wpf");
            // The parent key can be closed early, because only the subkey is read after this
            // point.
            software.Close();
            if (sys == null)
            {
                MsgBox.Show("你的电脑上没有安装店铺后台管理程序，是否现在下载?", "提示", MessageIconType.QUESTION, MessageButtonType.OK_CANCEL, new ClickEvent(() =>
                {
                    Process.Start("https://download.example/files/setup/store_setup.msi");
                }), null, null);
            }
            else
            {
                Process[] runingProcesses = Process.GetProcessesByName("valsavik_store_wpf");

                if (runingProcesses.Length > 0)
                {
                    ShowWindowAsync(runingProcesses[0].MainWindowHandle, WS_SHOWNORMAL);
                    SetForegroundWindow(runingProcesses[0].MainWindowHandle);
                }
                else
                {
                    string path = (string)sys.GetValue("InstallPath");
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    // With the default shell execute, the working directory is where the relative
                    // "AutoUpdate.exe" is looked up.
                    startInfo.WorkingDirectory = path;
                    startInfo.FileName = "AutoUpdate.exe";
                    Process.Start(startInfo);
                }
                sys.Close();
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {

            // Errors while releasing toasts or closing the service host are ignored, so
            // base.OnExit always runs.
            try
            {
                if (toastViewLogin != null)
                {
                    toastViewLogin.OnUnloaded();
                }

                if (toastViewMain != null)
                {
                    toastViewMain.OnUnloaded();
                }


                if (_serviceHost != null)
                {
                    _serviceHost.Close();
                }
            }
            catch (Exception)
            {
            }
            base.OnExit(e);
        }

        /// <summary>
        /// Hides the pop-up area of mainPage and resets currentPopWin. On a table page whose
        /// payment is not finished, it can reopen the pay control.
        /// </summary>
        public static void hidePopWin()
        {

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Page page = mainPage;
                if(page != null)
                {
                    ContentControl ccl = (ContentControl)page.FindName("ccl");
                    FrameworkElement stpContent = (FrameworkElement)page.FindName("stpContent");
                    if (stpContent != null)
                    {
                        stpContent.Visibility = Visibility.Hidden;
                    }
                    FrameworkElement stpBG = (FrameworkElement)page.FindName("stpBG");
                    if (stpBG != null)
                    {
                        stpBG.Visibility = Visibility.Hidden;
                    }
                    currentPopWin = new UserControl();
                    // ccl still holds the control that was just closed. If that control is not one
                    // of the five listed types and payment has not succeeded, the page's pay
                    // control is shown again, so the pay screen returns after any other dialog
                    // closes.
                    if (page is TablePage)
                    {
                        if (! ((TablePage)page).isPaySuccess)
                        {
                            if (!(ccl.Content is SelectProductControl) && !(ccl.Content is TablePayControl) && !(ccl.Content is TableItemControl) && !(ccl.Content is SystemSettingsControl) && !(ccl.Content is PrintSettingsControl))
                            {
                                showPopWin( ((TablePage)page).tablePayControl);
                            }
                            
                        }
                    }
                }
                
            }));
        }

        public static void showMainWin()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (mainWin == null)
                {
                    mainWin = new MainWin();
                }
                else
                {
                    ((MainWin)mainWin).reloadTitle();
                }
                // A fresh MainPage is created each time, and mainPage is repointed to it, so
                // pop-ups are shown on the new page.
                mainPage = new MainPage();
                ((MainWin)mainWin).frmMain.Navigate(mainPage);
                mainWin.Show();
                // Once this is the MainWindow, showToast uses the main-window toast model.
                Application.Current.MainWindow = mainWin;
            }));
        }
        /// <summary>
        /// Not dispatched. It must be called on the UI thread and only after showMainWin has
        /// created mainWin.
        /// </summary>
        public static void hideMainWin()
        {
            mainWin.Hide();
        }


        public  void StartWebSocketClient()
        {
        }


        /// <summary>
        /// Fetches account info and, in the callback, copies the seller name and the name of the
        /// saved store into R.RegisterInfo, then saves that record.
        /// </summary>
        public void reloadMyInfo()
        {
            HttpTaskService.getData(R.myinfo_url, (resp) =>
            {
                JObject result = resp.result;
                if (result.Property("seller") != null)
                {
                    JObject sellerInfo = (JObject)result["seller"];
                    if (sellerInfo.Property("name")!=null)
                    {
                        R.RegisterInfo["sellerName"] = sellerInfo["name"].ToString();
                    }
                }
                if (result.Property("$$storeList") != null)
                {
                    // The first list entry whose _id equals the saved storeId wins. If none match,
                    // storeName keeps its previous value.
                    string tempStoreId =(string) R.RegisterInfo["storeId"];
                    foreach (JObject store in result["$$storeList"])
                    {
                        if(store.Property("_id")!=null && store["_id"].ToString() == tempStoreId)
                        {
                            R.RegisterInfo["storeName"] = store["name"].ToString();
                            break;
                        }
                    }
                }
                // The record is written back even if neither field changed.
                BaseDAO.update(BaseDAO.REGISTER_INFO, R.RegisterInfo);
            }, null);
        }


        /// <summary>
        /// Puts the control into mainPage's ccl host and shows the backdrop and content panels. A
        /// null control does nothing.
        /// </summary>
        public static void showPopWin(UserControl control)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (control == null) return;
                Page mPage = mainPage;
                ContentControl ccl = (ContentControl)mPage.FindName("ccl");
                ccl.Content = control;
                // Tag stores the host page, so the control can reach the page that contains it.
                control.Tag = mPage;
                StackPanel bg = (StackPanel)mPage.FindName("stpBG");
                // Both panels are reset to a span of one cell before they are shown.
                Grid.SetColumnSpan(bg, 1);
                Grid.SetRowSpan(bg, 1);
                StackPanel popup = (StackPanel)mPage.FindName("stpContent");
                Grid.SetColumnSpan(popup, 1);
                Grid.SetRowSpan(popup, 1);
                bg.Visibility = Visibility.Visible;
                popup.Visibility = Visibility.Visible;
                currentPopWin = control;
            }));
        }

        /// <summary>
        /// Returns false when the on-screen keyboard setting is empty or "false", so the caller can
        /// fall back to normal input. It returns true whenever the keypad was shown, even if the
        /// user cancelled it.
        /// </summary>
        public static bool showKeypad(TextBox sender)
        {
            string keyboard = AppSettingsUtils.Get("keyboard");
            if (string.IsNullOrEmpty(keyboard)|| keyboard == "false")
            {
                return false;
            }
            Keypad key = new Keypad(Application.Current.MainWindow);
            key.Height = Application.Current.MainWindow.ActualHeight;
            key.Width = Application.Current.MainWindow.ActualWidth;
            // A value of "0" is not passed in, so the keypad starts without the default zero.
            if(sender.Text != "0")
            {
                key.Result = sender.Text;
            }
            // ShowDialog blocks until the keypad closes. The text is changed only when the dialog
            // returns true.
            bool? result = key.ShowDialog();
            if (result == true)
            {
                sender.Text = key.Result;
            }
            return true;
        }

        /// <summary>
        /// Same flow as the TextBox overload, but it reports nothing back to the caller.
        /// </summary>
        public static void showKeypad(ComboBox sender)
        {
            string keyboard = AppSettingsUtils.Get("keyboard");
            if (string.IsNullOrEmpty(keyboard) || keyboard == "false") return;
            Keypad key = new Keypad(Application.Current.MainWindow);
            key.Height = Application.Current.MainWindow.ActualHeight;
            key.Width = Application.Current.MainWindow.ActualWidth;
            if (sender.Text != "0")
            {
                key.Result = sender.Text;
            }
            bool? result = key.ShowDialog();
            if (result == true)
            {
                sender.Text = key.Result;
            }
        }

        /// <summary>
        /// Has the event-handler signature and passes straight through to
        /// UploadDataService.StartUploadData.
        /// </summary>
        void uploadDataTask(object sender, EventArgs e)
        {
            UploadDataService.StartUploadData();
        }

        void heartbeatProcess(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 检查是否存在已打开的程序
        /// </summary>
        /// <returns></returns>
        private bool CheckReplacateOpen()
        {
            // The result includes this process, so a count above one means another copy is
            // running.
            Process[] runingProcesses = Process.GetProcessesByName("lanrinia");

            if (runingProcesses.Length > 1)
            {
                //存在程序子进程并将其激活
                // The list is in no set order, so the copy brought to the front is one that is not
                // this process.
                Process other = Array.Find(runingProcesses, p => p.Id != Process.GetCurrentProcess().Id);
                ShowWindowAsync(other.MainWindowHandle, WS_SHOWNORMAL);
                SetForegroundWindow(other.MainWindowHandle);
                //关闭该程序
                Application.Current.Shutdown();
                // Environment.Exit ends the process at once, so OnStartup never goes on to
                // initialization.
                Environment.Exit(0);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// The order matters. First the single-instance check, then the optional update, then the
        /// domain exception handler, then the database. Background tasks, settings and the network
        /// services start only after the database has opened.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.ControlAppDomain)]
        protected override void OnStartup(StartupEventArgs e)
        {


            //检查是否存在已打开的程序
            if (CheckReplacateOpen())
                return;
            string autoUpdateStr = AppSettingsUtils.Get("autoUpdate");
            // The update runs only when the setting is exactly "true" and the program was started
            // with no command-line arguments. If doUpdate returns true, the process exits.
            if(autoUpdateStr == "true" && e.Args.Length == 0)
            {
                bool autoUpdateStatus = AutoUpdateStart.doUpdate(e.Args);
                if (autoUpdateStatus)
                {
                    Application.Current.Shutdown();
                    Environment.Exit(0);
                    return;
                }
            }
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Exceptions thrown before this point reach only the dispatcher handler.
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            try
            {
                Common.SQLiteConn.GetInstance().initDB();

            }
            catch (Exception ex)
            {
                MessageBox.Show("连接本地数据库出错，请联系管理员", "错误");
                MessageBox.Show(ex.Message, "错误信息");
                MessageBox.Show(ex.StackTrace, "错误堆栈");
                // If database initialization fails, three message boxes are shown and the
                // application shuts down before any task or service starts.
                Application.Current.Shutdown();
                return;
            }

            BackgroundTask.StartAllTask();
            
            loadSystemConfig();
            // Both services listen on all network interfaces.
            StartApiService();
            StartTcpServer();
            base.OnStartup(e);
        }

        private void StartTcpServer()
        {
            tcpServer = new MyTcpServer("0.0.0.0", 8005);
        }

        private void StartApiService()
        {
            try
            {
                RestService myService = new RestService();
                // Passing an instance makes this one RestService object serve every request.
                _serviceHost = new WebServiceHost(myService, new Uri("http://0.0.0.0:8000/api"));
                _serviceHost.Open();
            }catch(Exception e)
            {
                // A failure only shows a message. Startup goes on without the HTTP API.
                MessageBox.Show("http服务启动失败，请重试" + e.Message);
            }
        }

        void loadSystemConfig()
        {

            // A missing setting means the default theme. Otherwise Boolean.Parse accepts "true" or
            // "false" in any letter case and throws a FormatException for any other text.
            string theme = AppSettingsUtils.Get("theme");
            if (string.IsNullOrEmpty(theme))
            {
                R.isDefaultTheme = true;
            }
            else
            {
                R.isDefaultTheme = Boolean.Parse(theme);
            }
            SystemSettingsControl.setTheme();

            string isTable = AppSettingsUtils.Get("isTable");
            // A missing isTable setting means non-table mode. The same parsing rules apply.
            if (string.IsNullOrEmpty(isTable))
            {
                R.isTable = false;
            }
            else
            {
                R.isTable = Boolean.Parse(isTable);
            }
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception)
            {
                showToast("出现系统错误，请联系管理员。" + Environment.NewLine + ((Exception)e.ExceptionObject).StackTrace);
                FileWrite.writeLog(((Exception)e.ExceptionObject).StackTrace.ToString());
            }
            else
            {
                showToast("出现系统错误，请联系管理员。" + Environment.NewLine + e.ToString());
            }
            // The event args are also logged, so an Exception object produces two log entries.
            FileWrite.writeLog(e.ToString());
        }

        /// <summary>
        /// Calls updateStatus on mainPage by name through reflection, so any page type with that
        /// method responds. It does nothing before showMainWin has set mainPage.
        /// </summary>
        public static  void notificationStatusChange()
        {
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (App.mainPage != null)
                {
                    ReflectionUtils.invokeMethod(App.mainPage, "updateStatus", null);
                }
            }));
        }

        public static string getVersion()
        {
            return " v-" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
