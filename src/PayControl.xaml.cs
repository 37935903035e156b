/*
 * Totals the current order for a checkout panel, applies the member discount and loyalty-point
 * deduction, lets the cashier round the amount down step by step, and opens a pop-up for the
 * chosen payment method. RefreshSummary reads the order lines from a static "dt" table on the
 * current main page. In union checkout on a TablePage it hands off to RefreshUnionPaySummary,
 * which sums the joined tables' stored orders instead. Both refresh methods end by writing the
 * receivable into txtInputReceiveAmount and resetting the rounding state. Shared state lives in
 * the static R: the member map's "isScoreDeduction" flag is toggled by btnScoreDeduction_Click,
 * and the refreshes turn it into "useScore" and "useScoreMoney".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using lanrinia.DAO;
using Common;

namespace lanrinia{
public partial class PayControl:UserControl{
/// <summary>
/// Holds the last chosen PayType constant, which is copied into R.orderInfo["payType"] before a
/// payment pop-up opens.
/// </summary>
public int currentPayType=0;
/// <summary>
/// Amount reached by repeated rounding presses; 0 means the next press starts again from the billed
/// amount, and every summary refresh sets it back to 0.
/// </summary>
private decimal receiveAmount=0;
/// <summary>
/// Current rounding step (10, 100, 1000, ...); set to 10 by each summary refresh and by the
/// wrap-around in getReceiveAmount.
/// </summary>
private decimal molingPostistion;
public Button selectPayTypeBtn;
public OperationControl operationControl;
public MemberControl memberControl;
/// <summary>
/// Set when account pay is pressed without a member, just before the member button click is raised.
/// </summary>
public Boolean isClickAccount = false;
public PayControl(){this.InitializeComponent();}
/// <summary>
/// Cash is accepted at any amount, but the other methods refuse an amount that is 0 or fails to
/// parse, because TryParse leaves _price at 0.
/// </summary>
private void pay_MouseLeftButtonDown(object sender,RoutedEventArgs e){
Button b=(Button)sender;
// Only one button stays highlighted: the previous one goes back to opacity 0 and the pressed one
// gets a faint red overlay.
if(selectPayTypeBtn!=null&&b!=selectPayTypeBtn){selectPayTypeBtn.Opacity=0;}
b.Background=Brushes.Red;
b.Opacity = 0.15;
selectPayTypeBtn=b;
// The order lines are read by reflection from a static field named "dt" on whatever page type is
// current, so any page that declares it works here.
DataTable dt=(DataTable)ReflectionUtils.getStaticFieldValue(App.mainPage.GetType(),"dt");
if(dt.Rows.Count==0){App.showToast("请先选择商品");return;}
SpeakerUtils.SpeakAsync("您需要支付"+txtInputReceiveAmount.Text+"元");
if(b.Name=="btnCash"){
//支付方式为现金
currentPayType=PayType.PAY_TYPE_GET_CASH;
CashPayControl cashPayControl=new CashPayControl();
cashPayControl.receivablePrice=this.txtInputReceiveAmount.Text;
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
App.showPopWin(cashPayControl);
}else{
decimal _price=0;
decimal.TryParse(txtInputReceiveAmount.Text,out _price);
if(_price==0){App.showToast("支付金额必须大于0,否则请使用现金支付方式。");return;}
if(b.Name=="btnPos"){
SpeakerUtils.SpeakAsync("请提供您的银行卡");
currentPayType=PayType.PAY_TYPE_POS;
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
PosPayControl posPayControl=new PosPayControl();
posPayControl.receivablePrice=this.txtInputReceiveAmount.Text;
App.showPopWin(posPayControl);
}else if(b.Name=="btnAccount"){
// With no member chosen, the member button on the operation control is clicked in code so one can
// be picked; account pay does not open on this press.
if(R.member==null){isClickAccount = true;ViewUtils.raiseClickEvent(this.operationControl.btnMember);return;}
else{showAccountPay();}
}else if(b.Name=="btnWechat"){
//微信
currentPayType=PayType.PAY_TYPE_WECHAT;
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
OnlinePayControl onlinePayControl=new OnlinePayControl();
onlinePayControl.payType=currentPayType;
onlinePayControl.receivablePrice=this.txtInputReceiveAmount.Text;
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
else if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
App.showPopWin(onlinePayControl);
}else if(b.Name=="btnAlipay"){
currentPayType=PayType.PAY_TYPE_ALIPAY;
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
//支付宝
OnlinePayControl onlinePayControl=new OnlinePayControl();
onlinePayControl.payType=currentPayType;
onlinePayControl.receivablePrice=this.txtInputReceiveAmount.Text;
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
else if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
App.showPopWin(onlinePayControl);
}else if(b.Name=="btnQQ"){
currentPayType=PayType.PAY_TYPE_SAOBEI_QPAY;
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
//QQ
OnlinePayControl onlinePayControl=new OnlinePayControl();
onlinePayControl.payType=currentPayType;
onlinePayControl.receivablePrice=this.txtInputReceiveAmount.Text;
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
else if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
App.showPopWin(onlinePayControl);
}
}
}
public void ClearSeller(){R.sellerUser=null;}
private void btnMoLing_Click(object sender,RoutedEventArgs e){
// The first press starts from the billed amount; later presses keep rounding the previous result.
if(receiveAmount==0){receiveAmount=decimal.Parse(txtReceiveAmount.Text);}
receiveAmount=getReceiveAmount(receiveAmount);
this.txtInputReceiveAmount.Text=receiveAmount.ToString();
}
/// <summary>
/// Example: 123.4 becomes 123 (fraction dropped), then 120 (step 10, step becomes 100), then 100
/// (step becomes 1000). Next, floor(100/1000)*1000 is 0, so the step resets to 10 and the billed
/// amount is returned, starting the cycle again. Amounts under 1 are never changed.
/// </summary>
private decimal getReceiveAmount(decimal receiveAmount){
if(receiveAmount<1m){return receiveAmount;}
bool hasFraction=(receiveAmount%1m)>0m;
if(hasFraction){return System.Math.Floor(receiveAmount);}
decimal floored=System.Math.Floor(receiveAmount/this.molingPostistion)*this.molingPostistion;
if(floored!=0){this.molingPostistion*=10m;return floored;}
else{this.molingPostistion=10m;receiveAmount=0m;return decimal.Parse(txtReceiveAmount.Text);}
}
public void showAccountPay(){
if(R.member==null){return;}
// A missing "cashCount" counts as a zero balance; the cast needs the stored value to be a boxed
// decimal.
decimal balance=R.member.ContainsKey("cashCount")?(decimal)R.member["cashCount"]:0;
if(balance==0){SpeakerUtils.Speak("账户余额不足");App.showToast("账户余额不足");}
else if(!this.memberControl.isSetPwd){SpeakerUtils.Speak("请先设置支付密码");this.memberControl.showResetPwd();}
else{
// Account (balance) payment is recorded under PAY_TYPE_CASH.
currentPayType=PayType.PAY_TYPE_CASH;
if(R.orderInfo!=null)R.orderInfo["payType"]=currentPayType;
AccountPayControl control=new AccountPayControl(this.txtInputReceiveAmount.Text,this.memberControl.txtBalance.Text,this.memberControl.txtCredit.Text);
if(App.mainPage is MainPage){((MainPage)App.mainPage).createLocalOrderInfo(-1);}
else if(App.mainPage is TablePage){((TablePage)App.mainPage).setOrderItemCountAndDiscount(null,null);}
App.showPopWin(control);
}
}
/// <summary>
/// Runs only on a TablePage. It loads each joined table's order through BaseDAO by the orderId in
/// the cell's DataRow Tag and adds up its stored totals, with no per-line discount work.
/// </summary>
public void RefreshUnionPaySummary(){
if(App.mainPage==null)return;
if((App.mainPage is TablePage)==false)return;
decimal totalPrice=0;
decimal productPrice=0;
decimal discountmoney=0;
decimal totalCount=0;
foreach(TableCellControl tc in R.unionTableCellSet){
DataRow dr=(DataRow)tc.Tag;
var tableInfoId=dr["tableInfoId"].ToString();
var tableOrderId=dr["tableOrderId"].ToString();
var orderId=dr["orderId"].ToString();
Dictionary<string,object> order=BaseDAO.getById(BaseDAO.ORDER_INFO,orderId);
decimal mtotalPrice=decimal.Parse(order["totalPrice"].ToString());
totalPrice+=mtotalPrice;
decimal mproductPrice=decimal.Parse(order["productPrice"].ToString());
productPrice+=mproductPrice;
decimal mtotalCount=decimal.Parse(order["totalCount"].ToString());
totalCount+=mtotalCount;
// An order without a discount has no discountMoney.
decimal mdiscountmoney=decimal.Parse((order["discountMoney"]??0).ToString());
discountmoney+=mdiscountmoney;
}
this.txtTotalAmount.Text=productPrice+"";
this.txtReceiveAmount.Text=totalPrice+"";
this.txtInputReceiveAmount.Text=totalPrice+"";
this.txtCount.Text=totalCount+"";
decimal discountRate=1;
// The member's "discount" field is a rate such as 0.8; without a member the rate stays 1 and the
// point and discount display is cleared.
if(R.member!=null){discountRate=decimal.Parse(R.member["discount"].ToString());}
else{
this.txtScore.Text="";
this.txtScoreDeduction.Text="";
this.txtScoreRule.Text="";
this.txtDiscountDesc.Text="";
this.txtScoreDeduction.Visibility=Visibility.Collapsed;
this.btnScoreDeduction.Content="抵扣";
this.btnScoreDeduction.Foreground=(Brush)Application.Current.Resources["DefaultGreen"];
}
//计算折扣
if(discountRate<1){
//分折和会员折扣
this.txtDiscountAmount.Text=MyMath.Round((productPrice-totalPrice),1)+"";
// A rate of 0.8 gives "8.0", which is trimmed to "8" and shown as "8折".
string val=(discountRate*10)+"";
if(val.EndsWith(".0")){val=val.Replace(".0","");}
this.txtDiscountDesc.Text=val+"折";
}else{
//无折扣
this.txtDiscountDesc.Text="无折扣";
this.txtDiscountAmount.Text="0";
}
this.txtReceiveAmount.Text=totalPrice+"";
if(R.member!=null&&R.member.ContainsKey("scoreRule")){
//设置积分相关
int score=0;
int.TryParse(this.memberControl.txtScore.Text,out score);
var ruleParts=R.member["scoreRule"].ToString().Split("=".ToCharArray());
int ruleScore=int.Parse(ruleParts[0]);
decimal ruleMoney=decimal.Parse(ruleParts[1]);
// The deduction can't exceed the total and comes in whole blocks of ruleMoney. With rule "100=5" and
// total 23.4, the block count is 4, so at most 20 can be deducted.
decimal avail_withScore=(int)(MyMath.Round(totalPrice/ruleMoney,2))*ruleMoney;
decimal tmp_avail_withScore=0m;
int tmp_useScore=0;
if(score>=ruleScore){
//满足对冲条件
var remainder=score%ruleScore;
tmp_useScore=score-remainder;
// tmp_useScore/ruleScore is integer division. With 350 points and rule "100=5", 300 points are used,
// worth 15.
tmp_avail_withScore=(tmp_useScore/ruleScore)* ruleMoney;
}
// Caps the points value at the deductible total and recomputes the points used from it. With 500
// points, rule "100=5" and total 23.4, the points are worth 25, so they are capped to 20 and 400
// points are used.
if(avail_withScore<tmp_avail_withScore){tmp_avail_withScore=avail_withScore;tmp_useScore=(int)(tmp_avail_withScore/ruleMoney*ruleScore);}
this.txtScoreDeduction.Text=tmp_avail_withScore+"";
this.txtScore.Text=tmp_useScore+"";
//判断是否用掉改积分
if(!R.member.ContainsKey("isScoreDeduction")){R.member.Remove("useScore");R.member.Remove("useScoreMoney");}
else{
if(R.member.ContainsKey("isScoreDeduction")&&tmp_useScore>0){
R.member["useScore"]=tmp_useScore;
R.member["useScoreMoney"]=MyMath.Round(tmp_avail_withScore,1);
//减掉积分能抵扣的钱
totalPrice-=tmp_avail_withScore;
}
}
}
// Final receivable after any deduction; the rounding state is reset so the next rounding press
// starts from the new bill.
this.txtInputReceiveAmount.Text=MyMath.Round(totalPrice,1)+"";
receiveAmount=0;
molingPostistion=10;
}
/// <summary>
/// Does nothing on SwitchPage or PutAccountPage.
/// </summary>
public void RefreshSummary(){
if(App.mainPage==null)return;
if((App.mainPage is SwitchPage)||(App.mainPage is PutAccountPage)){return;}
// In union checkout the panel shows the joined tables' total.
if(R.isUnionPay&&App.mainPage is TablePage){RefreshUnionPaySummary();return;}
decimal totalPrice=0;
decimal productPrice=0;
decimal discountRate=1;
if(R.member!=null){discountRate=decimal.Parse(R.member["discount"].ToString());}
else{
this.txtScore.Text="";
this.txtScoreDeduction.Text="";
this.txtScoreRule.Text="";
this.txtDiscountDesc.Text="";
this.txtScoreDeduction.Visibility=Visibility.Collapsed;
this.btnScoreDeduction.Content="抵扣";
this.btnScoreDeduction.Foreground=(Brush)Application.Current.Resources["DefaultGreen"];
}
decimal count=0;
DataTable dt=(DataTable)ReflectionUtils.getStaticFieldValue(App.mainPage.GetType(),"dt");
foreach(DataRow dr in dt.Rows){
//去掉已经取消的
MakeStatus ms=MakeStatus.已上菜;
string _ms=dt.Columns.Contains("makeStatus")?(string)dr["makeStatus"]:MakeStatus.已上菜.ToString();
ms=(MakeStatus)Enum.Parse(typeof(MakeStatus),_ms);
if(ms==MakeStatus.已取消){continue;}
string _count=dr["count"].ToString();
decimal _product_count=decimal.Parse(_count);
string _sellPrice=dr["sellPrice"].ToString();
// Starts as the sell price and, for discountable lines, becomes the discounted unit price;
// productPrice always takes the undiscounted price.
decimal _product_deductionRadioPrice=decimal.Parse(_sellPrice);
productPrice+=_product_deductionRadioPrice*_product_count;
//计算折扣
string isDiscountStr=dr["isDiscountStr"].ToString();
// Only lines flagged "是" are discounted, and the discounted unit price is rounded down before
// being multiplied by the count.
if(isDiscountStr=="是"){
if(discountRate<1){_product_deductionRadioPrice=MyMath.RoundFloor(_product_deductionRadioPrice*discountRate);}
}
totalPrice+=_product_deductionRadioPrice*_product_count;
count+=_product_count;
}
count=MyMath.Round(count,3);
totalPrice=MyMath.Round(totalPrice,1);
this.txtCount.Text=count+"";
this.txtTotalAmount.Text=MyMath.Round(productPrice,1)+"";
//计算折扣
if(discountRate<1){
//分折和会员折扣
this.txtDiscountAmount.Text=MyMath.Round((productPrice-totalPrice),1)+"";
string val=(discountRate*10)+"";
if(val.EndsWith(".0")){val=val.Replace(".0","");}
this.txtDiscountDesc.Text=val+"折";
}else{
//无折扣
this.txtDiscountDesc.Text="无折扣";
this.txtDiscountAmount.Text="0";
}
// txtReceiveAmount keeps the bill before the point deduction; LostFocus and setInputReceiveAmount
// use it as the cap.
this.txtReceiveAmount.Text=totalPrice+"";
//设置积分抵扣
if(R.member!=null&&R.member.ContainsKey("scoreRule")){
//设置积分相关
int score=0;
int.TryParse(this.memberControl.txtScore.Text,out score);
var ruleParts=R.member["scoreRule"].ToString().Split("=".ToCharArray());
int ruleScore=int.Parse(ruleParts[0]);
decimal ruleMoney=decimal.Parse(ruleParts[1]);
decimal avail_withScore=(int)(MyMath.Round(totalPrice/ruleMoney,2))*ruleMoney;
decimal tmp_avail_withScore=0m;
int tmp_useScore=0;
if(score>=ruleScore){
//满足对冲条件
var remainder=score%ruleScore;
tmp_useScore=score-remainder;
tmp_avail_withScore=(tmp_useScore/ruleScore)* ruleMoney;
}
if(avail_withScore<tmp_avail_withScore){tmp_avail_withScore=avail_withScore;tmp_useScore=(int)(tmp_avail_withScore/ruleMoney*ruleScore);}
this.txtScoreDeduction.Text=tmp_avail_withScore+"";
this.txtScore.Text=tmp_useScore+"";
//判断是否用掉改积分
if(!R.member.ContainsKey("isScoreDeduction")){
R.member.Remove("useScore");
R.member.Remove("useScoreMoney");
this.txtScoreDeduction.Visibility=Visibility.Collapsed;
this.btnScoreDeduction.Content="抵扣";
this.btnScoreDeduction.Foreground=(Brush)Application.Current.Resources["DefaultGreen"];
}else{
if(R.member.ContainsKey("isScoreDeduction")&&tmp_useScore>0){
R.member["useScore"]=tmp_useScore;
R.member["useScoreMoney"]=MyMath.Round(tmp_avail_withScore,1);
//减掉积分能抵扣的钱
totalPrice-=tmp_avail_withScore;
this.txtScoreDeduction.Visibility=Visibility.Visible;
this.btnScoreDeduction.Content="取消";
this.btnScoreDeduction.Foreground=Brushes.Gray;
}
}
}
this.txtInputReceiveAmount.Text=MyMath.Round(totalPrice,1)+"";
receiveAmount=0;
molingPostistion=10;
}
/// <summary>
/// Offline, by network or by login type, hides account and online payment buttons; cash and POS
/// stay visible.
/// </summary>
public void UpdateStatus(){
bool offline=false;
if(R.networkType==R.NETWORK_TYPE_OFFLINE||R.loginType==R.LOGIN_TYPE_OFFLINE){offline=true;}
if(offline){
this.btnAccount.Visibility=Visibility.Collapsed;
this.btnAlipay.Visibility=Visibility.Collapsed;
this.btnWechat.Visibility=Visibility.Collapsed;
this.btnQQ.Visibility=Visibility.Collapsed;
}else{
this.btnAccount.Visibility=Visibility.Visible;
this.btnAlipay.Visibility=Visibility.Visible;
this.btnWechat.Visibility=Visibility.Visible;
this.btnQQ.Visibility=Visibility.Visible;
}
}
private void UserControl_Loaded(object sender,RoutedEventArgs e){}
/// <summary>
/// Toggles the member's "isScoreDeduction" flag and refreshes so the deduction is applied or
/// removed. It stops first on an empty order, with no member (a member selection pop-up opens) or
/// with no points shown.
/// </summary>
private void btnScoreDeduction_Click(object sender,RoutedEventArgs e){
DataTable dt=(DataTable)ReflectionUtils.getStaticFieldValue(App.mainPage.GetType(),"dt");
if(dt.Rows.Count==0){App.showToast("请先选择商品");return;}
if(R.member==null){SelectMemberControl select=new SelectMemberControl();App.showPopWin(select);return;}
if(txtScore.Text=="0"||txtScore.Text==""){App.showToast("没有积分可以使用");return;}
if(txtScore.Text!="0"&&txtScore.Text!="")
if(R.member.ContainsKey("scoreRule")&&!R.member.ContainsKey("isScoreDeduction")){
string[] ruleParts=R.member["scoreRule"].ToString().Split("=".ToCharArray());
decimal ruleMoney =decimal.Parse(ruleParts[1]);
// Switching deduction on requires the current input amount, which may already be rounded or
// edited, to be at least one rule money block.
decimal price=decimal.Parse(this.txtInputReceiveAmount.Text);
if(price<ruleMoney){App.showToast("订单总金额未满足最小抵扣金额: "+ruleMoney+"元");return;}
}
if(R.member.ContainsKey("scoreRule")&&!R.member.ContainsKey("isScoreDeduction")){
R.member["isScoreDeduction"]=true;
this.txtScoreDeduction.Visibility=Visibility.Visible;
this.btnScoreDeduction.Content="取消";
this.btnScoreDeduction.Foreground=Brushes.Gray;
RefreshSummary();
}else{
if(R.member.ContainsKey("isScoreDeduction")){
R.member.Remove("isScoreDeduction");
this.txtScoreDeduction.Visibility=Visibility.Collapsed;
this.btnScoreDeduction.Content="抵扣";
this.btnScoreDeduction.Foreground=(Brush)Application.Current.Resources["DefaultGreen"];
RefreshSummary();
}
}
}
/// <summary>
/// Opens the on-screen keypad bound to this text box.
/// </summary>
private void txtInputReceiveAmount_PreviewMouseLeftButtonUp(object sender,MouseButtonEventArgs e){App.showKeypad((TextBox)sender);}
/// <summary>
/// Lets through only digits, Backspace, Delete and the left and right arrows. A decimal point is
/// allowed once and never as the first character.
/// </summary>
private void txtInputReceiveAmount_PreviewKeyDown(object sender,KeyEventArgs e){
TextBox tb=(TextBox)sender;
bool isOk=false;
if((e.Key>=Key.D0&&e.Key<=Key.D9)||(e.Key>=Key.NumPad0 &&e.Key<=Key.NumPad9)||e.Key==Key.Back||e.Key==Key.Delete||e.Key==Key.Left||e.Key==Key.Right){isOk=true;}
if(e.Key==Key.Decimal||e.Key==Key.OemPeriod){
//小数点
if(tb.Text==""||tb.Text.Contains(".")){e.Handled=true;return;}
isOk=true;
}
//小数部分只能输入一位
if((e.Key>=Key.D0&&e.Key<=Key.D9)||(e.Key>=Key.NumPad0&&e.Key<=Key.NumPad9)){
if(tb.Text.Contains(".")){
if(tb.Text.Split('.')[1].Length>0){
// With one fraction digit already present, a digit is blocked when the caret is at the end or just
// before that digit; for "12.5" both positions 3 and 4 are blocked, while digits in the integer
// part still go in.
if(tb.SelectionStart==tb.Text.Length||(tb.SelectionStart==tb.Text.Length-1 &&tb.SelectionLength==0)){e.Handled=true;return;}
}
}
}
e.Handled=!isOk;
}
/// <summary>
/// An empty amount, or one above the billed amount, is replaced by the billed amount.
/// </summary>
private void txtInputReceiveAmount_LostFocus(object sender,RoutedEventArgs e){
//收款金额不能大于账单金额
decimal totalPrice=decimal.Parse(this.txtReceiveAmount.Text);
if(this.txtInputReceiveAmount.Text==""){setInputReceiveAmount(totalPrice);}
else{
decimal receivePrice=decimal.Parse(this.txtInputReceiveAmount.Text);
if(receivePrice>totalPrice){App.showToast("支付金额不能大于订单金额");setInputReceiveAmount(totalPrice);}
}
}
/// <summary>
/// While deduction is on and points are used, the restored amount is the bill minus the shown
/// deduction, so a 23.4 bill with 20 deducted gives 3.4.
/// </summary>
private void setInputReceiveAmount(decimal totalPrice){
if(R.member!=null){
if(R.member.ContainsKey("isScoreDeduction")){
int useScore=(int)R.member["useScore"];
if(useScore >0){this.txtInputReceiveAmount.Text=(totalPrice-decimal.Parse(this.txtScoreDeduction.Text))+"";return;}
}
}
this.txtInputReceiveAmount.Text=totalPrice+"";
}
}
}
