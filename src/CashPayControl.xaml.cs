/*
 * Cash-payment popup: it shows the amount due, takes the tendered amount through a filtered text
 * box, and recomputes the change whenever the text changes. On confirm it either creates the order
 * at once on the page held in App.mainPage, or, when the member has a positive useScore, first
 * posts the order to an online endpoint and creates it only after the server reports success.
 * isPaying and the disabled buttons keep Enter, the keypad and clicks from submitting twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Newtonsoft.Json.Linq;

namespace lanrinia
{
	/// <summary>
	/// CashPayControl.xaml 的交互逻辑
	/// </summary>
	public partial class CashPayControl:UserControl
	{
		/// <summary>
		/// Set by the caller before confirming; it is read with decimal.Parse, so text that is not
		/// a number throws.
		/// </summary>
		public string receivablePrice;
		private bool isPaying = false;
		public CashPayControl()
		{
			InitializeComponent();
		}

		public void closePage()
		{
			App.hidePopWin();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			closePage();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			btnDone.Content = "确 定";
			btnCancel.Content = "取 消";
			inputPrice.Focus();
			txtReceivablePrice.Text = receivablePrice;
			// The field starts at "0" with everything selected, so the first typed digit replaces
			// it; the TextChanged this fires shows a change of minus the amount due, e.g. -25 for
			// 25.
			inputPrice.Text = "0";
			inputPrice.SelectAll();
		}

		private void btnDone_Click(object sender, RoutedEventArgs e)
		{
			if(inputPrice.Text == "")
			{
				SpeakerUtils.Speak("请输入金额!");
				App.showToast("请输入金额!");
				return;
			}
			// isPaying stops Enter and the keypad from starting another payment. It is cleared
			// when the amount is short or the payment fails.
			isPaying = true;
			decimal price = -1;
			// If parsing fails TryParse leaves price at 0, so unreadable text is rejected by the
			// check below unless the amount due is 0 or less.
			decimal.TryParse(inputPrice.Text,out price);
			decimal receiveablePrice = decimal.Parse(receivablePrice);
			// Amount due 25: an input of 20 stops here, 25 or 30 goes on.
			if(price < receiveablePrice)
			{
				isPaying = false;
				App.showToast("输入的金额不正确");
				return;
			}
			int useScore = 0;
			if(R.member != null)
			{
				if(R.member.ContainsKey("useScore"))
				{
					useScore = (int)R.member["useScore"];
				}
			}
			// A positive useScore sends the payment through the server first; otherwise the order
			// is created locally.
			if(useScore > 0)
			{
				//双系统联合支付
				doOnlinePay(useScore);
			}
			else
			{
				doLocalPay();
			}
		}




		private void doLocalPay()
		{
			try
			{
				if(inputPrice.Text != "" && inputPrice.Text != ".")
				{
					btnDone.IsEnabled = false;
					btnCancel.IsEnabled = false;
					if(App.mainPage is MainPage)
					{
						MainPage mp = (MainPage)App.mainPage;
						// The change already computed by setChangePrice is copied into the page's
						// pay panel.
						mp.CreateOrder(decimal.Parse(inputPrice.Text), false);
						mp.ctlPay.txtCollect.Text = inputPrice.Text;
						mp.ctlPay.txtChange.Text = txtChangePrice.Text;
					}
					else if(App.mainPage is TablePage)
					{
						TablePage tp = (TablePage)App.mainPage;
						tp.CreateOrder(decimal.Parse(inputPrice.Text), decimal.Parse(txtChangePrice.Text), false);
						tp.tablePayControl.ctlPay.txtCollect.Text = inputPrice.Text;
						tp.tablePayControl.ctlPay.txtChange.Text = txtChangePrice.Text;
					}
					else if(App.mainPage is PutAccountPage)
					{
						// This branch takes the page from this.Tag rather than App.mainPage, so
						// the caller has to set Tag.
						PutAccountPage pp = (PutAccountPage)this.Tag;
						pp.CreateOrder(decimal.Parse(inputPrice.Text));
					}
					btnCancel.IsEnabled = true;
					btnDone.IsEnabled = true;
				}
				else
				{
					SpeakerUtils.Speak("请输入金额!");
					App.showToast("请输入金额!");
				}
			}
			catch(Exception excption)
			{
				// Any exception restores both buttons and clears isPaying so the cashier can
				// retry.
				FileWrite.writeLog(excption.StackTrace.ToString());
				btnCancel.IsEnabled = true;
				btnDone.IsEnabled = true;
				isPaying = false;
				App.showToast("支付失败，请重试!");
			}
		}

		private void doOnlinePay(int useScore)
		{
			// The shared R.orderInfo is filled in place; memberId is "-1" when there is no member.
			R.orderInfo["type"] = R.ORDER_TYPE_PRODUCT;
			R.orderInfo["sellerId"] = R.RegisterInfo["sellerId"].ToString();
			R.orderInfo["totalFee"] = decimal.Parse(receivablePrice);
			R.orderInfo["storeId"] = R.RegisterInfo["storeId"].ToString();
			R.orderInfo["offlineSessionId"] = R.offlineSession["_id"].ToString();
			if(R.member != null)
			{
				R.orderInfo["memberId"] = R.member["_id"].ToString();
			}
			else
			{
				R.orderInfo["memberId"] = "-1";
			}
			var orderItems = (List<Dictionary<string,object>>) R.orderInfo["orderItems"];
			var jo = JObject.FromObject(R.orderInfo);
			// Only the JSON copy gets the rebuilt item list; R.orderInfo keeps the original items.
			jo["orderItems"] = JArray.FromObject(UploadDataService.reBuildItems(orderItems));
			// Table orders go to their own URL and are sent already marked as ended.
			bool isTableOrder = (bool)R.orderInfo["isTableOrder"];
			string pushUrl = R.online_pay_url;
			if(isTableOrder)
			{
				pushUrl = R.online_pay_table_url;
				jo["orderStatus"] = OrderStatus.ORDER_TYPE_END;
			}
			// Both buttons stay disabled while the request is pending, so it cannot be posted twice.
			btnDone.IsEnabled = false;
			btnCancel.IsEnabled = false;
			Common.HttpTaskService.postData(pushUrl, jo, Common.HttpVerb.POST,
				(Common.Response resp) =>
				{
					// The callback works on WPF controls, so the work is moved onto the control's
					// dispatcher thread.
					this.Dispatcher.Invoke((Action)(delegate()
								{
									bool isSuccess = false;
									// A reply without isSuccess counts as a failure.
									if(resp.result.Property("isSuccess") != null)
									{
										isSuccess = (bool)resp.result["isSuccess"];
									}
									if(isSuccess)
									{
										decimal inputPriceVal = decimal.Parse(inputPrice.Text);
										if(App.mainPage is MainPage)
										{
											MainPage mp = (MainPage)App.mainPage;
											mp.CreateOrder(inputPriceVal, true);
										}
										else if(App.mainPage is TablePage)
										{
											TablePage tp = (TablePage)App.mainPage;
											decimal receiveablePrice = decimal.Parse(receivablePrice);
											// Change is tendered minus due, e.g. 30 − 25 gives 5.
											tp.CreateOrder(inputPriceVal, inputPriceVal - receiveablePrice, true);
										}
										else if(App.mainPage is PutAccountPage)
										{
											PutAccountPage pp = (PutAccountPage)this.Tag;
											pp.CreateOrder(inputPriceVal);
										}
										// The popup closes only after a successful payment;
										// failures keep it open for retry.
										closePage();
									}
									else
									{
										btnDone.IsEnabled = true;
										btnCancel.IsEnabled = true;
										isPaying = false;
										SpeakerUtils.Speak("支付失败，请重试");
										App.showToast("支付失败，请重试!");
									}
							}));
				},
				(System.Net.HttpStatusCode status, string msg) =>
				{
					this.Dispatcher.Invoke((Action)(delegate()
								{
									btnDone.IsEnabled = true;
									btnCancel.IsEnabled = true;
									isPaying = false;
									SpeakerUtils.Speak(msg);
									App.showToast(msg);
							}));
				});
		}

		private void inputPrice_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Only digits, one period, Backspace, Delete and the arrow keys get through; every
			// other key is swallowed.
			TextBox curText = (TextBox)sender;
			bool isOk = false;
			if((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
				e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Left)
			{
				isOk = true;
			}
			if(e.Key == Key.Right)
			{
				isOk = true;
			}
			if(e.Key == Key.OemPeriod || e.Key == Key.Decimal)
			{
				// A period is refused in an empty box or one that already has a period.
				if(curText.Text == "" || curText.Text.Contains("."))
				{
					e.Handled = true;
					return;
				}
				else
				{
					isOk = true;
				}
			}
			if((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
			{
				if(curText.Text.Contains("."))
				{
					// Once one decimal digit exists, digits typed at the end are blocked: for
					// "12.5", a caret at 4, or at 3 with no selection, is refused, while "12."
					// still takes its first decimal digit.
					if(curText.Text.Split(new char[] { '.' })[1].Length > 0)
					{
						if(curText.SelectionStart == curText.Text.Length ||
						(curText.SelectionStart == curText.Text.Length - 1 && curText.SelectionLength == 0))
						{
							e.Handled = true;
							return;
						}
					}
				}
			
			}
			// With Shift held, the top-row digits and the period key type symbols.
			if((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && ((e.Key >= Key.D0 && e.Key <= Key.D9) || e.Key == Key.OemPeriod))
			{
				isOk = false;
			}
			e.Handled = !isOk;
		}

		private void inputPrice_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter submits only with text present, Done enabled and no payment in progress.
			if(e.Key == Key.Enter)
			{
				if(inputPrice.Text != "" && btnDone.IsEnabled)
				{
					if(!isPaying)
					{
						btnDone_Click(null, null);
					}
				}
			}
		}

		private void setChangePrice()
		{
			if(inputPrice.Text != "" && inputPrice.Text != ".")
			{
				decimal price = decimal.Parse(inputPrice.Text);
				// Change is tendered minus due: 30 and 25 give "5", and a short amount gives a
				// negative number.
				txtChangePrice.Text = (price - decimal.Parse(receivablePrice)).ToString();
			}
			else
			{
				txtChangePrice.Text = "0";
			}
			//如果输入框只有一个小数点,那么将小数点去掉
			if(inputPrice.Text == ".")
			{
				// Clearing the text fires TextChanged again, which sets the change to "0".
				inputPrice.Text = "";
			}
		}

		private void inputPrice_TextChanged(object sender, TextChangedEventArgs e)
		{
			setChangePrice();
		}

		private void inputPrice_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Only when App.showKeypad returns true is the amount submitted straight away, under
			// the same guards as Enter.
			if(!App.showKeypad(((TextBox)sender)))
			{
				return;
			}
			if(inputPrice.Text != "" && btnDone.IsEnabled)
			{
				if(!isPaying)
				{
					btnDone_Click(null, null);
				}
			}
		}
	}
}
