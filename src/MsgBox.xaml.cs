/*
 * Shows a modal message window with an optional icon and one or two buttons, and runs caller
 * callbacks when a button is clicked. Callers use the static Show helpers, which build the window
 * on the application dispatcher, attach the callbacks, set an owner and block in ShowDialog until
 * it closes. When the window loads, setContentInfo applies the stored message, title, icon and
 * button layout, and stores the window in each button's Tag. The click handlers read that Tag to
 * close the window, so they rely on setContentInfo having run first.
 */
using System;
using System.Windows;

namespace lanrinia
{
    /// <summary>
    /// MsgBox.xaml 的交互逻辑
    /// </summary>
    public partial class MsgBox : Window
    {
        /// <summary>
        /// Leaves _title null, so the title is shown empty and gets the wider margin.
        /// </summary>
        public MsgBox(string msg, MessageIconType icon, MessageButtonType type)
        {
            this.InitializeComponent();
            this._msg = msg;
            this._icon = icon;
            this._type = type;
        }

        public MsgBox(string msg, string title, MessageIconType icon, MessageButtonType type)
        {
            this.InitializeComponent();
            this._msg = msg;
            this._icon = icon;
            this._type = type;
            this._title = title;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled before the callback runs, so a repeated click cannot start
            // a second callback or a second Close.
            btnDone.IsEnabled = false;
            btnCancel.IsEnabled = false;
            if (this.cancelEvent != null)
            {
                this.cancelEvent();
            }
            ((Window)btnCancel.Tag).Close();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends to whatever title the XAML gives the window, so the version follows the base
            // caption.
            this.Title += App.getVersion();
            setContentInfo();
        }

        private void setContentInfo()
        {
            txtMsg.Text = this._msg;
            // A null or empty title gets a uniform 10 margin in place of the XAML one.
            if(string.IsNullOrEmpty(this._title))
            {
                txtTitle.Margin = new Thickness(10);
            }
            txtTitle.Text = _title == null ? string.Empty : _title;
            // Icon values with no branch here leave the image set by the XAML.
            if (_icon == MessageIconType.SUCCESS)
            {
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/success.png", UriKind.Relative));
            }
            else if (_icon == MessageIconType.FAIL)
            {
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/fail.png", UriKind.Relative));
            }
            else if (_icon == MessageIconType.QUESTION)
            {
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/question.png", UriKind.Relative));
            }
            else if (_icon == MessageIconType.WARING)
            {
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/waring.png", UriKind.Relative));
            } else if (_icon == MessageIconType.SCAN_CODE)
            {
                imgIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/read_card.png", UriKind.Relative));
            }
            else if(_icon == MessageIconType.NONE)
            {
                imgIcon.Visibility = Visibility.Hidden;
            }

            // DONE shows only the confirm button, OK_CANCEL shows both, and CANCEL shows only the
            // cancel button with its margin cleared; focus goes to the visible default button so
            // Enter activates it.
            if(_type == MessageButtonType.DONE)
            {
                btnCancel.Visibility = Visibility.Hidden;
                btnDone.Content = "确 定";
                btnDone.Focus();
            }
            else if(_type == MessageButtonType.OK_CANCEL)
            {
                btnDone.Content = "确 定";
                btnCancel.Content = "取 消";
                btnDone.Focus();
            }
            else if(_type == MessageButtonType.CANCEL)
            {
                btnDone.Visibility = Visibility.Hidden;
                btnCancel.Content = "取 消";
                btnCancel.Margin = new Thickness(0);
                btnCancel.Focus();
            }
            // The click handlers cast these Tags to Window, so they must be set before any click.
            this.btnDone.Tag = this;
            this.btnCancel.Tag = this;
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            btnDone.IsEnabled = false;
            btnCancel.IsEnabled = false;
            if (this.doneEvent != null)
            {
                this.doneEvent();
            }
            ((Window)btnDone.Tag).Close();
            //event传递到Window就完成了,不会再往下传递
            e.Handled = true;
        }
        /// <summary>
        /// 显示警告弹出层
        /// </summary>
        /// <param name="msg">提示信息</param>
        /// <param name="title">标题栏</param>
        /// <param name="doneEvent">确定回调方法</param>
        /// <param name="cancelEvent">取消回调方法</param>
        /// <param name="owner">在哪个Window显示 可为null</param>
        public static void ShowWaring(string msg, string title = "提示", ClickEvent doneEvent = null, ClickEvent cancelEvent = null,Window owner = null)
        {
            // Always uses the warning icon and a single confirm button; with no title given it
            // uses the default "提示".
            MsgBox.Show(msg, title, MessageIconType.WARING, MessageButtonType.DONE, doneEvent, cancelEvent, owner);
        }

        public static void ShowSuccess(string msg, string title, ClickEvent doneEvent = null, ClickEvent cancelEvent = null, Window owner = null)
        {
            MsgBox.Show(msg, title, MessageIconType.SUCCESS, MessageButtonType.DONE, doneEvent, cancelEvent, owner);
        }
        public static void ShowError(string msg, string title, ClickEvent doneEvent = null, ClickEvent cancelEvent = null, Window owner = null)
        {
            MsgBox.Show(msg, title, MessageIconType.FAIL, MessageButtonType.DONE, doneEvent, cancelEvent, owner);
        }
        public static void ShowNone(string msg, string title, ClickEvent doneEvent = null, ClickEvent cancelEvent = null, Window owner = null)
        {
            MsgBox.Show(msg, title, MessageIconType.NONE, MessageButtonType.DONE, doneEvent, cancelEvent, owner);
        }
        /// <summary>
        /// Other types reach the window only if the caller passes them here, for example OK_CANCEL
        /// with a QUESTION icon for a confirmation.
        /// </summary>
        public static void Show(string msg,string title,MessageIconType icon = MessageIconType.WARING, MessageButtonType type = MessageButtonType.DONE, ClickEvent doneEvent = null, 
            ClickEvent cancelEvent = null, Window owner = null)
        {
            // Dispatcher.Invoke lets this be called from any thread; the caller waits until the
            // dialog is closed, since ShowDialog blocks inside the delegate.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // With no owner given, the window is owned by App.mainWin.
                    if (owner == null)
                    {
                        owner = App.mainWin;
                    }
                    MsgBox bx = new MsgBox(msg,title, icon, type);
                    // Adding a null delegate leaves the field null, which the click handlers check
                    // before calling.
                    bx.doneEvent += doneEvent;
                    bx.cancelEvent += cancelEvent;
                    bx.Owner = owner;
                    bx.ShowDialog();
                    return;
                }
                catch (Exception)
                {
                    return;
                }
            });

        }

        private void Window_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape closes the window without calling cancelEvent or doneEvent.
            if(e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Parameterless callbacks; doneEvent runs on the confirm button and cancelEvent on the
        /// cancel button, each just before the window closes.
        /// </summary>
        public ClickEvent doneEvent;
        public ClickEvent cancelEvent;
        public string _msg;
        public MessageIconType _icon;
        public MessageButtonType _type;
        public string _title;
    }
}
