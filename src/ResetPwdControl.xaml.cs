/*
 * Runs the change-password popup for the member in R.member. btnSend requests an SMS code and
 * starts a one-second countdown that keeps sending disabled. btnNext checks the code and a
 * six-digit numeric password, then posts them. UserControl_Loaded must run first, because it fills
 * the phone box and attaches the timer's Tick handler. A successful change sets isSetPwd on the
 * member control of the page held in Tag, then closes the popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Common;
using lanrinia.DAO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace lanrinia
{
    /// <summary>
    /// ResetPwdControl.xaml 的交互逻辑
    /// </summary>
    public partial class ResetPwdControl : UserControl
    {
        /// <summary>
        /// A WinForms timer, whose Tick is raised through the message loop of the thread that
        /// created it, so sendCountDown can update btnSend directly. Its interval and handler are
        /// set in UserControl_Loaded.
        /// </summary>
        private System.Windows.Forms.Timer countDownTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Seconds left before another code may be requested; resetCountDown puts it back to 20.
        /// </summary>
        private int countDown = 20;

        public ResetPwdControl()
        {
            InitializeComponent();
        }

        public void closePage()
        {
            App.hidePopWin();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.closePage();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure: all three boxes filled, password
            // exactly six characters, all of them ASCII digits, and the confirmation matching. For
            // example, 12a456 passes the length check but fails the digit check.
            if (txtCode.Text == "" || txtPwd.Text == "" || txtConfirmPwd.Text == "")
            {
                App.showToast("请输入验证码或密码");
                return;
            }
            if (txtPwd.Text.Length != 6)
            {
                App.showToast("密码请输入6位数字");
                return;
            }
            if (!txtPwd.Text.All(c => c >= '0' && c <= '9'))
            {
                App.showToast("密码请输入6位数字");
                return;
            }
            if (txtPwd.Text != txtConfirmPwd.Text)
            {
                App.showToast("两次输入的密码不一致");
                return;
            }


            // Both buttons stay disabled while the request is pending. Only the failure path
            // enables them again, because success closes the page.
            btnNext.IsEnabled = false;
            btnSend.IsEnabled = false;
            JObject requestJson = new JObject();
            requestJson["memberId"] = R.member["_id"].ToString();
            requestJson["password"] = txtPwd.Text;
            requestJson["phone"] = txtPhone.Text;
            requestJson["smsCode"] = txtCode.Text;
            requestJson["smsCodeType"] = "change_password"; //修改密码 
            HttpTaskService.postData(R.set_password_url, requestJson, HttpVerb.POST,
                delegate (Response r)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        SpeakerUtils.SpeakAsync("密码设置成功");
                        MsgBox.Show("密码设置成功", "提示", MessageIconType.SUCCESS, MessageButtonType.DONE);
                        // Tag must hold the opening TablePage or MainPage. Any other type fails
                        // the MainPage cast with an InvalidCastException, and a null Tag ends in a
                        // NullReferenceException.
                        if (Tag is TablePage)
                            ((TablePage)Tag).tablePayControl.ctlMember.isSetPwd = true;
                        else
                        {
                            var myParent = (MainPage)Tag;
                            myParent.ctlMember.isSetPwd = true;
                        }
                        closePage();
                    }));
                },
                delegate (System.Net.HttpStatusCode status, string msg)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                        {

                            SpeakerUtils.SpeakAsync(msg);
                            App.showToast("密码设置失败," + msg);
                            btnNext.IsEnabled = true;
                            btnSend.IsEnabled = true;
                        }));
                    }));
                }
            );

        }

        private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtCode.Focus();
            txtCode.SelectAll();
            // The phone comes from the member's login name, not from typing; both request bodies
            // read it back from txtPhone.
            txtPhone.Text = (string)R.member["loginName"];
            countDownTimer.Interval = 1000;
            // Tick is attached here, so sendCountDown only runs after the control has been through
            // Loaded.
            countDownTimer.Tick += sendCountDown;

            // The password boxes are plain TextBoxes. A thick strike-through pen with zero-length,
            // round-capped dashes draws a row of black dots across the text line, covering the
            // typed digits.
            txtPwd.TextDecorations = new TextDecorationCollection(new[] {
                new TextDecoration(TextDecorationLocation.Strikethrough, new Pen(Brushes.Black, 10)
                {
                    DashCap = PenLineCap.Round,
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    DashStyle = new DashStyle(new double[] { 0, 1.2 }, 0.6)
                }, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.Pixel )});
            txtConfirmPwd.TextDecorations = new TextDecorationCollection(new[] {
                new TextDecoration(TextDecorationLocation.Strikethrough, new Pen(Brushes.Black, 10)
                {
                    DashCap = PenLineCap.Round,
                    StartLineCap = PenLineCap.Round,
                    EndLineCap = PenLineCap.Round,
                    DashStyle = new DashStyle(new double[] { 0, 1.2 }, 0.6)
                }, 0, TextDecorationUnit.FontRecommended, TextDecorationUnit.Pixel )});
        }

        /// <summary>
        /// Each one-second tick shows the current value, then decrements it. Starting at 20, the
        /// button reads 20 down to 1 over twenty ticks. The twenty-first tick sees 0 and calls
        /// resetCountDown, so sending is re-enabled about 21 seconds after the click.
        /// </summary>
        private void sendCountDown(object sender, EventArgs e)
        {
            if (countDown == 0)
            {
                resetCountDown();
                return;
            }
            btnSend.Content = countDown + "秒后可重新发送";
            countDown--;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            btnSend.IsEnabled = false;
            // The countdown starts before the request goes out. A failure reply stops it early
            // through resetCountDown, so a new code can be requested at once.
            countDownTimer.Start();
            JObject requestJson = new JObject();
            requestJson["phone"] = txtPhone.Text;
            requestJson["type"] = "change_password";
            requestJson["c"] = genSignCode();
            HttpTaskService.postData(R.get_check_code_url, requestJson, HttpVerb.POST,
                delegate (Response r)
                {
                    SpeakerUtils.SpeakAsync("验证码已发送");
                    App.showToast("验证码已发送,请注意查收!");
                },
                delegate (System.Net.HttpStatusCode status, string msg)
                {
                    this.Dispatcher.Invoke((Action)(() =>
                    {
                        App.showToast(msg);
                        resetCountDown();
                    }));
                }
            );
        }

        /// <summary>
        /// Concatenates, as decimal text, currTime modulo 5, 7 and 9, then currTime itself, then
        /// the current second modulo 5, 7 and 9. With currTime 100 and second 13 the parts are 0,
        /// 2, 1, 100, 3, 6, 4, giving 021100364.
        /// </summary>
        private string genSignCode()
        {
            var now = DateTime.Now;
            long currTime = DateUtils.ConvertDataTimeLong(now);
            int second = now.Second;
            return (currTime % 5) + "" + (currTime % 7) + "" + (currTime % 9) + ""
                + currTime + "" + (second % 5) + "" + (second % 7) + "" + (second % 9) + "";
        }

        /// <summary>
        /// Shared by the last countdown tick and the send failure path. It stops the timer and sets
        /// countDown back to 20, so the next click starts a fresh count.
        /// </summary>
        private void resetCountDown()
        {
            btnSend.Content = "发送验证码";
            btnSend.IsEnabled = true;
            countDown = 20;
            countDownTimer.Stop();
        }

        /// <summary>
        /// Each input box opens the on-screen keypad for itself on mouse-up.
        /// </summary>
        private void txtCode_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad((TextBox)sender);
        }

        private void txtPwd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad((TextBox)sender);
        }

        private void txtConfirmPwd_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            App.showKeypad((TextBox)sender);
        }
    }
}
