<%@ Page Language="C#" Inherits="Admin_Zwout, Part008" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<div class="upath">您的位置： <a href='../Admin/Main.aspx'>首页</a> >> 账目查询</div>
<form name="form1" method="post" action="?act=out">
<select name="select"><option value="qikan">期刊账簿</option><option value="mvview">音像账簿</option><option value="schoolbook">图书账簿</option><option value="rckz">收支账簿</option></select>
<input type="submit" value="查询"/>
</form>
<%= PgTxt %>
</body></html>
