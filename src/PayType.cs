/*
 * Integer codes for payment methods, plus a mapping from a code to its Chinese display label.
 * ToString walks a fixed chain of comparisons against the current field values. Several codes
 * share one label, and a code with no branch falls to the undefined label.
 */
namespace lanrinia
{
    public class PayType
    {


        /*积分*/
        public static int PAY_TYPE_SCORE = 1;
        /*优惠券*/
        public static int PAY_TYPE_COUPON = 2;
        /*储值账户*/
        public static int PAY_TYPE_CASH = 3;
        /*支付宝*/
        public static int PAY_TYPE_ALIPAY = 4;
        /*POS刷卡*/
        public static int PAY_TYPE_POS = 5;
        /*现金*/
        public static int PAY_TYPE_GET_CASH = 6;
        /*银行转账*/
        public static int PAY_TYPE_BANK = 7;
        /*其他*/
        public static int PAY_TYPE_OTHER = 8;
        /// <summary>
        /// Code 9 has no branch in ToString, so it is shown with the undefined label.
        /// </summary>
        public static int PAY_TYPE_PRODUCT_CARD = 9;
        /*微信支付*/
        public static int PAY_TYPE_WECHAT = 10;
        /*团购优惠*/
        public static int PAY_TYPE_PARTY_DISCOUNT = 11;
        /*美团支付*/
        public static int PAY_TYPE_MEITUAN_ONLINE = 12;
        /*扫呗微信支付*/
        public static int PAY_TYPE_SAOBEI_WECHAT = 13;
        /*扫呗支付宝支付*/
        public static int PAY_TYPE_SAOBEI_ALIPAY = 14;
        /// <summary>
        /// Code 15 is labelled QQ wallet by ToString.
        /// </summary>
        public static int PAY_TYPE_SAOBEI_QPAY = 15;
        /*扫呗京东支付*/
        public static int PAY_TYPE_SAOBEI_JINGDONG = 16;
        /*挂账*/
        public static int PAY_TYPE_GUAZHANG = 30;

        /// <summary>
        /// Example: ToString(14) matches the Alipay branch through PAY_TYPE_SAOBEI_ALIPAY and
        /// returns the same label as code 4, while ToString(7) passes every test and reaches the
        /// final else.
        /// </summary>
        public static string ToString(int payType)
        {

            if (payType == PAY_TYPE_GET_CASH)
            {
                return "现金";
            }
            else if (payType == PAY_TYPE_CASH)
            {
                return "储值账户";
            }
            else if (payType == PAY_TYPE_POS)
            {
                return "POS" ;
            }
            else if (payType == PAY_TYPE_ALIPAY || payType == PAY_TYPE_SAOBEI_ALIPAY)
            {
                return "支付宝";
            }
            else if (payType == PAY_TYPE_WECHAT || payType == PAY_TYPE_SAOBEI_WECHAT)
            {
                return "微信";
            }
            else if (payType == PAY_TYPE_SAOBEI_QPAY)
            {
                return "QQ钱包";
            }
            else if (payType == PAY_TYPE_GUAZHANG)
            {
                return "信用支付";
            }
            else if (payType == PAY_TYPE_SCORE)
            {
                return "积分";
            }
            else if (payType == PAY_TYPE_COUPON)
            {
                return "优惠券";
            }
            else if (payType == PAY_TYPE_MEITUAN_ONLINE)
            {
                return "美团";
            }
            else if (payType == PAY_TYPE_SAOBEI_JINGDONG)
            {
                return "京东";
            }
            
            else
            {
                // Reached for codes 7, 8, 9 and 11 and for any value outside the declared set.
                return "未定义";
            }

        }
    }
}
