<%@ Page Language="C#" Inherits="Admin_Zwin, Part008" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<div class="upath">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> 收支登记</div>
<form name="form1" method="post" action="?act=in">
类别：<select name="seleclass"><option>图书</option><option>期刊</option><option>音像</option><option>其他</option></select>
摘要：<input type="text" name="zy"/>
金额：<input type="text" name="price"/>
<input type="radio" name="radiobutton" value="收入" checked="checked"/>收入
<input type="radio" name="radiobutton" value="支出"/>支出
<input type="submit" value="保存"/>
</form>
<%= PgTxt %>
</body></html>
