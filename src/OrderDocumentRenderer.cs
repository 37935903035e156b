using System;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using Common;

namespace lanrinia
{
    /// <summary>
    /// Fills a sale receipt from an OrderData. The document must define txtStoreName, orderHeader,
    /// productInfoDetails (3 columns), summaryInfo and sectionMember.
    /// </summary>
    public class OrderDocumentRenderer : IDocumentRenderer
    {
        /// <summary>
        /// data must be an OrderData, or the cast throws InvalidCastException. Every line is
        /// appended to the template's named parts, so each receipt needs a freshly loaded document.
        /// </summary>
        public void Render(FlowDocument doc, object data)
        {
            OrderData orderData = (OrderData)data;
            var order = orderData.orderInfo;
            var tableStyle = doc.Resources["BorderedCell"] as Style;
            //填充头部信息
            var txtStoreName = doc.FindName("txtStoreName") as Run;
            // Without a storeName entry, or with a null one, the template's own store text stays.
            // RegisterInfo itself must already be set, or ContainsKey throws
            // NullReferenceException.
            if (R.RegisterInfo.ContainsKey("storeName") && R.RegisterInfo["storeName"] != null)
            {
                txtStoreName.Text = R.RegisterInfo["storeName"].ToString();
            }
            var header = doc.FindName("orderHeader") as Section;
            header.Blocks.Add(PrintPreviewWindow.createText("单号：" + order["seqNo"], 10, 6));
            // createTime must hold a boxed long. An int or a string makes this unboxing cast
            // throw.
            var orderTime = DateUtils.ConvertLongDateTime((long)order["createTime"]);
            header.Blocks.Add(PrintPreviewWindow.createText("时间：" + orderTime.ToString("yyyy-MM-dd HH:mm:ss"), 10, 6));
            header.Blocks.Add(PrintPreviewWindow.createText("收银员：" + orderData.creatorUser["name"], 10, 6));
            if (orderData.saleUser != null)
            {
                header.Blocks.Add(PrintPreviewWindow.createText("导购员：" + orderData.saleUser["name"], 10, 6));
            }
            if (orderData.tableInfo != null)
            {
                header.Blocks.Add(PrintPreviewWindow.createText("桌台：" + orderData.tableInfo["name"], 10, 6));
            }
            //填充商品数据：商品名一行，单价、数量、金额一行
            var rowGroup = doc.FindName("productInfoDetails") as TableRowGroup;
            foreach (DataRow dr in orderData.productInfoDetails.Rows)
            {
                // num turns a missing or unparseable price or count into 0, so such a line prints
                // 0 instead of failing.
                decimal price = num(dr["price"]);
                decimal count = num(dr["count"]);
                TableRow r1 = new TableRow();
                // The product name gets a row of its own spanning all three columns, and the
                // figures go in the row beneath it.
                TableCell tc = new TableCell(PrintPreviewWindow.createText(dr["name"].ToString()));
                tc.ColumnSpan = 3;
                r1.Cells.Add(tc);
                rowGroup.Rows.Add(r1);
                // The amount follows the sale's rule (MainPage): price × count cut to cents, then
                // rounded to one decimal; count is already net of returns.
                TableRow r2 = new TableRow();
                r2.Cells.Add(new TableCell(PrintPreviewWindow.createText(price + "元")));
                r2.Cells.Add(new TableCell(PrintPreviewWindow.createText("x " + count)));
                r2.Cells.Add(new TableCell(PrintPreviewWindow.createText(MyMath.Round(MyMath.RoundFloor(price * count), 1) + "元")));
                r2.Cells[1].TextAlignment = TextAlignment.Right;
                r2.Cells[2].TextAlignment = TextAlignment.Right;
                foreach (TableCell c in r2.Cells)
                {
                    c.Style = tableStyle;
                }
                rowGroup.Rows.Add(r2);
            }
            //填充统计信息
            var summary = doc.FindName("summaryInfo") as Section;
            summary.Blocks.Add(PrintPreviewWindow.createText("合计：" + num(order["productPrice"]) + "元", 10, 6));
            decimal discount = num(order["discount"]);
            // A discount of 0, of 1 or more, or below 0 counts as no member discount, and no line
            // is printed.
            if (discount > 0 && discount < 1)
            {
                // Shown in tenths: 0.85 prints 8.5折.
                summary.Blocks.Add(PrintPreviewWindow.createText("会员折扣：" + MyMath.Round(discount * 10, 1) + "折", 10, 6));
            }
            // A zero amount is left off the receipt, and any other value is shown.
            if (num(order["discountMoney"]) != 0)
            {
                summary.Blocks.Add(PrintPreviewWindow.createText("优惠：-" + num(order["discountMoney"]) + "元", 10, 6));
            }
            summary.Blocks.Add(PrintPreviewWindow.createText("应收：" + num(order["totalPrice"]) + "元", 10, 6));
            if (num(order["useScore"]) > 0)
            {
                // The points figure is printed as stored. Only the money part goes through num.
                summary.Blocks.Add(PrintPreviewWindow.createText("积分抵扣：" + order["useScore"] + "分，-" + num(order["scoreMoney"]) + "元", 10, 6));
            }
            if (num(order["deductMoney"]) != 0)
            {
                summary.Blocks.Add(PrintPreviewWindow.createText("减免：-" + num(order["deductMoney"]) + "元", 10, 6));
            }
            decimal payMoney = num(order["payMoney"]);
            // payType is read through num, then truncated by the int cast, so "2.0" gives 2.
            summary.Blocks.Add(PrintPreviewWindow.createText("实收：" + payMoney + "元（" + PayType.ToString((int)num(order["payType"])) + "）", 10, 6));
            decimal receive = num(order["storeReviceMoney"]);
            if (receive > 0)
            {
                summary.Blocks.Add(PrintPreviewWindow.createText("收款：" + receive + "元", 10, 6));
                // Change is cash received minus the amount paid. For example, 100 received with
                // payMoney 86.5 prints 13.5元.
                summary.Blocks.Add(PrintPreviewWindow.createText("找零：" + (receive - payMoney) + "元", 10, 6));
            }
            if (num(order["returnPrice"]) > 0)
            {
                summary.Blocks.Add(PrintPreviewWindow.createText("退款：" + num(order["returnPrice"]) + "元", 10, 6));
            }
            //填充会员信息
            if (orderData.memberInfo != null)
            {
                var sectionMember = doc.FindName("sectionMember") as Section;
                sectionMember.Blocks.Add(PrintPreviewWindow.createText("会员：" + orderData.memberInfo["name"] + "（" + orderData.memberInfo["memberNo"] + "）", 10, 6));
                if (orderData.memberLevel != null)
                {
                    sectionMember.Blocks.Add(PrintPreviewWindow.createText("会员等级：" + orderData.memberLevel["name"], 10, 6));
                }
                // memberBalance is stored only for payments from the member's stored value.
                if (order["memberBalance"] != null)
                {
                    sectionMember.Blocks.Add(PrintPreviewWindow.createText("余额：" + num(order["memberBalance"]) + "元", 10, 6));
                }
            }
        }

        /// <summary>
        /// A stored number as decimal; NULL gives 0.
        /// </summary>
        private static decimal num(object value)
        {
            decimal d = 0;
            // A failed parse leaves d at 0. That covers null and DBNull, since both convert to
            // empty text. Parsing follows the current culture.
            decimal.TryParse(Convert.ToString(value), out d);
            return d;
        }
    }
}
