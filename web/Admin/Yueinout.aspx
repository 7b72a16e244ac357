<%@ Page Language="C#" Inherits="Admin_Yueinout, Part004" %>
<html><head><meta charset="utf-8"/><title></title></head>
<body>
<form name="form1" method="post" action="?act=find">
借阅证号：<input type="text" name="readcode" value="<%= readcode %>"/>
<input type="submit" value="进出登记"/>
</form>
<%= PgTxt %>
</body></html>
